using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DorreVan.Common.Utility
{
    /// <summary>
    /// Performs Panel like functionality
    /// </summary>

    public partial class MessageBoxPanel : Window
    {
        #region Bindable dependency
        /// <summary>
        /// Instantiate ItemsSource property as a Dependency property
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
                                DependencyProperty.Register
                                     ("ItemsSourceProperty", typeof(IEnumerable),
                                     typeof(MessageBoxPanel));

        /// <summary>
        /// Instantiate AdvisorMessageBoxButton property as a Dependency property
        /// </summary>
        public static readonly DependencyProperty AdvisorMessageBoxButtonProperty =
                                DependencyProperty.Register
                                    ("AdvisorMessageBoxButtonProperty", typeof(AdvisorMessageBoxButton),
                                    typeof(MessageBoxPanel));
 
        /// <summary>
        /// Instantiate AdvisorMessageBoxImage property as a Dependency property
        /// </summary>
        public static readonly DependencyProperty AdvisorMessageBoxImageProperty =
                                DependencyProperty.Register
                                    ("AdvisorMessageBoxImageProperty", typeof(AdvisorMessageBoxImage),
                                    typeof(MessageBoxPanel));
 
        /// <summary>
        /// Instantiate AdvisorMessageBoxItemTemplate property as a Dependency property
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty =
                                DependencyProperty.Register
                                    ("ItemTemplateProperty", typeof(DataTemplate),
                                    typeof(MessageBoxPanel));

        /// <summary>
        /// Instantiate MessageText property as a Dependency property
        /// </summary>
        public static readonly DependencyProperty MessageTextProperty =
                                DependencyProperty.Register
                                     ("MessageTextProperty", typeof(string),
                                     typeof(MessageBoxPanel));

        /// <summary>
        /// Instantiate MessageDetail property as a Dependency property
        /// </summary>
        public static readonly DependencyProperty MessageDetailProperty =
                                DependencyProperty.Register
                                    ("MessageDetailProperty", typeof(string),
                                    typeof(MessageBoxPanel));

        /// <summary>
        /// Instantiate HelpLink property as a Dependency property
        /// </summary>
        public static readonly DependencyProperty HelpLinkProperty =
                                DependencyProperty.Register
                                    ("HelpLinkProperty", typeof(string),
                                    typeof(MessageBoxPanel));

        #endregion
        #region Member variables
        /// <summary>
        /// Instantiate AdvisorMessageBoxResult with default as None
        /// </summary>
        private AdvisorMessageBoxResult _advisorMessageBoxResult = AdvisorMessageBoxResult.None;

        /// <summary>
        /// Instantiate the callback for MessageBoxPanel.
        /// </summary>
        private AdvisorMessageBoxCallback _advisorMessageBoxCallback = null;

        /// <summary>
        /// Instantiate parent window to handle PreviewMouseDown event
        /// </summary>
        private Window _parentWnd = null;

        /// <summary>
        /// Instantiate CancelButton
        /// </summary>
        private Button _cancelButton = null;

        /// <summary>
        /// Instantiate OkButton
        /// </summary>
        private Button _okButton = null;

        /// <summary>
        /// Instantiate NoButton
        /// </summary>
        private Button _noButton = null;

        /// <summary>
        /// Instantiate YesButton
        /// </summary>
        private Button _yesButton = null;
        #endregion
        #region Constructors and overridden methods
        /// <summary>
        /// Initializes a new instance of the MessageBoxPanel panel control class.
        /// </summary>
        public MessageBoxPanel()
        {
            InitializeComponent();
            
            // By default, updated default message box button to OK
            AdvisorMessageBoxButton = AdvisorMessageBoxButton.OK;
            AdvisorMessageBoxImage = AdvisorMessageBoxImage.None;
        }

        /// <summary>
        /// Overridden OnInitialized event
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnInitialized(EventArgs e)
        {
            // Call base initialized
            base.OnInitialized(e);

            // Initialize button events
            InitializeButtonEvents();

            // Wire up the Message.LayoutUpdated event so we can keep the surrounding panel filling within the dialog
            advisorMessageBoxMessageText.LayoutUpdated += new EventHandler(advisorMessageBoxMessageText_LayoutUpdated);
        }

        /// <summary>
        /// Text layout updated event
        /// </summary>
        /// <param name="sender">message text</param>
        /// <param name="e">event args</param>
        private void advisorMessageBoxMessageText_LayoutUpdated(object sender, EventArgs e)
        {
            UpdateSize();
        }
        #endregion
        #region  Button click events
        /// <summary>
        /// No button click
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void noButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.No);
        }

        /// <summary>
        /// Yes button click
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void yesButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.Yes);
        }

        /// <summary>
        /// OK button click
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void okButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.OK);
        }

        /// <summary>
        /// Cancel Button click
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.Cancel);
        }
        #endregion
        #region Control events(mouse event/on closing etc)
        /// <summary>
        /// Cancels closing of the window.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Apply the delta in position to the control location, allowing the user to drag
        /// the popup around inside the dialog.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void OnDragDelta_WindowControlBarThumb(object sender, DragDeltaEventArgs e)
        {
            this.Left += e.HorizontalChange;
            this.Top += e.VerticalChange;
        }

        /// <summary>
        /// On Button click close the message box
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Event args</param>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// On Help button click event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void MessageBoxOnHelpLinkClick(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Show the message box panel
        /// </summary>
        public void ShowPanel(Window _parent)
        {
            // Default binding for the Message box attached to Control
            this.DataContext = this;

            Topmost = false;

            // Set focus to the popup
            Focus();

            SetButtonVisibility();
            SetMessageVisibility();
            SetCollectionVisibility();

            if (_parent != null)
            {
                this.Owner = _parent;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ShowDialog();
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                ShowDialog();
            }

        }

        /// <summary>
        /// Gets or sets the <see cref="ItemsSourceProperty"/> property.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="AdvisorMessageBoxButton"/> property.
        /// </summary>
        public AdvisorMessageBoxButton AdvisorMessageBoxButton
        {
            get
            {
                return (AdvisorMessageBoxButton)GetValue(AdvisorMessageBoxButtonProperty);
            }
            set
            {
                SetValue(AdvisorMessageBoxButtonProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="AdvisorMessageBoxImage"/> property.
        /// </summary>
        public AdvisorMessageBoxImage AdvisorMessageBoxImage
        {
            get
            {
                return (AdvisorMessageBoxImage)GetValue(AdvisorMessageBoxImageProperty);
            }
            set
            {
                SetValue(AdvisorMessageBoxImageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ItemTemplateProperty"/> property.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MessageTextProperty"/> property.
        /// </summary>
        public string MessageText
        {
            get
            {
                if (GetValue(MessageTextProperty) != null)
                    return GetValue(MessageTextProperty).ToString();
                else
                    return string.Empty;
            }
            set
            {
                SetValue(MessageTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MessageDetailProperty"/> property.
        /// </summary>
        public string MessageDetail
        {
            get
            {
                if (GetValue(MessageDetailProperty) != null)
                    return GetValue(MessageDetailProperty).ToString();
                else
                    return string.Empty;
            }
            set
            {
                SetValue(MessageDetailProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="HelpLinkProperty"/> property.
        /// </summary>
        public string HelpLink
        {
            get
            {
                if (GetValue(HelpLinkProperty) != null)
                    return GetValue(HelpLinkProperty).ToString();
                else
                    return string.Empty;
            }
            set
            {
                SetValue(HelpLinkProperty, value);
            }
        }

        /// <summary>
        /// Gets the result on behave of user interaction to MessageBoxPanel.
        /// </summary>
        public AdvisorMessageBoxResult AdvisorMessageBoxResult
        {
            get
            {
                return _advisorMessageBoxResult;
            }
            set
            {
                _advisorMessageBoxResult = value;
            }
        }

        /// <summary>
        /// Gets or sets the last callback for this control. 
        /// </summary>
        public AdvisorMessageBoxCallback AdvisorMessageBoxCallback
        {
            get
            {
                return _advisorMessageBoxCallback;
            }
            set
            {
                _advisorMessageBoxCallback = value;
            }
        }
        #endregion
        #region Overrides method OnRender
        /// <summary>
        /// Overrides OnRender
        /// </summary>
        /// <param name="drawingContext">Drawing context</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            UpdateSize();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Update size of the window dynamically based on contents
        /// </summary>
        private void UpdateSize()
        {
            double newHeight = 126;
            
            newHeight += 15;    //spacer
            newHeight += 20;    //bottom border

            if (advisorMessageBoxMessageText.Visibility == Visibility.Visible)
                newHeight += advisorMessageBoxMessageText.ActualHeight;

            if (advisorMessageBoxMessageTextBlock.Visibility == Visibility.Visible)
                newHeight += advisorMessageBoxMessageTextBlock.ActualHeight + 10;

            if (advisorMessageBoxHelpLinkContentControl.Visibility == Visibility.Visible)
                newHeight += advisorMessageBoxHelpLinkContentControl.ActualHeight + 10;

            if (MessageBoxCollectionsGrid.Visibility == Visibility.Visible)
                newHeight += MessageBoxCollectionsGrid.ActualHeight + 10;

            if (newHeight != this.Height)
                this.Height = newHeight;
        }

        /// <summary>
        /// Capture button result based on user interaction on message box
        /// </summary>
        /// <param name="result">Which button is pressed by user</param>
        public void CaptureButtonResult(AdvisorMessageBoxResult result)
        {
            // Makes panel hidden
            this.Visibility = Visibility.Hidden;

            // Sets the button result
            _advisorMessageBoxResult = result;

            // Reset the data
            DataContext = null;
            AdvisorMessageBoxImage = AdvisorMessageBoxImage.None;
            AdvisorMessageBoxButton = AdvisorMessageBoxButton.OK;
            Title = string.Empty;
            MessageText = string.Empty;
            MessageDetail = string.Empty;
            HelpLink = string.Empty;
            ItemTemplate = null;
            _advisorMessageBoxResult = result;

            if (_advisorMessageBoxCallback != null)
                // Executes the callback
                _advisorMessageBoxCallback.Invoke(_advisorMessageBoxResult);
        }

        /// <summary>
        /// Assign click event to button dynamically
        /// </summary>
        private void InitializeButtonEvents()
        {
            _cancelButton = this.FindName("advisorMessageBoxCancelButton") as Button;
            if (_cancelButton != null)
            {
                _cancelButton.Click += new RoutedEventHandler(cancelButton_Click);
                _cancelButton.Tag = "MB_CANCEL";
            }
            _okButton = this.FindName("advisorMessageBoxOKButton") as Button;
            if (_okButton != null)
            {
                _okButton.Click += new RoutedEventHandler(okButton_Click);
                _okButton.Tag = "MB_OK";
            }
            _yesButton = this.FindName("advisorMessageBoxYesButton") as Button;
            if (_yesButton != null)
            {
                _yesButton.Click += new RoutedEventHandler(yesButton_Click);
                _yesButton.Tag = "MB_YES";
            }
            _noButton = this.FindName("advisorMessageBoxNoButton") as Button;
            if (_noButton != null)
            {
                _noButton.Click += new RoutedEventHandler(noButton_Click);
                _noButton.Tag = "MB_NO";
            }
        }

        /// <summary>
        /// Set the visibility of buttons dynamically based on the user properties set
        /// for this control.
        /// </summary>
        private void SetButtonVisibility()
        {
            // Hide all buttons
            _okButton.Visibility = Visibility.Hidden;
            _yesButton.Visibility = Visibility.Hidden;
            _noButton.Visibility = Visibility.Hidden;
            _cancelButton.Visibility = Visibility.Hidden;

            // Display this button
            switch (AdvisorMessageBoxButton)
            {
                case AdvisorMessageBoxButton.OK:
                    _okButton.Visibility = Visibility.Visible;
                    _okButton.Focus();
                    break;
                case AdvisorMessageBoxButton.OKCancel:
                    _okButton.Visibility = Visibility.Visible;
                    _cancelButton.Visibility = Visibility.Visible;
                    _okButton.Focus();
                    break;
                case AdvisorMessageBoxButton.YesNo:
                    _yesButton.Visibility = Visibility.Visible;
                    _noButton.Visibility = Visibility.Visible;
                    _yesButton.Focus();
                    break;
                case AdvisorMessageBoxButton.YesNoCancel:
                    _yesButton.Visibility = Visibility.Visible;
                    _noButton.Visibility = Visibility.Visible;
                    _cancelButton.Visibility = Visibility.Visible;
                    _yesButton.Focus();
                    break;
            }
        }

        /// <summary>
        /// Set the visibility of the message detail and help link dynamically based on the user properties set
        /// for this control.
        /// </summary>
        private void SetMessageVisibility()
        {
            TextBlock _adbMessageTextBlock = this.FindName("advisorMessageBoxMessageTextBlock") as TextBlock;
            ContentControl _advisorMessageImageHelpLinkControl = this.FindName("advisorMessageBoxHelpLinkContentControl") as ContentControl;

            if (_adbMessageTextBlock != null && _advisorMessageImageHelpLinkControl != null)
            {
                _adbMessageTextBlock.Visibility = Visibility.Hidden;
                _advisorMessageImageHelpLinkControl.Visibility = Visibility.Hidden;

                if (!HelpLink.Equals(string.Empty))
                {
                    _advisorMessageImageHelpLinkControl.Visibility = Visibility.Visible;
                }
                else
                {
                    if (!MessageDetail.Equals(string.Empty))
                    {
                        _adbMessageTextBlock.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Set the visibility of the item collection dynamically based on the user properties set
        /// for this control.
        /// </summary>
        private void SetCollectionVisibility()
        {
            Grid _advisorMessageBoxCollectionGrid = this.FindName("MessageBoxCollectionsGrid") as Grid;
            ItemsControl _advisorMessageBoxItemsControl = this.FindName("MessageBoxItemsControl") as ItemsControl;
                   
            if (_advisorMessageBoxCollectionGrid != null && _advisorMessageBoxItemsControl != null)
            {
                _advisorMessageBoxItemsControl.ItemsSource = null;
                _advisorMessageBoxItemsControl.ItemTemplate = null;
                _advisorMessageBoxCollectionGrid.Visibility = Visibility.Hidden;

                if (ItemsSource != null && ItemTemplate != null)
                {
                    _advisorMessageBoxItemsControl.ItemsSource = ItemsSource;
                    _advisorMessageBoxItemsControl.ItemTemplate = ItemTemplate;
                    _advisorMessageBoxCollectionGrid.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
    }
}
