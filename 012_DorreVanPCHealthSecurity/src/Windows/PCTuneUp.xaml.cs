/*
 * A WPF page that binds its main grid and category list to the GalroMex gadget taken from
 * PCHSFactory, waiting for the gadget's ReadyToBind flag before binding. Through IHibernate, the
 * page can drop those bindings and later restore them through the same readiness path. A back
 * button returns to the previous page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using DorreVan.PCHealthSecurity.Lib; 
using DorreVan.Common.SystemStatus;
using DorreVan.Common.Interfaces;

namespace DorreVan.PCHealthSecurity.Windows
{
    /// <summary>
    /// Interaction logic for PCTuneUp.xaml
    /// </summary>
    public partial class PCTuneUp : Page, IHibernate
    {
        /// <summary>
        /// Stays null until OnInitialized assigns it, so ReadyBinding and Bind must not run before
        /// then.
        /// </summary>
        private GalroMex _GalroMex;
        public PCTuneUp()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            _GalroMex = PCHSFactory.Gadgets.GalroMexGadget;
            ReadyBinding();            
        }

        private void ReadyBinding()
        {
            if (!_GalroMex.ReadyToBind)
            {
                // Removing the handler before adding it keeps at most one subscription, even when
                // ReadyBinding runs again after unhibernating.
                _GalroMex.PropertyChanged -= new PropertyChangedEventHandler(OnReadyToBind);
                _GalroMex.PropertyChanged += new PropertyChangedEventHandler(OnReadyToBind);
            }
            else
            {
                Bind();
            }
        }

        private void Bind()
        {
            mainGrid.DataContext = _GalroMex;
            // If there is no associated content, ItemsSource is left as it was.
            if (_GalroMex.GetAssociatedContent() != null)
                CategoriesItemsControl.ItemsSource = _GalroMex.GetAssociatedContent().Items;
        }

        private void OnReadyToBind(object sender, PropertyChangedEventArgs e)
        {
            // The handler checks both the property name and the current value, then unsubscribes
            // itself, so it binds only once per wait.
            if (e.PropertyName.Equals("ReadyToBind") && _GalroMex.ReadyToBind)
            {
                _GalroMex.PropertyChanged -= new PropertyChangedEventHandler(OnReadyToBind);
                Bind();
            }
        }

        #region IHibernate Members
        /// <summary>
        /// ReadyForUser has none of the Binding, Services or UIElement flags set.
        /// </summary>
        HibernateMode _HibernateMode = HibernateMode.ReadyForUser;
        public HibernateMode Hibernation
        {
           get { return _HibernateMode; }
           set
           {
              if (_HibernateMode == value)
                 return;

              // Undoes each flag the old mode had, in the reverse of hibernate order; for example,
              // Binding|Services calls UnHibernateServicesMode and then UnHibernateBindingMode.
              if (value == HibernateMode.ReadyForUser)
              {
                 if ((_HibernateMode & HibernateMode.UIElement) == HibernateMode.UIElement)
                    UnHibernateUIElementMode();
                 if ((_HibernateMode & HibernateMode.Services) == HibernateMode.Services)
                    UnHibernateServicesMode();
                 if ((_HibernateMode & HibernateMode.Binding) == HibernateMode.Binding)
                    UnHibernateBindingMode();
              }
              else
              {
                 // Applies only the flags in the new value, so flags kept from the old mode run
                 // again; for example, Binding to Binding|Services calls HibernateBindingMode
                 // again.
                 if ((value & HibernateMode.Binding) == HibernateMode.Binding)
                    HibernateBindingMode();
                 if ((value & HibernateMode.Services) == HibernateMode.Services)
                    HibernateServicesMode();
                 if ((value & HibernateMode.UIElement) == HibernateMode.UIElement)
                    HibernateUIElementMode();
              }
              _HibernateMode = value;
           }
        }

        private void HibernateBindingMode()
        {
            // Drops a pending readiness handler so the page cannot bind while hibernated.
            _GalroMex.PropertyChanged -= OnReadyToBind;
            mainGrid.DataContext = null;
            CategoriesItemsControl.ItemsSource = null;
        }
        private void HibernateServicesMode()
        {            
        }
        private void HibernateUIElementMode()
        {            
        }
        private void UnHibernateUIElementMode()
        {            
        }
        private void UnHibernateServicesMode()
        {            
        }
        private void UnHibernateBindingMode()
        {
            // Binds at once if the gadget is ready, or otherwise subscribes and waits.
            ReadyBinding();
        }


        #endregion

        private void OnBttNavBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
