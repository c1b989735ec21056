/*
 * Binds the security manager from the gadget factory as the page's DataContext and shows its
 * associated content items in the categories control. When the manager's ReadyToBind flag is not
 * yet set, binding waits for it. Once bound, the page listens to the manager's antivirus, internet
 * security, firewall and automatic update objects. Any Status or LaunchAppParam change on them
 * queues a refresh of the content items on the application dispatcher. The refresh holds a lock
 * shared through Utilities and logs any exception instead of letting it escape. The Hibernation
 * property removes the data context, the content and the handlers, then reruns the ready check to
 * restore them.
 */
using System.ComponentModel;
using System.Windows.Controls;
using DorreVan.PCHealthSecurity.Lib;
using DorreVan.Common.Interfaces;
using System.Windows;
using DorreVan.Common.SystemStatus;
using System.Windows.Threading;
using System;
using DorreVan.Common.Utility.Logging;
using DorreVan.Common.Utility;  
using DorreVan.Common.Content;
namespace DorreVan.PCHealthSecurity.Windows
{
    /// <summary>
    /// Interaction logic for Security.xaml
    /// </summary>
    public partial class Security : CeeTrackPage, IHibernate
    {
        #region Private Members
        private SecurityManager _securityManager;
        /// <summary>
        /// Application whose dispatcher runs the content refreshes. It is fetched on the first
        /// matching status change and reused after that.
        /// </summary>
        private Application app;
        #endregion

        #region Constructor
        public Security()
        {
            InitializeComponent();                      
            app = null;
        }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            _securityManager = PCHSFactory.Gadgets.Security;
            ReadyBinding();
        }
        #endregion

        #region Methods

        private void ReadyBinding()
        {            
            // When the manager is not ready, binding is deferred to OnReadyToBind. The
            // remove-then-add pair keeps one subscription when this runs again after hibernation.
            if (!_securityManager.ReadyToBind)
            {
                // start listening to the property changes on the gadget manager.
                _securityManager.PropertyChanged -= OnReadyToBind;
                _securityManager.PropertyChanged += OnReadyToBind;
            }
            else
            {
                // do the magic binding thing
                Bind();
            }
        }

        private void Bind()
        {
            // The manager becomes the DataContext even when the content check below fails.
            this.DataContext = _securityManager;
           
            // The four component subscriptions are made only when the content has at least one
            // item. If the content is null or empty at bind time, later status changes trigger no
            // refresh until the page is bound again.
            if (_securityManager.GetAssociatedContent() != null &&
                _securityManager.GetAssociatedContent().Items != null &&
                _securityManager.GetAssociatedContent().Items.Count > 0)
           {
               CategoriesItemsControl.ItemsSource = _securityManager.GetAssociatedContent().Items;
               // Each pair removes the handler before adding it, so binding again does not stack
               // duplicate subscriptions on the same component.
               _securityManager.AntiVirus.PropertyChanged -= SecurityManager_PropertyChanged;
               _securityManager.AntiVirus.PropertyChanged +=
                   SecurityManager_PropertyChanged;
               _securityManager.InternetSecurity.PropertyChanged -= SecurityManager_PropertyChanged;
               _securityManager.InternetSecurity.PropertyChanged +=
                  SecurityManager_PropertyChanged;
               _securityManager.Firewall.PropertyChanged -= SecurityManager_PropertyChanged;
               _securityManager.Firewall.PropertyChanged +=
                 SecurityManager_PropertyChanged;
               _securityManager.WindowsAutoUpdate.PropertyChanged -= SecurityManager_PropertyChanged;
               _securityManager.WindowsAutoUpdate.PropertyChanged +=
                 SecurityManager_PropertyChanged;
           }

        }

