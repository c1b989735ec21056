using System.Windows;
using System.Windows.Controls.Primitives;
using DorreVan.Common.Interfaces;
using System.Windows.Markup;
using System.Windows.Navigation;
using DorreVan.Common;
using DorreVan.PCHealthSecurity.Controls;

namespace DorreVan.PCHealthSecurity.Windows
{
    /// <summary>
    /// <b>This class describes the Battery Health page</b>
    /// </summary>
    public partial class BatteryHealth : CeeTrackPage, IHibernate
    {
        #region Members & Constructor
        /// <summary>
        /// Hold the Battery Health pillar hibernation value
        /// </summary>
        private HibernateMode hmHibernate = HibernateMode.Visible;

        /// <summary>
        /// Constructor
        /// </summary>
        public BatteryHealth()
        {
            InitializeComponent();
        }
        #endregion

        #region IHibernate Members

        /// <summary>
        /// Get/set the hibernation value of the Battery Health page
        /// </summary>
        public HibernateMode Hibernation
        {
            set
            {
                if (hmHibernate == value)
                {
                    return;
                }

                BatteryUC.Hibernation = value;

                hmHibernate = value;
            }
            get { return hmHibernate; }
        }
        #endregion
        #region EventHandlers

        /// <summary>
        /// Fired when back button clicked
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void OnBttNavBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
        #endregion
    }
}
