// Stand-in for the Windows Update Agent COM interop (WUApiLib). Only the members the suite calls:
// the notification level is read from where Windows keeps it, the registry value AUOptions under
// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update.
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace WUApiLib
{
    public enum AutomaticUpdatesNotificationLevel
    {
        aunlNotConfigured = 0,
        aunlDisabled = 1,
        aunlNotifyBeforeDownload = 2,
        aunlNotifyBeforeInstallation = 3,
        aunlScheduledInstallation = 4
    }

    public interface IAutomaticUpdatesSettings
    {
        AutomaticUpdatesNotificationLevel NotificationLevel { get; }

        void Refresh();
    }

    public class AutomaticUpdatesClass
    {
        readonly AutomaticUpdatesSettings settings = new AutomaticUpdatesSettings();

        public IAutomaticUpdatesSettings Settings
        {
            get { return settings; }
        }

        /// <summary>Opens the Windows Update settings of the control panel.</summary>
        public void ShowSettingsDialog()
        {
            Process.Start(new ProcessStartInfo(Environment.ExpandEnvironmentVariables(@"%windir%\System32\control.exe"),
                "/name Microsoft.WindowsUpdate") { UseShellExecute = false });
        }
    }

    internal class AutomaticUpdatesSettings : IAutomaticUpdatesSettings
    {
        AutomaticUpdatesNotificationLevel level;

        public AutomaticUpdatesSettings()
        {
            Refresh();
        }

        public AutomaticUpdatesNotificationLevel NotificationLevel
        {
            get { return level; }
        }

        public void Refresh()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update"))
            {
                object options = key == null ? null : key.GetValue("AUOptions");
                level = options == null ? AutomaticUpdatesNotificationLevel.aunlNotConfigured
                    : (AutomaticUpdatesNotificationLevel)Convert.ToInt32(options);
            }
        }
    }
}
