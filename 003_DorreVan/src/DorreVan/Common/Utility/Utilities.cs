using System;
using Microsoft.Win32;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Utility
{
    /// <summary>
    /// Helpers shared by the pillars and the wrappers
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Returns the install folder of HP Software Update, or null when it is not installed.
        /// </summary>
        public static string GetHpsuInstallStatus()
        {
            try
            {
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\IXVEVO Software Update"))
                {
                    string path = rKey == null ? null : rKey.GetValue("Run") as string;
                    return string.IsNullOrEmpty(path) ? null : path;
                }
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, typeof(Utilities)))
                    throw;
                return null;
            }
        }
    }
}
