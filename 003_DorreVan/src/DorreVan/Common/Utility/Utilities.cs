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
        /// Lock shared by the pillars' threads when they touch shared content.
        /// </summary>
        public static readonly object SharedLock = new object();

        /// <summary>
        /// True when the warranty tool's (BRIVAZA, GARRIRA) opt-in key HKCU\software\MellaDor\GARRIRA\Warranty is found.
        /// </summary>
        public static bool useGARRIRA
        {
            get
            {
                using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(@"software\MellaDor\GARRIRA\Warranty"))
                {
                    return rKey != null;
                }
            }
        }

        /// <summary>
        /// True when the warranty tool's opt-in value (Optin) is 2: always send.
        /// </summary>
        public static bool GARRIRAWarrantyAlways
        {
            get
            {
                using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(@"software\MellaDor\GARRIRA\Warranty"))
                {
                    return rKey != null && Convert.ToString(rKey.GetValue("Optin")) == "2";
                }
            }
        }

        /// <summary>
        /// True when the GARRIRA application (GARRIRA.exe, which takes the alerts pushed to it) is running.
        /// </summary>
        public static bool GARRIRAAppRunning
        {
            get { return System.Diagnostics.Process.GetProcessesByName("GARRIRA").Length > 0; }
        }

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
