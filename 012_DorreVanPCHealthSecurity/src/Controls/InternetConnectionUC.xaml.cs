using System.Windows.Controls;
using DorreVan.Common.Interfaces;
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
            DataContext = PCHSFactory.Gadgets.InternetMonitor.GetMonitoredPrimaryConnection();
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
