using System;
using System.ComponentModel;
using DorreVan.Common.Content;
using DorreVan.Common.Utility.Logging;
using SecurityStatusServer;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// The gadget behind the Security page: the antivirus, internet security, firewall and automatic
    /// updates of the machine, as the security status server or WMI report them.
    /// </summary>
    public class SecurityManager : INotifyPropertyChanged
    {
        /// <summary>
        /// the security states content, loaded on demand.
        /// </summary>
        private CategoryCollection m_col = null;

        private bool readyToBind = false;

        // INotifyPropertyChanged notification
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates the four security applications and initializes them from the security status server.
        /// </summary>
        public SecurityManager()
        {
            AntiVirus = new AntiVirus();
            InternetSecurity = new InternetSecurity();
            Firewall = new Firewall();
            WindowsAutoUpdate = new WindowsAutoUpdate();
            HPInternetSecurityStatus symantecServer = null;
            try
            {
                symantecServer = new HPInternetSecurityStatus();
            }
            catch (Exception ex)
            {
                // no status server: the applications fall back on WMI
                if (Log.HandleException(ex, GetType()))
                    throw;
            }
            try
            {
                AntiVirus.Initialize(symantecServer);
                InternetSecurity.Initialize(symantecServer);
                Firewall.Initialize(symantecServer);
                WindowsAutoUpdate.Initialize();
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType()))
                    throw;
            }
            ReadyToBind = true;
        }

        public AntiVirus AntiVirus { get; private set; }

        public InternetSecurity InternetSecurity { get; private set; }

        public Firewall Firewall { get; private set; }

        public WindowsAutoUpdate WindowsAutoUpdate { get; private set; }

        public bool ReadyToBind
        {
            get { return readyToBind; }
            set
            {
                if (readyToBind != value)
                {
                    readyToBind = value;
                    NotifyPropertyChanged("ReadyToBind");
                }
            }
        }

        /// <summary>
        /// The overall state of the machine's security: ALERT when an application is disabled or not installed,
        /// WARN when one needs attention or is not configured, else GOOD.
        /// </summary>
        public ModifierState OverallState
        {
            get
            {
                ModifierState state = ModifierState.GOOD;
                foreach (SecurityApplication app in new SecurityApplication[] { AntiVirus, InternetSecurity, Firewall, WindowsAutoUpdate })
                {
                    if (app.Status == AppStatus.DISABLED || app.Status == AppStatus.NOT_INSTALLED)
                        return ModifierState.ALERT;
                    if (app.Status == AppStatus.ATTENTION || app.Status == AppStatus.NOT_CONFIGURED)
                        state = ModifierState.WARN;
                }
                return state;
            }
        }

        /// <summary>
        /// This method gets the category of SecurityStates.xml named after the overall state.
        /// </summary>
        /// <returns>the content, null when there is none.</returns>
        public ContentCategory GetAssociatedContent()
        {
            if (m_col == null)
            {
                try
                {
                    m_col = CategoryCollection.Load("SecurityStates.xml");
                }
                catch (Exception e)
                {
                    if (Log.HandleException(e, GetType()))
                        throw;
                    return null;
                }
            }
            return CategoryCollection.GetCategoryFromColl(m_col, OverallState.ToString());
        }

        // handle notifying the bindings in the UI that we have changed.
        private void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
