/*
 * Shows the storage monitor's disk list in seven list boxes, one per drive type, keeping at most
 * one drive selected across them and collapsing the content controls of the boxes not picked.
 * Binding waits for the monitor's ReadyToBind flag: OnInitialized calls ReadyBinding, which either
 * binds at once or subscribes to PropertyChanged and binds once the flag turns true. Bind wraps
 * the one disk collection in seven filtered views, selects a drive, then hooks the selection and
 * collection-change handlers. _currentListBoxName and _currentItemIndex remember the selection so
 * it can be restored after the collection changes or after a rebind. The Hibernation property
 * tears the binding and handlers down and rebuilds them through ReadyBinding on wake.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using DorreVan.Common.Interfaces;
using DorreVan.Common.SystemStatus;
using DorreVan.PCHealthSecurity.Lib;

namespace DorreVan.PCHealthSecurity.Windows
{
    /// <summary>
    /// Interaction logic for SystemStorage.xaml
    /// </summary>
    public partial class SystemStorage : CeeTrackPage, IHibernate
    {
        #region Members

        /// <summary>
        /// Source of the disk list, taken from PCHSFactory in OnInitialized; its ReadyToBind flag
        /// decides when Bind may run.
        /// </summary>
        private StorageMonitor _storageMonitor;
        /// <summary>
        /// Collection returned by MonitorStorage and shared by all seven views; it is null before
        /// the first Bind and after HibernateBindingMode.
        /// </summary>
        private ObservableCollection<DiskInformation> _diskInfo;
        /// <summary>
        /// Supplies the per-drive-type predicates used as list box filters.
        /// </summary>
        private DriveTypeFilter _dtf;
        /// <summary>
        /// Seven separate views over the same collection, one per list box, because Items.Filter
        /// applies to the view behind ItemsSource and one shared view would be left holding only
        /// the last filter set.
        /// </summary>
        private ListCollectionView _lcv1;
        private ListCollectionView _lcv2;
        private ListCollectionView _lcv3;
        private ListCollectionView _lcv4;
        private ListCollectionView _lcv5;
        private ListCollectionView _lcv6;
        private ListCollectionView _lcv7;

        /// <summary>
        /// Name of the list box holding the remembered selection, looked up with FindName, so it
        /// must match a list box name in the XAML; null means nothing is remembered and
        /// SelectFirstAvailableDrive picks a box by priority.
        /// </summary>
        private string _currentListBoxName;
        /// <summary>
        /// Index of the remembered item within that list box's filtered items, not within the full
        /// disk collection.
        /// </summary>
        private int _currentItemIndex = -1;
        /// <summary>
        /// Current hibernation flags; starts awake, so the first non-Wake value set goes through
        /// the hibernate branch.
        /// </summary>
        private HibernateMode hmHibernate = HibernateMode.Wake;

        #endregion

        #region Constructor.

        public SystemStorage() : base()
        {
            InitializeComponent();
        }

        #endregion

        #region Initializer

        /// <summary>
        /// The monitor and filter are assigned before ReadyBinding because that call may run Bind
        /// immediately, and Bind reads both.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            _storageMonitor = PCHSFactory.Gadgets.SystemStorage;
            _dtf = new DriveTypeFilter();
            ReadyBinding();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only makes FixedDriveListBox visible when it already has filtered items at load time; it
        /// never collapses it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (FixedDriveListBox.Items.Count > 0)
            {
                FixedDriveListBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reacts only to the ReadyToBind property and only when it is true; a change to false does
        /// nothing. The handler stays subscribed after binding, so each later change to true runs
        /// Bind again.
        /// </summary>
        private void OnReadyToBind(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ReadyToBind"))
            {
                if (_storageMonitor.ReadyToBind)
                {
                    Bind();
                }
            }
        }

        #endregion

        /// <summary>
        /// Attached to DriveListStackPanel with AddHandler, so it receives the bubbled
        /// SelectionChanged of every list box inside it; OriginalSource tells which box raised it.
        /// </summary>
        void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            ListBox lb = e.OriginalSource as ListBox;
            if (lb != null)
            {
                // Clearing the other boxes below raises their own SelectionChanged with
                // SelectedIndex -1, which this guard ignores, so the cascade does not loop or
                // overwrite the remembered selection.
                if (lb.SelectedIndex > -1)
                {
                    // The index is stored before the name, so a list box whose name matches none
                    // of the cases updates only the index.
                    _currentItemIndex = lb.SelectedIndex;
                    switch (lb.Name)
                    {
                        // Each case has the same shape: remember this box, clear the other six,
                        // show this box's content control and collapse the other six. For example,
                        // picking the second removable drive gives RemovableDriveListBox and 1,
                        // and only RemovableContentControl stays visible.
                        case "FixedDriveListBox":
                            {
                                _currentListBoxName = "FixedDriveListBox";
                                RemovableDriveListBox.SelectedIndex = CDRomDriveListBox.SelectedIndex = NetworkDriveListBox.SelectedIndex = RamDriveListBox.SelectedIndex = UnknownDriveListBox.SelectedIndex = NoRootDirectoryDriveListBox.SelectedIndex = -1;
                                FixedContentControl.Visibility = Visibility.Visible;
                                RemovableContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "RemovableDriveListBox":
                            {
                                _currentListBoxName = "RemovableDriveListBox";
                                FixedDriveListBox.SelectedIndex = CDRomDriveListBox.SelectedIndex = NetworkDriveListBox.SelectedIndex = RamDriveListBox.SelectedIndex = UnknownDriveListBox.SelectedIndex = NoRootDirectoryDriveListBox.SelectedIndex = -1;
                                RemovableContentControl.Visibility = Visibility.Visible;
                                FixedContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "CDRomDriveListBox":
                            {
                                _currentListBoxName = "CDRomDriveListBox";
                                RemovableDriveListBox.SelectedIndex = FixedDriveListBox.SelectedIndex = NetworkDriveListBox.SelectedIndex = RamDriveListBox.SelectedIndex = UnknownDriveListBox.SelectedIndex = NoRootDirectoryDriveListBox.SelectedIndex = -1;
                                CDRomContentControl.Visibility = Visibility.Visible;
                                RemovableContentControl.Visibility = FixedContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "NetworkDriveListBox":
                            {
                                _currentListBoxName = "NetworkDriveListBox";
                                RemovableDriveListBox.SelectedIndex = CDRomDriveListBox.SelectedIndex = FixedDriveListBox.SelectedIndex = RamDriveListBox.SelectedIndex = UnknownDriveListBox.SelectedIndex = NoRootDirectoryDriveListBox.SelectedIndex = -1;
                                NetworkContentControl.Visibility = Visibility.Visible;
                                RemovableContentControl.Visibility = CDRomContentControl.Visibility = FixedContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "RamDriveListBox":
                            {
                                _currentListBoxName = "RamDriveListBox";
                                RemovableDriveListBox.SelectedIndex = CDRomDriveListBox.SelectedIndex = NetworkDriveListBox.SelectedIndex = FixedDriveListBox.SelectedIndex = UnknownDriveListBox.SelectedIndex = NoRootDirectoryDriveListBox.SelectedIndex = -1;
                                RamContentControl.Visibility = Visibility.Visible;
                                RemovableContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = FixedContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "UnknownDriveListBox":
                            {
                                _currentListBoxName = "UnknownDriveListBox";
                                RemovableDriveListBox.SelectedIndex = CDRomDriveListBox.SelectedIndex = NetworkDriveListBox.SelectedIndex = RamDriveListBox.SelectedIndex = FixedDriveListBox.SelectedIndex = NoRootDirectoryDriveListBox.SelectedIndex = -1;
                                UnknownContentControl.Visibility = Visibility.Visible;
                                RemovableContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = FixedContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "NoRootDirectoryDriveListBox":
                            {
                                _currentListBoxName = "NoRootDirectoryDriveListBox";
                                FixedDriveListBox.SelectedIndex = UnknownDriveListBox.SelectedIndex = RamDriveListBox.SelectedIndex = NetworkDriveListBox.SelectedIndex = CDRomDriveListBox.SelectedIndex = RemovableDriveListBox.SelectedIndex = -1;
                                NoRootDirectoryContentControl.Visibility = Visibility.Visible;
                                RemovableContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = FixedContentControl.Visibility = Visibility.Collapsed;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// On Remove, if the remembered box has no selection or its selected drive has the same
        /// Name as the first removed item, the memory is reset so a box is picked again by
        /// priority. For example, ejecting the selected removable drive clears the name and sets
        /// index 0, and the first non-empty box in priority order gets its first item selected.
        /// Only OldItems[0] is compared, so in a multi-item removal only the first item counts.
        /// </summary>
        void _diskInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                ListBox lb = (FindName(_currentListBoxName) as ListBox);
                if (lb.SelectedItem == null || ((DiskInformation)lb.SelectedItem).Name.Equals(((DiskInformation)e.OldItems[0]).Name))
                {
                    _currentListBoxName = null;
                    _currentItemIndex = 0;
                }
            }
            // Runs for every action, not just Remove, so adds, replaces and resets also re-apply
            // either the remembered selection or the priority pick.
            SelectFirstAvailableDrive();
        }

        #region Helpers

        /// <summary>
        /// Removing before adding keeps exactly one OnReadyToBind subscription, even though this
        /// runs both at initialization and on every wake from binding hibernation.
        /// </summary>
        private void ReadyBinding()
        {
            if (!_storageMonitor.ReadyToBind)
            {
                _storageMonitor.PropertyChanged -= new PropertyChangedEventHandler(OnReadyToBind);
                _storageMonitor.PropertyChanged += new PropertyChangedEventHandler(OnReadyToBind);
            }
            else
            {
                Bind();
            }
        }

        /// <summary>
        /// Each call fetches the collection from MonitorStorage again and builds fresh views, so
        /// any earlier views and the previous collection reference are replaced. The selection and
        /// collection handlers are attached after SelectFirstAvailableDrive, so the initial pick
        /// does not pass through them.
        /// </summary>
        private void Bind()
        {
            _diskInfo = _storageMonitor.MonitorStorage();
            _lcv1 = new ListCollectionView(_diskInfo);
            _lcv2 = new ListCollectionView(_diskInfo);
            _lcv3 = new ListCollectionView(_diskInfo);
            _lcv4 = new ListCollectionView(_diskInfo);
            _lcv5 = new ListCollectionView(_diskInfo);
            _lcv6 = new ListCollectionView(_diskInfo);
            _lcv7 = new ListCollectionView(_diskInfo);
            FixedDriveListBox.ItemsSource = _lcv1;
            // The filter is set after ItemsSource because it is stored on the view that
            // ItemsSource provides; setting it first would put it on a view that is then replaced.
            FixedDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeFixed);
            RemovableDriveListBox.ItemsSource = _lcv2;
            RemovableDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeRemovable);
            CDRomDriveListBox.ItemsSource = _lcv3;
            CDRomDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeCDRom);
            NetworkDriveListBox.ItemsSource = _lcv4;
            NetworkDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeNetwork);
            RamDriveListBox.ItemsSource = _lcv5;
            RamDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeRam);
            UnknownDriveListBox.ItemsSource = _lcv6;
            UnknownDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeUnknown);
            NoRootDirectoryDriveListBox.ItemsSource = _lcv7;
            NoRootDirectoryDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeNoRootDirectory);
            // Runs after all filters are in place, since the Items.Count checks in
            // SelectFirstAvailableDrive must see filtered counts per drive type.
            SelectFirstAvailableDrive();

            DriveListStackPanel.AddHandler(ListBox.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged));
            _diskInfo.CollectionChanged += new NotifyCollectionChangedEventHandler(_diskInfo_CollectionChanged);
        }

        /// <summary>
        /// Clears all seven selections first, so the step below starts with nothing selected
        /// anywhere.
        /// </summary>
        private void SelectFirstAvailableDrive()
        {
            FixedDriveListBox.SelectedIndex = -1;
            RemovableDriveListBox.SelectedIndex = -1;
            CDRomDriveListBox.SelectedIndex = -1;
            NetworkDriveListBox.SelectedIndex = -1;
            RamDriveListBox.SelectedIndex = -1;
            UnknownDriveListBox.SelectedIndex = -1;
            NoRootDirectoryDriveListBox.SelectedIndex = -1;
            // With nothing remembered, boxes are tried in the order Fixed, Removable, CDRom,
            // Network, Ram, Unknown, NoRootDirectory. The first non-empty one gets item 0
            // selected, and the content controls of the other six are collapsed. If every box is
            // empty, nothing is selected and the name stays null. Otherwise the remembered box
            // gets the remembered index back.
            if (_currentListBoxName == null)
            {
                if (FixedDriveListBox.Items.Count > 0)
                {
                    _currentListBoxName = "FixedDriveListBox";
                    // The chained assignment sets both the remembered index and the box's
                    // selection to 0.
                    FixedDriveListBox.SelectedIndex = _currentItemIndex = 0;
                    RemovableDriveListBox.SelectedIndex = -1;
                    CDRomDriveListBox.SelectedIndex = -1;
                    NetworkDriveListBox.SelectedIndex = -1;
                    RamDriveListBox.SelectedIndex = -1;
                    UnknownDriveListBox.SelectedIndex = -1;
                    NoRootDirectoryDriveListBox.SelectedIndex = -1;
                    RemovableContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                }
                else if (RemovableDriveListBox.Items.Count > 0)
                {
                    _currentListBoxName = "RemovableDriveListBox";
                    RemovableDriveListBox.SelectedIndex = _currentItemIndex = 0;
                    FixedDriveListBox.SelectedIndex = -1;
                    CDRomDriveListBox.SelectedIndex = -1;
                    NetworkDriveListBox.SelectedIndex = -1;
                    RamDriveListBox.SelectedIndex = -1;
                    UnknownDriveListBox.SelectedIndex = -1;
                    NoRootDirectoryDriveListBox.SelectedIndex = -1;
                    FixedContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                }
                else if (CDRomDriveListBox.Items.Count > 0)
                {
                    _currentListBoxName = "CDRomDriveListBox";
                    CDRomDriveListBox.SelectedIndex = _currentItemIndex = 0;
                    RemovableDriveListBox.SelectedIndex = -1;
                    FixedDriveListBox.SelectedIndex = -1;
                    NetworkDriveListBox.SelectedIndex = -1;
                    RamDriveListBox.SelectedIndex = -1;
                    UnknownDriveListBox.SelectedIndex = -1;
                    NoRootDirectoryDriveListBox.SelectedIndex = -1;
                    RemovableContentControl.Visibility = FixedContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                }
                else if (NetworkDriveListBox.Items.Count > 0)
                {
                    _currentListBoxName = "NetworkDriveListBox";
                    NetworkDriveListBox.SelectedIndex = _currentItemIndex = 0;
                    RemovableDriveListBox.SelectedIndex = -1;
                    CDRomDriveListBox.SelectedIndex = -1;
                    FixedDriveListBox.SelectedIndex = -1;
                    RamDriveListBox.SelectedIndex = -1;
                    UnknownDriveListBox.SelectedIndex = -1;
                    NoRootDirectoryDriveListBox.SelectedIndex = -1;
                    RemovableContentControl.Visibility = CDRomContentControl.Visibility = FixedContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                }
                else if (RamDriveListBox.Items.Count > 0)
                {
                    _currentListBoxName = "RamDriveListBox";
                    RamDriveListBox.SelectedIndex = _currentItemIndex = 0;
                    RemovableDriveListBox.SelectedIndex = -1;
                    CDRomDriveListBox.SelectedIndex = -1;
                    NetworkDriveListBox.SelectedIndex = -1;
                    FixedDriveListBox.SelectedIndex = -1;
                    UnknownDriveListBox.SelectedIndex = -1;
                    NoRootDirectoryDriveListBox.SelectedIndex = -1;
                    RemovableContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = FixedContentControl.Visibility = UnknownContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                }
                else if (UnknownDriveListBox.Items.Count > 0)
                {
                    _currentListBoxName = "UnknownDriveListBox";
                    UnknownDriveListBox.SelectedIndex = _currentItemIndex = 0;
                    RemovableDriveListBox.SelectedIndex = -1;
                    CDRomDriveListBox.SelectedIndex = -1;
                    NetworkDriveListBox.SelectedIndex = -1;
                    RamDriveListBox.SelectedIndex = -1;
                    FixedDriveListBox.SelectedIndex = -1;
                    NoRootDirectoryDriveListBox.SelectedIndex = -1;
                    RemovableContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = FixedContentControl.Visibility = NoRootDirectoryContentControl.Visibility = Visibility.Collapsed;
                }
                else if (NoRootDirectoryDriveListBox.Items.Count > 0)
                {
                    _currentListBoxName = "NoRootDirectoryDriveListBox";
                    NoRootDirectoryDriveListBox.SelectedIndex = _currentItemIndex = 0;
                    RemovableDriveListBox.SelectedIndex = -1;
                    CDRomDriveListBox.SelectedIndex = -1;
                    NetworkDriveListBox.SelectedIndex = -1;
                    RamDriveListBox.SelectedIndex = -1;
                    UnknownDriveListBox.SelectedIndex = -1;
                    FixedDriveListBox.SelectedIndex = -1;
                    RemovableContentControl.Visibility = CDRomContentControl.Visibility = NetworkContentControl.Visibility = RamContentControl.Visibility = UnknownContentControl.Visibility = FixedContentControl.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                (this.FindName(_currentListBoxName) as ListBox).SelectedIndex = _currentItemIndex;
            }
        }

        #endregion

        #region IHibernate

        /// <summary>
        /// Setting the same value again does nothing. Waking undoes each mode set in the old flags
        /// in the order UI element, services, binding, which reverses the hibernate order. For
        /// example, going from binding plus service to Wake runs UnHibernateServicesMode and then
        /// UnHibernateBindingMode. A non-Wake value only applies the modes it contains and undoes
        /// none, so moving from binding plus service to service alone leaves the binding torn down.
        /// </summary>
        public HibernateMode Hibernation
        {
            get { return hmHibernate; }
            set
            {
                if (hmHibernate == value)
                {
                    return;
                }

                if (value == HibernateMode.Wake)
                {
                    if ((hmHibernate & HibernateMode.HibernateUIElementMode) == HibernateMode.HibernateUIElementMode)
                    {
                        UnHibernateUIElementMode();
                    }

                    if ((hmHibernate & HibernateMode.HibernateServiceMode) == HibernateMode.HibernateServiceMode)
                    {
                        UnHibernateServicesMode();
                    }

                    if ((hmHibernate & HibernateMode.HibernateBindingMode) == HibernateMode.HibernateBindingMode)
                    {
                        UnHibernateBindingMode();
                    }
                }
                else
                {
                    if ((value & HibernateMode.HibernateBindingMode) == HibernateMode.HibernateBindingMode)
                    {
                        HibernateBindingMode();
                    }

                    if ((value & HibernateMode.HibernateServiceMode) == HibernateMode.HibernateServiceMode)
                    {
                        HibernateServicesMode();
                    }

                    if ((value & HibernateMode.HibernateUIElementMode) == HibernateMode.HibernateUIElementMode)
                    {
                        HibernateUIElementMode();
                    }
                }

                // Stored only after the mode methods run, so the Wake branch above can still read
                // the previous flags.
                hmHibernate = value;
            }
        }

        // Hibernation Binding mode support
        void HibernateBindingMode()
        {
            _storageMonitor.PropertyChanged -= new PropertyChangedEventHandler(OnReadyToBind);
            _lcv1 = null;
            _lcv2 = null;
            _lcv3 = null;
            _lcv4 = null;
            _lcv5 = null;
            _lcv6 = null;
            _lcv7 = null;
            FixedDriveListBox.ItemsSource = _lcv1;
            FixedDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeFixed);
            RemovableDriveListBox.ItemsSource = _lcv2;
            RemovableDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeRemovable);
            CDRomDriveListBox.ItemsSource = _lcv3;
            CDRomDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeCDRom);
            NetworkDriveListBox.ItemsSource = _lcv4;
            NetworkDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeNetwork);
            RamDriveListBox.ItemsSource = _lcv5;
            RamDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeRam);
            UnknownDriveListBox.ItemsSource = _lcv6;
            UnknownDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeUnknown);
            NoRootDirectoryDriveListBox.ItemsSource = _lcv7;
            NoRootDirectoryDriveListBox.Items.Filter = new Predicate<object>(_dtf.IsTypeNoRootDirectory);

            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            DriveListStackPanel.RemoveHandler(ListBox.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged));
            // The null check covers hibernating before ReadyToBind ever became true, when Bind
            // never ran and no collection exists.
            if (_diskInfo != null)
            {
                _diskInfo.CollectionChanged -= new NotifyCollectionChangedEventHandler(_diskInfo_CollectionChanged);
            }
            _diskInfo = null;
        }

        /// <summary>
        /// Has no body, so hibernating services changes nothing except the stored flags;
        /// HibernateUIElementMode below is the same.
        /// </summary>
        void HibernateServicesMode()
        {
        }

        void HibernateUIElementMode()
        {
        }

        /// <summary>
        /// Has no body, like UnHibernateServicesMode below, so waking these modes only clears the
        /// stored flags.
        /// </summary>
        void UnHibernateUIElementMode()
        {
        }

        void UnHibernateServicesMode()
        {
        }

        /// <summary>
        /// Rebinding goes through ReadyBinding, so a wake before the monitor is ready subscribes
        /// and waits instead of binding at once. Because the remembered name survives hibernation,
        /// the rebind restores the previously selected box and index.
        /// </summary>
        void UnHibernateBindingMode()
        {
            ReadyBinding();
        }

        #endregion

        /// <summary>
        /// Goes back one entry in the page's navigation history.
        /// </summary>
        void OnBttNavBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
