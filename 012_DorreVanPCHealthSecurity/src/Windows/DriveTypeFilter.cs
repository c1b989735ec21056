/*
 * Seven predicates each take an untyped object, cast it to DiskInformation and report whether its
 * Type equals one System.IO.DriveType value. The class holds no state, so one instance can serve
 * every predicate and calls may come in any order.
 */
using System;
using System.IO;
using DorreVan.Common.SystemStatus;

// The drive type is an attribute of the DiskInformation class, this
// filter filters the data based on that attribute.

namespace DorreVan.PCHealthSecurity.Windows
{
    public class DriveTypeFilter
    {
        public bool IsTypeUnknown(object o)
        {
            // A null argument, or one that is not a DiskInformation, leaves disk null, so reading
            // Type throws NullReferenceException instead of returning false; the other six methods
            // share this.
            DiskInformation disk = o as DiskInformation;
            return disk.Type == DriveType.Unknown;
        }
        public bool IsTypeNoRootDirectory(object o)
        {
            DiskInformation disk = o as DiskInformation;
            return disk.Type == DriveType.NoRootDirectory;
        }
        public bool IsTypeRemovable(object o)
        {
            DiskInformation disk = o as DiskInformation;
            return disk.Type == DriveType.Removable;
        }
        public bool IsTypeFixed(object o)
        {
            DiskInformation disk = o as DiskInformation;
            return disk.Type == DriveType.Fixed;
        }
        public bool IsTypeNetwork(object o)
        {
            DiskInformation disk = o as DiskInformation;
            return disk.Type == DriveType.Network;
        }
        public bool IsTypeCDRom(object o)
        {
            DiskInformation disk = o as DiskInformation;
            return disk.Type == DriveType.CDRom;
        }
        /// <summary>
        /// DriveType.Ram is the value .NET reports for a RAM disk.
        /// </summary>
        public bool IsTypeRam(object o)
        {
            DiskInformation disk = o as DiskInformation;
            return disk.Type == DriveType.Ram;
        }
    }
}
