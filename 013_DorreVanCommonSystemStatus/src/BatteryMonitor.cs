using System;
using System.Management;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// The gadget behind the Battery Health page: the charge and status of the battery, from WMI Win32_Battery.
    /// </summary>
    public class BatteryMonitor
    {
        /// <summary>
        /// Reads the first battery WMI lists; without a battery Charge and Status stay 0.
        /// </summary>
        public BatteryMonitor()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT EstimatedChargeRemaining, BatteryStatus FROM Win32_Battery");
                foreach (ManagementObject battery in searcher.Get())
                {
                    Charge = Convert.ToInt32(battery["EstimatedChargeRemaining"]);
                    Status = Convert.ToInt32(battery["BatteryStatus"]);
                    break;
                }
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType()))
                    throw;
            }
        }

        /// <summary>
        /// the charge remaining, in percent.
        /// </summary>
        public int Charge { get; private set; }

        /// <summary>
        /// the battery status as WMI numbers it: 1 discharging, 2 on AC power, 3 fully charged, 4 low, 5 critical, 6 charging...
        /// </summary>
        public int Status { get; private set; }
    }
}
