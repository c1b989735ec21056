using System.IO;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// One drive of the machine, as the System Storage page lists it.
    /// </summary>
    public class DiskInformation
    {
        public DiskInformation(string name, DriveType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        public DriveType Type { get; private set; }
    }
}
