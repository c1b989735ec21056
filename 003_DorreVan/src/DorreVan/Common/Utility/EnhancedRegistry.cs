using System;
using Microsoft.Win32;
using nsRegistry;

namespace DorreVan.Common.Utility
{
    /// <summary>
    /// Registry access through the 32-bit view of a 64-bit OS
    /// </summary>
    public static class EnhancedRegistry
    {
        /// <summary>
        /// True on a 64-bit OS.
        /// </summary>
        public static bool Is64bitOS
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// Opens a key through the 32-bit view (ClsRegistry.GetRegKey, which opens it for reading and writing).
        /// </summary>
        /// <param name="fullPathWithHive">Key path starting with its hive, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\...</param>
        /// <param name="writable">Whether the key is to be written.</param>
        /// <returns>The key, or null when it cannot be opened.</returns>
        public static RegistryKey Met_Wow64_GetRegKey(string fullPathWithHive, bool writable)
        {
            return new ClsRegistry().GetRegKey(fullPathWithHive, false);
        }
    }
}
