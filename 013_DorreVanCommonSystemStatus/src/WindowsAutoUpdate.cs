/*
 * Maps the Windows Update Agent's automatic-update notification level to Status and picks how the
 * update settings can be opened. The agent object is created on the first Initialize and reused;
 * its settings are refreshed on each call. The disabled and not-configured cases pass the agent
 * object itself to the "windowsautoupdate" handler. The other levels open the Windows Update
 * control panel through the "exe" handler.
 */
using System.Collections.Generic;
using System.Management;
using WUApiLib;
using DorreVan.Common.Utility.Logging;
using DorreVan.Common.ActionHandler;


namespace DorreVan.Common.SystemStatus
{
    public class WindowsAutoUpdate : SecurityApplication
    {
        private AutomaticUpdatesClass wAUclass;
        private IAutomaticUpdatesSettings settings;
        private List<object> whenDisabled;
        private string[] whenNotDisabled;

        /// <summary>
        /// Built once and reused, so every call hands out the same list and array.
        /// </summary>
        public WindowsAutoUpdate()
        {
            whenDisabled = new List<object>(1);
            whenNotDisabled = new string[] { @"%windir%\System32\control.exe", "/name Microsoft.WindowsUpdate" };
        }
        public void Initialize()
        {
            if (null == wAUclass)
            {
                wAUclass = new AutomaticUpdatesClass();
                settings = wAUclass.Settings;
            }

            settings.Refresh();
            AutomaticUpdatesNotificationLevel notificationLevel = settings.NotificationLevel;

            // A level not listed here leaves Status as it was before this call.
            switch (notificationLevel)
            {
                case AutomaticUpdatesNotificationLevel.aunlDisabled:
                    Status = AppStatus.DISABLED;
                    break;

                case AutomaticUpdatesNotificationLevel.aunlNotConfigured:
                    Status = AppStatus.NOT_CONFIGURED;
                    break;

                case AutomaticUpdatesNotificationLevel.aunlNotifyBeforeDownload:
                case AutomaticUpdatesNotificationLevel.aunlNotifyBeforeInstallation:
                    Status = AppStatus.ATTENTION;
                    break;

                case AutomaticUpdatesNotificationLevel.aunlScheduledInstallation:
                    Status = AppStatus.ENABLED;
                    break;
            }

            if (Status == AppStatus.DISABLED || Status == AppStatus.NOT_CONFIGURED)
            {
                LaunchApp = ActionManager.GetActionHandler("windowsautoupdate");
                // Cleared before adding so the list holds exactly one item, the current agent
                // object.
                whenDisabled.Clear();
                whenDisabled.Add(wAUclass);
                LaunchAppParam = whenDisabled;
            }
            else
            {
                LaunchApp = ActionManager.GetActionHandler("exe");
                LaunchAppParam = whenNotDisabled;
            }
        }

    }
}
