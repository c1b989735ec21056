/*
 * Shows the printer collection from the gadget factory in a list box and fills the categories
 * control with the selected printer's associated content items. Binding waits until the collection
 * reports ReadyToBind: it binds during initialization if the flag is already set, or otherwise
 * subscribes to PropertyChanged and binds when the flag turns true. currentIndex is shared by the
 * selection, ready-state and collection-change handlers, so the user's row is remembered while the
 * collection refreshes and is put back afterwards. The Hibernation property tears the binding down
 * and later reruns the ready check to rebuild it.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DorreVan.Common.Content;
using DorreVan.PCHealthSecurity.Lib;
using System.Windows.Threading;
using DorreVan.Common.Utility;
using DorreVan.Common.Utility.Logging;
using DorreVan.Common.Interfaces;
using DorreVan.Common.SystemStatus;
using System.Windows.Resources;

namespace DorreVan.PCHealthSecurity.Windows
{
    public partial class PrinterStatus : CeeTrackPage, IHibernate
    {
        #region Private Members
        /// <summary>
        /// Last known selected row, -1 until something is selected. It is never overwritten with -1
        /// by a selection change, so it survives a refresh that clears the list box.
        /// </summary>
        private int currentIndex = -1;
        private HPPrinters _printers;
        #endregion

        #region Constructor
        public PrinterStatus()
        {
            InitializeComponent();
            this.Loaded +=new RoutedEventHandler(PrinterStatus_Loaded);
        }

        /// <summary>
        /// The ready-state handler is attached only if Bind set ItemsSource before the page loaded.
        /// If binding is still pending, ItemsSource is null here and no handler is added.
        /// </summary>
        private void PrinterStatus_Loaded(object sender, RoutedEventArgs e)
        {
            HPPrinters collection = printerListBox.ItemsSource as HPPrinters;
            if (collection != null)
            {
                collection.PropertyChanged += new PropertyChangedEventHandler(collection_PropertyChanged);
            }
        }

        private void collection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HPPrinters collection = printerListBox.ItemsSource as HPPrinters;
            // Example: with row 2 selected, ReadyToBind turning false saves 2, and turning true
            // again sets SelectedIndex back to 2. A saved -1 clears the selection.
            if (collection != null && e.PropertyName == "ReadyToBind")
            {
                if(!collection.ReadyToBind)
                {                
                   currentIndex = printerListBox.SelectedIndex;               
                }
                
                if (collection.ReadyToBind)
                {
                    printerListBox.SelectedIndex = currentIndex;                    
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            _printers = PCHSFactory.Gadgets.Printers;
            ReadyBinding();
        }

        private void printerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a row replaces the categories content. If that printer has no associated
            // content, the previous items stay shown.
            if (printerListBox.SelectedIndex != -1)
            {
                currentIndex = printerListBox.SelectedIndex;
                ContentCategory content = _printers.GetAssociatedContent((HPPrinter)printerListBox.SelectedItem);
                if (content != null)
                {
                    CategoriesItemsControl.ItemsSource = content.Items;
                }
            }
        }
        #endregion

        #region Methods
        private void ReadyBinding()
        {
            // When the collection is not ready, binding is deferred to OnReadyToBind. The
            // remove-then-add pair keeps a single subscription when this runs again after
            // hibernation.
            if (!_printers.ReadyToBind )
            {
                // start listening to the property changes on the gadget manager.
                _printers.PropertyChanged -= OnReadyToBind;
                _printers.PropertyChanged += OnReadyToBind;
            }
            else
            {
                // do the magic binding thing
                Bind();
            }
        }
        private void Bind()
        {
            printerListBox.ItemsSource = _printers;
            // When the list has rows, selecting row 0 raises SelectionChanged, which records
            // currentIndex and loads content. The lookup below then sets the same items directly.
            printerListBox.SelectedIndex = 0;
            // This handler is added without a prior removal. HibernateBindingMode removes it, so
            // rebinding after hibernation still leaves one subscription.
            _printers.CollectionChanged += new NotifyCollectionChangedEventHandler(Printers_CollectionChanged);
                
            if (_printers.GetAssociatedContent((HPPrinter)printerListBox.SelectedItem) != null)
            {
                CategoriesItemsControl.ItemsSource = _printers.GetAssociatedContent((HPPrinter)printerListBox.SelectedItem).Items;
            }
        }

        private void Printers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // If a collection change clears the selection, the remembered row is put back.
            if (printerListBox.SelectedIndex == -1)
            {
                printerListBox.SelectedIndex = currentIndex;
            }
        }

        private void OnReadyToBind(object sender, PropertyChangedEventArgs e)
        {
            // The handler removes itself once the collection is ready, so each wait leads to a
            // single Bind.
            if (e.PropertyName.Equals("ReadyToBind") && _printers.ReadyToBind)
            {
                _printers.PropertyChanged -= OnReadyToBind;
                Bind();
            }
        }

        #endregion

        #region IHibernate Members
        private HibernateMode hmHibernate = HibernateMode.Active;
        /// <summary>
        /// Hibernating runs the binding, services and UI-element steps, in that order, for each
        /// flag in the new value. Returning to Active runs the undo steps in reverse order for each
        /// flag in the stored value. Example: going from DisableBinding to Active calls
        /// UnHibernateBindingMode, which rebinds. Moving between two non-active modes only applies
        /// the new flags. Only the binding steps do any work on this page.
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
        /// Detaches the ready-state wait, the list's source and the collection-change handler, and
        /// clears the categories. The handler added in PrinterStatus_Loaded stays attached.
        /// </summary>
        private void HibernateBindingMode()
        {
            _printers.PropertyChanged -= OnReadyToBind;
            printerListBox.ItemsSource = null;
            _printers.CollectionChanged -= new NotifyCollectionChangedEventHandler(Printers_CollectionChanged);
            CategoriesItemsControl.ItemsSource = null;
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
        /// Returns to the previous entry in the navigation history.
        /// </summary>
        private void OnBttNavBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