        private void SecurityManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored. Each matching change queues its own refresh, so
            // several quick changes queue several refreshes.
            if (e.PropertyName.Equals("Status") || e.PropertyName.Equals("LaunchAppParam"))
            {
                if (app == null)
                {
                    app = Application.Current;
                }

                if (app != null)
                {
                    // BeginInvoke returns at once and runs the refresh on the application
                    // dispatcher's thread at DataBind priority, whatever thread raised the
                    // component's event.
                    app.Dispatcher.BeginInvoke(
                         DispatcherPriority.DataBind,
                         new DispatcherOperationCallback(SetContentsItemsSource), null);
                }
            }
        }
        /// <summary>
        /// The argument is always null here and is not read. The DispatcherOperationCallback
        /// signature requires an object parameter and return value, so null is returned.
        /// </summary>
        private object SetContentsItemsSource(object defaultActionBundle)
        {
            lock (Utilities.SharedLock)
            {
                try
                {
                    ContentCategory items = _securityManager.GetAssociatedContent();
                    // Null or empty content leaves the previously shown items in place instead of
                    // clearing them.
                    if (items != null && items.Items != null && items.Items.Count > 0)
                    {
                        CategoriesItemsControl.ItemsSource = items.Items;
                    }                
                }

                catch (Exception ex)
                {
                    Log.HandleException(ex, "SetContentsItemsSource(object defaultActionBundle)");
                }
            }

            return null;
        }
        private void OnReadyToBind(object sender, PropertyChangedEventArgs e)
        {
            // Unsubscribing before Bind stops a later ReadyToBind notification from binding a
            // second time.
            if (e.PropertyName.Equals("ReadyToBind") && _securityManager.ReadyToBind)
            {
                _securityManager.PropertyChanged -= OnReadyToBind;
                Bind();
            }
        }
        #endregion

        #region IHibernate Members
        private HibernateMode hmHibernate = HibernateMode.Active;
        /// <summary>
        /// Hibernating runs the binding, services and UI-element steps, in that order, for flags in
        /// the new value. Reactivating runs the UI-element, services and binding undo steps for
        /// flags in the stored value. Example: going from DisableBinding to Active runs
        /// UnHibernateBindingMode only. Moving between two non-active modes only applies the new
        /// flags.
        /// </summary>
        public HibernateMode Hibernation
        {
            get
            {
                return hmHibernate;
            }
            set
            {
                if (hmHibernate == value)
                {
                    // Do nothing
                    return;
                }
                if (value == HibernateMode.Active)
                {
                    if ((HibernateMode.DisableUIElement & hmHibernate) == HibernateMode.DisableUIElement)
                    {
                        UnHibernateUIElementMode();
                    }
                    if ((HibernateMode.DisableServices & hmHibernate) == HibernateMode.DisableServices)
                    {
                        UnHibernateServicesMode();
                    }
                    if ((HibernateMode.DisableBinding & hmHibernate) == HibernateMode.DisableBinding)
                    {
                        UnHibernateBindingMode();
                    }
                }
                else
                {
                    if ((HibernateMode.DisableBinding & value) == HibernateMode.DisableBinding)
                    {
                        HibernateBindingMode();
                    }
                    if ((HibernateMode.DisableServices & value) == HibernateMode.DisableServices)
                    {
                        HibernateServicesMode();
                    }
                    if ((HibernateMode.DisableUIElement & value) == HibernateMode.DisableUIElement)
                    {
                        HibernateUIElementMode();
                    }
                }
                hmHibernate = value;
            }
        }

        /// <summary>
        /// Removes everything Bind and ReadyBinding attach, so UnHibernateBindingMode can call
        /// ReadyBinding and rebuild from scratch.
        /// </summary>
        private void HibernateBindingMode()
        {
            // Unsubscribe to manager prop change on ready to bind property
            _securityManager.PropertyChanged -= OnReadyToBind;
            DataContext = null;
            CategoriesItemsControl.ItemsSource = null;
            _securityManager.AntiVirus.PropertyChanged -= SecurityManager_PropertyChanged;
            _securityManager.InternetSecurity.PropertyChanged -= SecurityManager_PropertyChanged;
            _securityManager.Firewall.PropertyChanged -= SecurityManager_PropertyChanged;
            _securityManager.WindowsAutoUpdate.PropertyChanged -= SecurityManager_PropertyChanged;
        }

        private void HibernateServicesMode()
        {
            //Do nothing
        }

        private void HibernateUIElementMode()
        {
            // Do Nothing 
        }

        private void UnHibernateUIElementMode()
        {
            // Do nothing
        }

        private void UnHibernateServicesMode()
        {
            //Do nothing
        }

        private void UnHibernateBindingMode()
        {
            ReadyBinding();
        }
        #endregion

        /// <summary>
        /// Goes back one entry in the page navigation history.
        /// </summary>
        private void OnBttNavBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
