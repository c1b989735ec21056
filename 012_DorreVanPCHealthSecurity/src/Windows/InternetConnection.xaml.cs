using System.Windows;
using System.Windows.Controls.Primitives;
using DorreVan.Common.Interfaces;
using System.Windows.Markup;
using DorreVan.Common;
using DorreVan.PCHealthSecurity.Controls;

namespace DorreVan.PCHealthSecurity.Windows
{
    /// <summary>
    /// <b>This class describes the Internet Connection page</b>
    /// </summary>
    public partial class InternetConnection : CeeTrackPage, IHibernate
    {
        #region Members & Constructor
        /// <summary>
        /// Hold the Internet Connection pillar hibernation value
        /// </summary>
        private HibernateMode hmHibernate = HibernateMode.Visible;

        /// <summary>
        /// Constructor
        /// </summary>
        public InternetConnection()
        {
            InitializeComponent();
        }
        #endregion

        #region IHibernate Members

        /// <summary>
        /// Get/set the hibernation value of the Internet Connection page
        /// </summary>
        public HibernateMode Hibernation
        {
            set
            {
                if (hmHibernate == value)
                {
                    return;
                }

                InternetConnectionUC.Hibernation = value;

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
