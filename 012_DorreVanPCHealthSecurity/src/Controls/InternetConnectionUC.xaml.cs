using System.Windows.Controls;
using DorreVan.Common.Interfaces;
using DorreVan.Common.SystemStatus;
using DorreVan.PCHealthSecurity.Lib;

namespace DorreVan.PCHealthSecurity.Controls
{
    /// <summary>
    /// <b>Shows the primary connection of the internet monitor: its type, speed and state</b>
    /// </summary>
    public partial class InternetConnectionUC : UserControl, IHibernate
    {
        /// <summary>
        /// Hold the hibernation value of the control
        /// </summary>
        private HibernateMode hmHibernate = HibernateMode.Visible;

        /// <summary>
        /// Constructor
        /// </summary>
        public InternetConnectionUC()
        {
            InitializeComponent();
            ConnectionInfo conn = PCHSFactory.Gadgets.InternetMonitor.GetMonitoredPrimaryConnection();
            // start measuring the connection once: its state follows the quality of the pings
            if (conn.PerformanceMetrics == null)
            {
                InternetMonitor.MonitorSpeed(conn);
                PCHSFactory.Gadgets.InternetMonitor.SetMode(MonitoringMode.Interactive);
            }
            DataContext = conn;
        }

        /// <summary>
        /// Get/set the hibernation value of the control: its binding is dropped while it hibernates in binding mode
        /// </summary>
        public HibernateMode Hibernation
        {
            set
            {
                DataContext = (value & HibernateMode.Binding) == HibernateMode.Binding ? null : PCHSFactory.Gadgets.InternetMonitor.GetMonitoredPrimaryConnection();
                hmHibernate = value;
            }
            get { return hmHibernate; }
        }
    }
}
