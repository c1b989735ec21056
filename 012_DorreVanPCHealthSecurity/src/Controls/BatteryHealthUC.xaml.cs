using System.Windows.Controls;
using DorreVan.Common.Interfaces;
using DorreVan.PCHealthSecurity.Lib;

namespace DorreVan.PCHealthSecurity.Controls
{
    /// <summary>
    /// <b>Shows the battery gadget: its charge and status</b>
    /// </summary>
    public partial class BatteryHealthUC : UserControl, IHibernate
    {
        /// <summary>
        /// Hold the hibernation value of the control
        /// </summary>
        private HibernateMode hmHibernate = HibernateMode.Visible;

        /// <summary>
        /// Constructor
        /// </summary>
        public BatteryHealthUC()
        {
            InitializeComponent();
            DataContext = PCHSFactory.Gadgets.Battery;
        }

        /// <summary>
        /// Get/set the hibernation value of the control: its binding is dropped while it hibernates in binding mode
        /// </summary>
        public HibernateMode Hibernation
        {
            set
            {
                DataContext = (value & HibernateMode.Binding) == HibernateMode.Binding ? null : PCHSFactory.Gadgets.Battery;
                hmHibernate = value;
            }
            get { return hmHibernate; }
        }
    }
}
