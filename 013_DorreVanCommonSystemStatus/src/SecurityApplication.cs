using System;
using System.ComponentModel;
using DorreVan.Common.ActionHandler;
using SecurityStatusServer;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// Base of the security applications (antivirus, internet security, firewall, automatic updates):
    /// their status, provider and the action that launches or fixes them.
    /// </summary>
    public abstract class SecurityApplication : INotifyPropertyChanged
    {
        /// <summary>
        /// The GUID the Symantec status server knows this caller by.
        /// </summary>
        protected const string SYMANTECGUID = "{A10BB414-1221-41AF-A29C-044CFB8D911F}";

        private AppStatus status = AppStatus.UN_KNOWN;
        private AppStatus state = AppStatus.UN_KNOWN;
        private string provider = null;
        private string displayName = null;
        private string productVersion = null;
        private IActionHandler launchApp = null;
        private object launchAppParam = null;

        // INotifyPropertyChanged notification
        public event PropertyChangedEventHandler PropertyChanged;

        public AppStatus Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        public AppStatus State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        public string Provider
        {
            get { return provider; }
            set
            {
                if (provider != value)
                {
                    provider = value;
                    NotifyPropertyChanged("Provider");
                }
            }
        }

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        public string ProductVersion
        {
            get { return productVersion; }
            set
            {
                if (productVersion != value)
                {
                    productVersion = value;
                    NotifyPropertyChanged("ProductVersion");
                }
            }
        }

        public IActionHandler LaunchApp
        {
            get { return launchApp; }
            set
            {
                if (launchApp != value)
                {
                    launchApp = value;
                    NotifyPropertyChanged("LaunchApp");
                }
            }
        }

        public object LaunchAppParam
        {
            get { return launchAppParam; }
            set
            {
                if (launchAppParam != value)
                {
                    launchAppParam = value;
                    NotifyPropertyChanged("LaunchAppParam");
                }
            }
        }

        // handle notifying the bindings in the UI that we have changed.
        protected void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Finds who reports the security status: the Symantec status server for an installed NIS or N360, else WMI.
        /// </summary>
        /// <param name="symantecServer">the status server, null when there is none.</param>
        /// <returns>the security provider.</returns>
        protected SecurityProviderEnum GetSecurityProvider(HPInternetSecurityStatus symantecServer)
        {
            if (symantecServer == null || !SymantecActionHandler.IsSymantecProductInstalled(symantecServer))
            {
                return SecurityProviderEnum.WMI;
            }

            if (NISInstalled(symantecServer))
            {
                return SecurityProviderEnum.NIS;
            }

            if (N360Installed(symantecServer))
            {
                return SecurityProviderEnum.N360;
            }

            return SecurityProviderEnum.WMI;
        }

        /// <summary>
        /// Tells whether Norton Internet Security is installed: the server reports its product version.
        /// </summary>
        protected bool NISInstalled(HPInternetSecurityStatus symantecServer)
        {
            string version;
            return GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusProductVersion, out version) == IS_ERROR_CODES.eNoError;
        }

        /// <summary>
        /// Tells whether Norton 360 is installed: the server reports its product release.
        /// </summary>
        protected bool N360Installed(HPInternetSecurityStatus symantecServer)
        {
            string release;
            return GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusIs360AvProductRelease, out release) == IS_ERROR_CODES.eNoError;
        }

        /// <summary>
        /// Asks the status server for the text value of a command.
        /// </summary>
        protected IS_ERROR_CODES GetSymantecProperty(HPInternetSecurityStatus symantecServer, IS_STATUS_COMMANDS command, out string value)
        {
            object result;
            IS_ERROR_CODES res = symantecServer.ExecuteCommand((int)command, SYMANTECGUID, out result);
            value = result == null ? null : result.ToString();
            return res;
        }

        /// <summary>
        /// Asks the status server for the status code of a command.
        /// </summary>
        protected IS_ERROR_CODES GetSymantecProperty(HPInternetSecurityStatus symantecServer, IS_STATUS_COMMANDS command, out IS_STATUS_CODES value)
        {
            object result;
            IS_ERROR_CODES res = symantecServer.ExecuteCommand((int)command, SYMANTECGUID, out result);
            value = result == null ? default(IS_STATUS_CODES) : (IS_STATUS_CODES)Convert.ToInt32(result);
            return res;
        }
    }
}
