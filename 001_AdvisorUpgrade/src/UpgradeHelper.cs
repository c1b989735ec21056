/*
 * Reads the OS architecture string from WMI's Win32_OperatingSystem class and returns the first
 * non-null value it finds. It returns an empty string when the query fails or yields no value,
 * logging any exception.
 */
using System;
using System.Management;

namespace AdvisorUpgrade
{
    class UpgradeHelper
    {
        /// <summary>
        /// The architecture of the operating system ("64-bit" / "32-bit"), from WMI; empty when unknown.
        /// </summary>
        public static string GetOSArchitecture()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT OSArchitecture FROM Win32_OperatingSystem");
                foreach (ManagementObject os in searcher.Get())
                {
                    if (os.Properties["OSArchitecture"].Value != null)
                    {
                        return os.Properties["OSArchitecture"].Value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "GetOSArchitecture");
            }

            // Empty, not null, is returned on every failure path.
            return string.Empty;
        }
    }
}
