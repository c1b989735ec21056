/*
 * A reusable modal message window that shows a message, an optional detail or help link, an
 * optional templated item list, and a chosen set of OK, Cancel, Yes and No buttons. It also has a
 * separately toggled PII area with its own Yes and No buttons and a remember check box. A caller
 * sets the properties, then ShowPanel applies visibility and opens the window with ShowDialog. A
 * click reaches CaptureButtonResult, which hides the window, resets the properties and passes the
 * result to the callback, so the instance can be shown again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Markup;


namespace DorreVan.Common.Utility
{
    public partial class PIIPanel : System.Windows.Window
    {
        #region  Properties

        /// <summary>
        ///  ItemsSource property: play to set the collection which is used to load items in the checkbox.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSourceProperty", typeof(IEnumerable), typeof(PIIPanel));

        /// <summary>
        /// AdvisorMessageBoxButton Property - Play to set which button will be visible in the AdvisorMessageBox 
        /// </summary>
        public static readonly System.Windows.DependencyProperty AdvisorMessageBoxButtonProperty = DependencyProperty.Register("AdvisorMessageBoxButtonProperty", typeof(AdvisorMessageBoxButton), typeof(PIIPanel));

        /// <summary>
        ///  AdvisorMessageBoxImage property - play to set which image will be displayed on the message box
        /// </summary>
        public static readonly System.Windows.DependencyProperty AdvisorMessageBoxImageProperty = DependencyProperty.Register("AdvisorMessageBoxImageProperty", typeof(AdvisorMessageBoxImage), typeof(PIIPanel));

        /// <summary>
        ///  ItemTemplate Property -Play to set the dataTemplate for the checkbox items which link to the ItemSource.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplateProperty", typeof(DataTemplate), typeof(PIIPanel));

        /// <summary>
        /// MessageText Property - Play to set the message text which will be displayed on the MessageBox 
        /// </summary>
        public static readonly System.Windows.DependencyProperty MessageTextProperty = DependencyProperty.Register("MessageTextProperty", typeof(string), typeof(PIIPanel));

        /// <summary>
        /// PII Information
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsPIIProperty = DependencyProperty.Register("IsPIIProperty", typeof(string), typeof(PIIPanel));

        /// <summary>
        /// MessageDetail Property - Play to set the message text which will be displayed in detail on the MessageBox 
        /// </summary>
        public static readonly System.Windows.DependencyProperty MessageDetailProperty = DependencyProperty.Register("MessageDetailProperty", typeof(string), typeof(PIIPanel));

        /// <summary>
        /// HelpLink Property - Play to set the MessageBox type.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HelpLinkProperty = DependencyProperty.Register("HelpLinkProperty", typeof(string), typeof(PIIPanel));

        /// <summary>
        /// CLR wrappers over the dependency properties. The string wrappers return string.Empty
        /// instead of null, which SetMessageVisibility relies on when it compares against
        /// string.Empty.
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
        public AdvisorMessageBoxButton AdvisorMessageBoxButton
        {
            get { return (AdvisorMessageBoxButton)GetValue(AdvisorMessageBoxButtonProperty); }
            set { SetValue(AdvisorMessageBoxButtonProperty, value); }
        }

        public AdvisorMessageBoxImage AdvisorMessageBoxImage
        {
            get { return (AdvisorMessageBoxImage)GetValue(AdvisorMessageBoxImageProperty); }
            set { SetValue(AdvisorMessageBoxImageProperty, value); }
        }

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

        public string MessageText
        {
            get
            {
                if (GetValue(MessageTextProperty) != null)
                {
                    return GetValue(MessageTextProperty).ToString();
                }

                return string.Empty;
            }

            set
            {

                SetValue(MessageTextProperty, value);
            }
        }

        /// <summary>
        /// Text that explains
        /// </summary>
        public System.Windows.Controls.TextBlock txbShowSystemInformation
        {
            get
            {
                return this.txbShowMyInformation;
            }
        }

        /// <summary>
        /// Yes Button
        /// </summary>
        public System.Windows.Controls.Button btnYES
        {
            // These getters expose the named controls from the markup, so code outside the class
            // can reach the PII buttons, texts and check box.
            get
            {
                return this.btnYes;
            }
        }

        /// <summary>
        /// No Button
        /// </summary>
        public System.Windows.Controls.Button btnNO
        {
            get
            {
                return this.btnNo;
            }
        }

        /// <summary>
        /// Close Button
        /// </summary>
        public System.Windows.Controls.Button btnCLOSE
        {
            get
            {
                return this.btnClose;
            }
        }

        /// <summary>
        /// Remember check box
        /// </summary>
        public System.Windows.Controls.CheckBox chkStorePerm
        {
            get
            {
                return this.chkStrPerm;
            }
        }

        public System.Windows.Controls.TextBlock txbYES
        { 
            get
            {
                return this.txbYes;
            }
        }

        public System.Windows.Controls.TextBlock txbNO
        {
            get
            {
                return this.txbNo;
            }
        }

        /// <summary>
        /// Is this a PII object.. to show or hide the data
        /// </summary>
        public string strIsPII
        {
            // Returns the IsPII value as text, but only while the window Title is non-null;
            // otherwise it returns string.Empty.
            get
            {
                if (GetValue(System.Windows.Window.TitleProperty) != null)
                {
                    return Convert.ToString(GetValue(IsPIIProperty));
                }
                return string.Empty;
            }

            set
            {
                SetValue(IsPIIProperty, value);
                // The match ignores case, so Visible or VISIBLE also show the PII controls. Any
                // other value hides them, including null, which Convert.ToString turns into an
                // empty string. Hidden keeps their layout space.
                if (Convert.ToString(GetValue(IsPIIProperty)).ToLower() == "visible")
                {
                    stkPII.Visibility = System.Windows.Visibility.Visible;
                    chkStrPerm.Visibility = System.Windows.Visibility.Visible;
                    txbShowMyInformation.Visibility = System.Windows.Visibility.Visible;
                    btnYes.Visibility = System.Windows.Visibility.Visible;
                    btnNo.Visibility = System.Windows.Visibility.Visible;
                    txbNo.Visibility = System.Windows.Visibility.Visible;
                    txbYes.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    stkPII.Visibility = System.Windows.Visibility.Hidden;
                    chkStrPerm.Visibility = System.Windows.Visibility.Hidden;
                    txbShowMyInformation.Visibility = System.Windows.Visibility.Hidden;
                    btnYes.Visibility = System.Windows.Visibility.Hidden;
                    btnNo.Visibility = System.Windows.Visibility.Hidden;
                    txbNo.Visibility = System.Windows.Visibility.Hidden;
                    txbYes.Visibility = System.Windows.Visibility.Hidden;
                }

            }
        } 
        public string MessageDetail
        {
            get
            {

                if (GetValue(MessageDetailProperty) != null)
                {
                    return GetValue(MessageDetailProperty).ToString();
                }
                return string.Empty;
            }

            set
            {

                SetValue(MessageDetailProperty, value);
            }
        }

        public string HelpLink
        {
            get
            {
                if (GetValue(HelpLinkProperty) != null)
                {
                    return GetValue(HelpLinkProperty).ToString();
                }

                return string.Empty;
            }

            set
            {

                SetValue(HelpLinkProperty, value);
            }
        }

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
        /// Invoked by CaptureButtonResult with the result after the window has been hidden and
        /// reset. When it is null, the result is available only through AdvisorMessageBoxResult.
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
        #region Fields

        /// <summary>
        /// Stays None until a button is clicked; PII Yes and No clicks also leave it None.
        /// </summary>
        private AdvisorMessageBoxResult _advisorMessageBoxResult = AdvisorMessageBoxResult.None;
        private AdvisorMessageBoxCallback _advisorMessageBoxCallback;
        private Window _parentWnd;
        /// <summary>
        /// Filled by InitializeButtonEvents from named elements. SetButtonVisibility uses these
        /// fields without null checks, so all four names must exist in the markup before ShowPanel
        /// is called.
        /// </summary>
        private Button _cancelButton;
        private Button _okButton;
        private Button _noButton;
        private Button _yesButton;

        #endregion
        #region Constructors

        public PIIPanel()
        {

            this.InitializeComponent();
            // Gives a single OK button with no image; CaptureButtonResult restores the same two
            // defaults after each use.
            AdvisorMessageBoxButton = AdvisorMessageBoxButton.OK;
            AdvisorMessageBoxImage = AdvisorMessageBoxImage.None;


        }


        #endregion

        #region Override Methods

        protected override void OnInitialized(EventArgs e)
        {
            // After base initialization, the named buttons are wired and tagged. The message
            // text's LayoutUpdated is then hooked so that a longer or shorter text resizes the
            // window.
            base.OnInitialized(e);
            // Find the 4 buttons
            InitializeButtonEvents();
            // Handle Layout event that the MessageText has changed
            advisorMessageBoxMessageText.LayoutUpdated += new EventHandler(
                                      advisorMessageBoxMessageText_LayoutUpdated);
        }

        void advisorMessageBoxMessageText_LayoutUpdated(object sender, EventArgs e)
        {
            // Very important!! The size of the window needs adjusting as the 
            // MessageText may have been changed (different string)
            UpdateSize();
        }

        /// <summary>
        /// Both PII buttons report None as the result; they only hide and reset the window and fire
        /// the callback.
        /// </summary>
        private void PIINoButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.None);
        }

        private void PIIYesButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.None);
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.No);
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.Yes);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.OK);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureButtonResult(AdvisorMessageBoxResult.Cancel);
        }

        /// <summary>
        /// When attached to Closing, it cancels every close request, so the window object survives.
        /// CaptureButtonResult hides the window instead, which lets the instance be shown again.
        /// </summary>
        void OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Moves the window by the thumb's drag offset. Example: a drag of 10 right and 5 down adds
        /// 10 to Left and 5 to Top.
        /// </summary>
        void OnDragDelta_WindowControlBarThumb(object sender, DragDeltaEventArgs e)
        {
            this.Left += e.HorizontalChange;
            this.Top += e.VerticalChange;
        }

        /// <summary>
        /// Requests a close, which passes through any Closing handler such as OnClosing.
        /// </summary>
        void OnButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void MessageBoxOnHelpLinkClick(object sender, RoutedEventArgs e)
        {
        }


        #endregion

        #region Methods

        public void ShowPanel(Window _parent)
        {
            // The window is its own DataContext so markup bindings read its properties;
            // CaptureButtonResult clears it again.
            DataContext = this;
            Topmost = false;
            this.Focus();
            // The three visibility steps run before ShowDialog so the window opens already
            // arranged for this message.
            SetButtonVisibility();
            SetMessageVisibility();
            SetCollectionVisibility();
            // Repeats the PII area toggle from the strIsPII setter, using the value read back
            // through the getter.
            if (this.strIsPII.ToLower() == "visible")
            {
                stkPII.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                stkPII.Visibility = System.Windows.Visibility.Hidden;
            }
            // With a parent, the window is owned by it and centred over it; otherwise it is
            // centred on the screen. In both cases ShowDialog makes it modal.
            if (_parent != null)
            {
                Owner = _parent;
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                ShowDialog();
            }
            else
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                ShowDialog();
            }
        }

        /// <summary>
        /// Update the size of the current window
        /// </summary>       
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            UpdateSize();
        }

        /// <summary>
        /// Height starts from a fixed base of 126 + 15 + 20 = 161 and adds the actual height of
        /// each visible section, plus 10 for each section below the message text. Example: a
        /// visible message text 40 high and a visible detail block 30 high, with the others hidden,
        /// give 161 + 40 + 30 + 10 = 241. ActualHeight holds the last measured value, which is why
        /// this runs from both OnRender and LayoutUpdated.
        /// </summary>
        private void UpdateSize()
        {
            // Start size
            double newHeight = 126;

            // Add extra for top and bottom
            newHeight += 15;

            // Add extra for the button
            newHeight += 20;

            // See what the visibility is of the contents below and add area if required
            if (advisorMessageBoxMessageText.Visibility == Visibility.Visible)
            {
                newHeight += advisorMessageBoxMessageText.ActualHeight;
            }

            if (advisorMessageBoxMessageTextBlock.Visibility == Visibility.Visible)
            {
                newHeight += advisorMessageBoxMessageTextBlock.ActualHeight + 10;
            }

            if (advisorMessageBoxHelpLinkContentControl.Visibility == Visibility.Visible)
            {
                newHeight += advisorMessageBoxHelpLinkContentControl.ActualHeight + 10;
            }

            if (MessageBoxCollectionsGrid.Visibility == Visibility.Visible)
            {
                newHeight += MessageBoxCollectionsGrid.ActualHeight + 10;
            }
            // Set the new height if different
            if (newHeight != this.Height)
            {
                // Assigning only on a change keeps the repeated calls from OnRender and
                // LayoutUpdated from touching Height when no section has changed size.
                this.Height = newHeight;
            }
        }

        /// <summary>
        /// Public, so a caller can also end the dialog with a result without any click.
        /// </summary>
        public void CaptureButtonResult(AdvisorMessageBoxResult result)
        {
            // Hiding rather than closing keeps the instance alive for reuse.
            this.Visibility = System.Windows.Visibility.Hidden;
            _advisorMessageBoxResult = result;

            // Remove all dependency properties created on this object instance
            // Note: Could not just make a completely new object of type AdvisorMessageBox
            //       since the calling client still holds a reference to 
            //       the this object through its event handling parameter
            //       and would interfere in the calling client's
            //       _advisorMessageBox.ShowMessageBox method
            DataContext = null;
            // These are the same defaults the constructor sets.
            AdvisorMessageBoxImage = AdvisorMessageBoxImage.None;
            AdvisorMessageBoxButton = AdvisorMessageBoxButton.OK;
            Title = string.Empty;
            MessageText = string.Empty;
            MessageDetail = string.Empty;
            HelpLink = string.Empty;
            ItemTemplate = null;
            AdvisorMessageBoxResult = result;
            // Now call back if the callback delegate has been set
            // This allows async usage of this class - i.e. called 
            // from a thread that requires messagebox but doesn't
            // stop the main application thread awaiting a result
            if (_advisorMessageBoxCallback != null)
            {
                _advisorMessageBoxCallback(_advisorMessageBoxResult);
            }
        }

        /// <summary>
        /// Each lookup is null-checked, so a missing name just leaves that field null. The Tag
        /// strings become tag text that CTrackElementInfo can record when one of these buttons is
        /// the event source.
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

        private void SetButtonVisibility()
        {
            // Set all other buttons to default disappear as all cases then
            // handled for the button settings on the message box below
            _okButton.Visibility = Visibility.Hidden;
            _yesButton.Visibility = Visibility.Hidden;
            _noButton.Visibility = Visibility.Hidden;
            _cancelButton.Visibility = Visibility.Hidden;

            // Modify the visibility of buttons based on the selection 
            switch (AdvisorMessageBoxButton)
            {
                // Focus goes to OK or Yes, the first button of each set. A value not listed below
                // leaves every button hidden.
                case (AdvisorMessageBoxButton.OK):
                    _okButton.Visibility = Visibility.Visible;
                    _okButton.Focus();
                    break;
                case (AdvisorMessageBoxButton.OKCancel):
                    _okButton.Visibility = Visibility.Visible;
                    _cancelButton.Visibility = Visibility.Visible;
                    _okButton.Focus();
                    break;
                case (AdvisorMessageBoxButton.YesNo):
                    _yesButton.Visibility = Visibility.Visible;
                    _noButton.Visibility = Visibility.Visible;
                    _yesButton.Focus();
                    break;
                case (AdvisorMessageBoxButton.YesNoCancel):
                    _yesButton.Visibility = Visibility.Visible;
                    _noButton.Visibility = Visibility.Visible;
                    _cancelButton.Visibility = Visibility.Visible;
                    _yesButton.Focus();
                    break;

            }
        }

        private void SetMessageVisibility()
        {
            // Both elements must be found; if either is missing, neither visibility is changed.
            System.Windows.Controls.TextBlock _detailed = this.FindName(
                                  "advisorMessageBoxMessageTextBlock") as System.Windows.Controls.TextBlock;
            System.Windows.Controls.ContentControl _helpLink = this.FindName(
                                 "advisorMessageBoxHelpLinkContentControl") as System.Windows.Controls.ContentControl;
            // Reset visibility first
            if (_detailed != null && _helpLink != null)
            {
                // Both start hidden, and then at most one is shown, with the help link taking
                // precedence. When HelpLink and MessageDetail are both non-empty, only the help
                // link control appears.
                _detailed.Visibility = Visibility.Hidden;
                _helpLink.Visibility = Visibility.Hidden;

                // Set visibility for the detailed message block if there is some text in
                // the detailed message
                if (HelpLink != string.Empty)
                {
                    _helpLink.Visibility = Visibility.Visible;
                }
                else if (MessageDetail != string.Empty)
                {
                    _detailed.Visibility = Visibility.Visible;
                }


            } // End not null
        }

        private void SetCollectionVisibility()
        {
            Grid _gridCollections = this.FindName("MessageBoxCollectionsGrid") as Grid;
            ItemsControl _itemsControl = this.FindName("MessageBoxItemsControl") as ItemsControl;

            // The items control is cleared first so items from a previous showing do not remain.
            // The grid is shown only when both ItemsSource and ItemTemplate are set.
            if (_gridCollections != null && _itemsControl != null)
            {
                // Reset items controls
                _itemsControl.ItemsSource = null;
                _itemsControl.ItemTemplate = null;
                _gridCollections.Visibility = Visibility.Hidden;

                // Set up the collections control if rqd
                if (ItemsSource != null && ItemTemplate != null)
                {
                    // The items control receives the current values rather than a binding, so
                    // changes made later reach the list only at the next ShowPanel.
                    _itemsControl.ItemsSource = ItemsSource;
                    _itemsControl.ItemTemplate = ItemTemplate;
                    _gridCollections.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

    }
}
