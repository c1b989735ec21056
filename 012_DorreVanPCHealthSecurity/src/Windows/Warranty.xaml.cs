namespace DorreVan.PCHealthSecurity.Windows
{
    #region USING DIRECTIVES

    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using Common.Interfaces;
    using Common.SystemStatus;
    using Common.Utility;
    using Common.Utility.Logging;
    using Microsoft.Win32;
    using nsRegistry;
    using PCHSFactory=PCHealthSecurity.Lib.PCHSFactory;

    #endregion

    /// <summary>
    /// Class to display system information and PII.
    /// </summary>
    public partial class Warranty : CeeTrackPage, IHibernate
    {
        #region PRIVATE MEMBERS

        private HibernateMode hmHibernate = HibernateMode.Active;

        WarrantyInformation _warranty = null;               //Store the warranty information from the storage file

        //Added for PII
        PIIPanel objMBPanel;
        PIIPanel objMBPanel1;                               //To avoid mem leak passing 1 to show client system information
        string strHPCUADVISOR = @"HKEY_CURRENT_USER\SOFTWARE\MellaDor\IXVEVO Advisor";
        int intsettlingtime = 90;                           //Adding PII settling time

        //New entries based on gadget expandability
        double BaseWarrantyHeight = 30;
        double ESPWarrantyHeight = 60;

        #endregion 

        #region FUNCTIONS

        #region CONSTRUCTOR
        /// <summary>
        /// Constructor for Warranty
        /// </summary>
        public Warranty()
        {
            InitializeComponent();
            Common.Utility.Logging.Log.Info("Warranty after init");
            Common.Utility.Logging.Log.Info("");
            Common.Utility.Logging.Log.Info("befire if PII");

            // Once the settling time has passed and no end date could be read from the registry,
            // run the PII handling.
            if (_warranty.DaysPassed.Days >= intsettlingtime)
            {
                Common.Utility.Logging.Log.Info("Inside if PII");
                if (!_warranty.MetReadEndDateFromRegistry(new ClsRegistry()))
                {
                    Common.Utility.Logging.Log.Info("Before PII process");
                    if (Common.Utility.Utilities.useGARRIRA)
                    {
                        PIIProcessGARRIRA();
                    }
                    else
                    {
                       PIIProcess();
                    }
                    Common.Utility.Logging.Log.Info("After PII process");
                }
            }
            MetWarrantyInfoVisibility();
        }

        #endregion

        #region PUBLIC FUNCTION

        /// <summary>
        /// This function check once again for warranty end date.
        /// </summary>
        public void WarrantyEndDateChecking()
        {
            if (_warranty.DaysPassed.Days >= intsettlingtime)
            {
                Common.Utility.Logging.Log.Info("Inside if PII");
                if (!_warranty.MetReadEndDateFromRegistry(new ClsRegistry()))
                {
                    Common.Utility.Logging.Log.Info("Before PII process");
                    if (Common.Utility.Utilities.useGARRIRA)
                    {
                        PIIProcessGARRIRA();
                    }
                    else
                    {
                        PIIProcess();
                    }
                    Common.Utility.Logging.Log.Info("After PII process");
                }
            }
            MetWarrantyInfoVisibility();
        }

        #endregion

        #region - Warranty

        /// <summary>
        /// This method will change the visibility of the Warranty information
        /// </summary>
        private void MetWarrantyInfoVisibility()
        {
            if (_warranty == null)
                return;
            //Storing the warranty data from the file to the _warranty class
            _warranty.Reinitialize();     //Added for 2.0.1.3
            switch(_warranty.Status)
            {
                case WarrantyInformation.WarrantyStatus.Unknown :
                    this.stkBaseWarranty.Visibility = Visibility.Hidden;
                    this.ManualWarrantyCheck.Visibility = Visibility.Hidden;
                    this.stkESP.Visibility = Visibility.Hidden;
                    //2.0.1.3 New entries based on gadget expandability
                    this.stkBaseWarranty.Height = 0;
                    this.stkESP.Height = 0;
                    L2ProductInfoVisibility();
                    break;
                case WarrantyInformation.WarrantyStatus.Calculated:
                    this.stkBaseWarranty.Visibility = Visibility.Hidden;
                    this.ManualWarrantyCheck.Visibility = Visibility.Visible;
                    this.stkESP.Visibility = Visibility.Hidden;
                       //2.0.1.3 New entries based on gadget expandability
                    this.stkBaseWarranty.Height = 0;
                    this.stkESP.Height = 0;
                    L2ProductInfoVisibility();
                     break;
                case WarrantyInformation.WarrantyStatus.OutOfWarranty:
                    if(_warranty.DisplayEndDate.Equals(String.Empty))
                    {
                        stkBaseWarranty.Visibility = Visibility.Hidden;     
                        stkBaseWarranty.Height = 0;


                    }
                    else
                    {
                        stkBaseWarranty.Visibility = Visibility.Visible;      
                        stkBaseWarranty.Height = BaseWarrantyHeight;
                   }
                    this.ManualWarrantyCheck.Visibility = Visibility.Visible;
                    if(_warranty.DisplayESPEndDate.Equals(String.Empty))
                    {
                        this.stkESP.Visibility = Visibility.Hidden;     
                        this.stkESP.Height = 0;
}
                    else
                    {
                        this.stkESP.Visibility = Visibility.Visible;      
                        this.stkESP.Height = ESPWarrantyHeight;
}                    
                     L2ProductInfoVisibility();
                     break;
                case WarrantyInformation.WarrantyStatus.Unavailable:
                    if(_warranty.DisplayEndDate.Equals(String.Empty))
                    {
                        stkBaseWarranty.Visibility = Visibility.Hidden;
                        stkBaseWarranty.Height = 0;
                   }
                    else
                    {
                        stkBaseWarranty.Visibility = Visibility.Visible;
                        stkBaseWarranty.Height = BaseWarrantyHeight;
                }
                    this.ManualWarrantyCheck.Visibility = Visibility.Visible;
                    if(_warranty.DisplayESPEndDate.Equals(String.Empty))
                    {
                        this.stkESP.Visibility = Visibility.Hidden;
                        this.stkESP.Height = 0;
}
                else
                    {
                        this.stkESP.Visibility = Visibility.Visible;
                        this.stkESP.Height = ESPWarrantyHeight;
                    }

                     L2ProductInfoVisibility();
                     break;

            }

            if(stkBaseWarranty.Visibility == Visibility.Hidden && stkESP.Visibility == Visibility.Hidden)
            {
                 expWarrantyInfo.Visibility = Visibility.Hidden;

            }
            else
                 expWarrantyInfo.Visibility = Visibility.Visible;


            //Binding all the entities again.
            _warranty.ReadyToBind = false;      //Added for 2.0.1.3
            _warranty.ReadyToBind = true;       //Added for 2.0.1.3
        }      

       
        /// <summary>
        /// Displays the panel meant for envelope.
        /// </summary>
        public void L2ProductInfoVisibility()
        {
            //Product number and serial number are not available.
            if (String.IsNullOrEmpty(_warranty.DisplayProductNumber) && String.IsNullOrEmpty(_warranty.DisplaySerialNumber))
                return;
        }

        #endregion-Warranty

        #region - PII

        /// <summary>        
        /// This function writes regkey to registry depending on the attribute choice that is either to always show or never show
        /// </summary>
        /// <param name="blnAlwaysSend">Checkbox attribute for whether to continue with envelope for PII</param>
        private void PIIRegistryEntry(bool blnAlwaysSend)
        {
            
                WarrantyPII objWarrantyPII = new WarrantyPII();
                ClsRegistry objClsRegistry = new ClsRegistry();
                RegistryKey objreg = null;
                RegistryKey envelopeRegistryKey = null;
                try
                {
                   envelopeRegistryKey=  objClsRegistry.MetOpenKey(objWarrantyPII.PIIparentpath);
                   if (envelopeRegistryKey != null)
                   {
                       objreg = objClsRegistry.MetCreateSubKey(objWarrantyPII.PIIparentpath, objWarrantyPII.PIIkeyname);
                   }
                   else
                   {
                       envelopeRegistryKey = objClsRegistry.MetOpenKey(objWarrantyPII.PIIparentpath2);
                       objreg = objClsRegistry.MetCreateSubKey(objWarrantyPII.PIIparentpath2, objWarrantyPII.PIIkeyname);

                   }
                    if (blnAlwaysSend == true)
                    {
                        objClsRegistry.MetSetValue(objWarrantyPII.PIIAlways, "true", objreg);
                    }
                    else if (blnAlwaysSend == false)
                    {
                        objClsRegistry.MetSetValue(objWarrantyPII.PIIAlways, "false", objreg);
                    }
                }
                catch (Exception e)
                {
                    //Log the exception and throw it
                    Boolean rethrow = Common.Utility.Logging.Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType);
                    if (rethrow)
                        throw;
                }
                finally
                {
                    objClsRegistry.MetCloseKey(objreg);
                    objClsRegistry.MetCloseKey(envelopeRegistryKey);
                }

         

        }
        private void PIIRegistryEntryGARRIRA(bool blnAlwaysSend)
        {

            WarrantyPII objWarrantyPII = new WarrantyPII();
            ClsRegistry objClsRegistry = new ClsRegistry();
            RegistryKey objreg = null;
            RegistryKey envelopeRegistryKey = null;
            try
            {
                envelopeRegistryKey = objClsRegistry.MetOpenKey(objWarrantyPII.PIIparentpathGARRIRA);
                if (envelopeRegistryKey != null)
                {
                    objreg = objClsRegistry.MetCreateSubKey(objWarrantyPII.PIIparentpathGARRIRA, objWarrantyPII.PIIkeynameGARRIRA);
                }
                else
                {
                    envelopeRegistryKey = objClsRegistry.MetOpenKey(objWarrantyPII.PIIparentpath2GARRIRA);
                    objreg = objClsRegistry.MetCreateSubKey(objWarrantyPII.PIIparentpath2GARRIRA, objWarrantyPII.PIIkeynameGARRIRA);

                }
                if (blnAlwaysSend == true)
                {
                    objClsRegistry.MetSetValue(objWarrantyPII.PIIAlwaysGARRIRA, "1", objreg);
                }
                else if (blnAlwaysSend == false)
                {
                    objClsRegistry.MetSetValue(objWarrantyPII.PIIAlwaysGARRIRA, "0", objreg);
                }
            }
            catch (Exception e)
            {
                //Log the exception and throw it
                Boolean rethrow = Common.Utility.Logging.Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                    throw;
            }
            finally
            {
                objClsRegistry.MetCloseKey(objreg);
                objClsRegistry.MetCloseKey(envelopeRegistryKey);
            }



        }

        /// <summary>
        /// This event handler will get invoked when the user wants to close the System Information Screen
        /// </summary>
        private void btnCLOSE_Click(object sender, RoutedEventArgs e)
        {
            objMBPanel1.CaptureButtonResult(AdvisorMessageBoxResult.Cancel);
        }

        /// <summary>
        /// This event will get invoked when the user decides to send the PII to IXVEVO web service
        /// </summary>
        private void btnYES_Click(object sender, RoutedEventArgs e)
        {
            //Check the "Always Send" and if true then only set the registry
            if ((objMBPanel.chkStorePerm.IsChecked == true) && (objMBPanel.chkStorePerm.IsChecked != null))
            {
                PIIRegistryEntry(true);
                if (Common.Utility.Utilities.useGARRIRA)
                {
                    PIIRegistryEntryGARRIRA(true);
                }
            }

            //Funtion to entitle data which is stored in _warranty varibale
            bool blnEntitled = DoEntitlement();

            //Close the Window Now: Yes only when the entitlement was stored.
            objMBPanel.CaptureButtonResult(blnEntitled ? AdvisorMessageBoxResult.Yes : AdvisorMessageBoxResult.None);

        }

        /// <summary>
        /// This event will get invoked when the user decides not to send the PII to IXVEVO web service
        /// </summary>
        private void btnNO_Click(object sender, RoutedEventArgs e)
        {
            //Check the "Always Send" and if true then only set the registry
            if ((objMBPanel.chkStorePerm.IsChecked == true) && (objMBPanel.chkStorePerm.IsChecked != null))
            {
                PIIRegistryEntry(false);
                if (Common.Utility.Utilities.useGARRIRA)
                {
                    PIIRegistryEntryGARRIRA(false);
                }
            }

            //Close the Window Now.
            objMBPanel.CaptureButtonResult(AdvisorMessageBoxResult.No);
        }

        /// <summary>
        /// Begins building the xml file service call
        /// </summary>
        private bool DoEntitlement()
        {
            DataTable dtblEntitlement = FetchEntitlement();
            if (dtblEntitlement == null)
            {
                return false;
            }

            DataRow[] dr;
            try
            {
                dr = dtblEntitlement.Select("Key= 'End Date' OR key= 'ESP End Date'");
            }
            catch (Exception e)
            {
                //Log the exception and throw it
                Boolean rethrow = Common.Utility.Logging.Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                    throw;


                return false;
            }

            if (dr == null || dr.Length == 0)
            {
                return false;
            }

            try
            {
                string strEndDate = string.Empty;
                DateTime dEndDate = DateTime.MinValue;
                //Get the End Date value.
                dr = dtblEntitlement.Select("Key= 'End Date'");
                if (dr != null && dr.Length > 0)
                {
                    strEndDate = Convert.ToString(dr[0][1]);
                    dEndDate = DateTime.MinValue;
                    dEndDate = Convert.ToDateTime(strEndDate);
                }
                else
                {
                    //End Date is not retreived check for ESP End Date.
                    dr = dtblEntitlement.Select("Key= 'ESP End Date'");
                    if (dr != null && dr.Length > 0)
                    {
                        strEndDate = Convert.ToString(dr[0][1]);
                        dEndDate = DateTime.MinValue;
                        dEndDate = Convert.ToDateTime(strEndDate);
                    }
                }

                if (DateTime.MinValue == dEndDate)
                {
                    return false;
                }


                _warranty.AESData = dtblEntitlement;


                //Store the warranty original dates with serial numbers.
                _warranty.SaveWarrantyInfo(dtblEntitlement);
            }
            catch (Exception e)
            {
                //Log the exception and throw it
                Boolean rethrow = Common.Utility.Logging.Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                    throw;

                return false;
            }

            return true;
        }


        /// <summary>
        /// This event handler will get invoked when the user wants to see the client system information.
        /// </summary>
        private void txbShowSystemInformation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PIIPanel objMBPanel =new PIIPanel();
            String txtValue = PillarContent.Current.GetNodeValue("Warranty.PIIShowMyInfo") + "\n\n" + PillarContent.Current.GetNodeValue("Warranty.ProductNumber") + _warranty.strPN + "\n" + PillarContent.Current.GetNodeValue("Warranty.SerialNumber") + _warranty.strSN + "\n" + PillarContent.Current.GetNodeValue("Warranty.CC") + _warranty.strCC + "\n" + PillarContent.Current.GetNodeValue("Warranty.BOD") + _warranty.BornOnDate.ToLongDateString();
            
            ShowPIIScreen(objMBPanel, txtValue, "Collapsed", true);
        }

        /// <summary>
        /// This function shows PII screen
        /// </summary>
        /// <param name="objMBPanel_p">PIIPanel</param>
        /// <param name="strMsg">Message to display</param>
        /// <param name="strVisible">PII indicator</param>
        /// <param name="strButtonsChoice">Buttons visibule Enumeration</param>
        AdvisorMessageBoxResult ShowPIIScreen(PIIPanel objMBPanel_p, string strMsg, string strVisible, string strButtonsChoice)
        {
            objMBPanel_p.AdvisorMessageBoxCallback = null;
            objMBPanel_p.AdvisorMessageBoxImage = AdvisorMessageBoxImage.Question;
           switch (strButtonsChoice.ToLower().Trim())
           {
               case "ok":
                   objMBPanel_p.AdvisorMessageBoxButton = AdvisorMessageBoxButton.OK;
                   break;
               case "okcancel":
                   objMBPanel_p.AdvisorMessageBoxButton = AdvisorMessageBoxButton.OKCancel;
                   break;
               case "yesno":
                   objMBPanel_p.AdvisorMessageBoxButton = AdvisorMessageBoxButton.YesNo;
                   break;
               case "yesnocancel":
                   objMBPanel_p.AdvisorMessageBoxButton = AdvisorMessageBoxButton.YesNoCancel;
                   break;
               case "none":
                   objMBPanel_p.AdvisorMessageBoxButton = AdvisorMessageBoxButton.None;
                   break;
           }

            objMBPanel_p.Title = PillarContent.Current.GetNodeValue("Warranty.PIIInfoReqTitle");
            objMBPanel_p.MessageText = strMsg; 
            objMBPanel_p.HelpLink = null;
            objMBPanel_p.MessageDetail = "e.Exception.Message";
            objMBPanel_p.strIsPII = strVisible;


            //Change Content
            objMBPanel_p.txbShowSystemInformation.Text = PillarContent.Current.GetNodeValue("Warranty.PIIClickInfo");
            objMBPanel_p.txbYES.Text = PillarContent.Current.GetNodeValue("Warranty.PIISendInfo");
            objMBPanel_p.txbNO.Text = PillarContent.Current.GetNodeValue("Warranty.PIIDontSendInfo");
            objMBPanel_p.chkStorePerm.Content = PillarContent.Current.GetNodeValue("Warranty.PIIAlwaysSetting");
            //When exceuting the ManualWarrantyCheck we would encounter Btn as null.
            if (objMBPanel_p.btnYES != null)
            {
                objMBPanel_p.btnYES.Content = PillarContent.Current.GetNodeValue("Warranty.Yes");
            }

            if (objMBPanel_p.btnNO != null)
            {
                objMBPanel_p.btnNO.Content = PillarContent.Current.GetNodeValue("Warranty.No");
            }

            objMBPanel_p.ShowPanel(null);
            return objMBPanel_p.AdvisorMessageBoxResult;
        }

        /// <summary>
        /// This function shows PII screen
        /// </summary>
        /// <param name="objMBPanel_p">PIIPanel</param>
        /// <param name="strMsg">Message to display</param>
        /// <param name="strVisible">PII indicator</param>
        /// <param name="blnshowClose">Show close button if true otherwise false</param>
        void ShowPIIScreen(PIIPanel objMBPanel_p, string strMsg, string strVisible, bool blnshowClose)
        {
            objMBPanel_p.AdvisorMessageBoxCallback = null;
            objMBPanel_p.AdvisorMessageBoxImage = AdvisorMessageBoxImage.Question;    //Btt_ image handle
            objMBPanel_p.AdvisorMessageBoxButton = AdvisorMessageBoxButton.None;


            objMBPanel_p.Title = PillarContent.Current.GetNodeValue("Warranty.PIIReqInfoTitle");
            objMBPanel_p.MessageText = strMsg.Trim();
            objMBPanel_p.HelpLink = null;
            objMBPanel_p.MessageDetail = "e.Exception.Message";
            objMBPanel_p.strIsPII = strVisible;

            // Binding the stack to null during show client System information and after alert    
            Grid localGrid = objMBPanel_p.FindName("MainGrid") as Grid;              //Find the Grid
            //Change length to collapsed
            localGrid.RowDefinitions[localGrid.RowDefinitions.Count - 1].Height = new GridLength(1); ;

            //Hide the close button by default
            objMBPanel.btnCLOSE.Visibility = Visibility.Collapsed;
            if (blnshowClose)
            {
                objMBPanel_p.btnCLOSE.Visibility = Visibility.Visible;
                objMBPanel_p.btnCLOSE.Content = PillarContent.Current.GetNodeValue("Warranty.Close");
            }

            //Assigning to avoid the mem leak problem
            objMBPanel1 = objMBPanel_p;

            //Attaching the events for the button
            objMBPanel_p.btnCLOSE.Click -= new RoutedEventHandler(btnCLOSE_Click);
            objMBPanel_p.btnCLOSE.Click += new RoutedEventHandler(btnCLOSE_Click);

            objMBPanel_p.ShowPanel(null);
        }

        #endregion- PII

        /// <summary>
        /// This method is called during the page getting ready
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            _warranty = PCHSFactory.Gadgets.Warranty;

            //kept in ready binding to avoid the datacontext set when in hidden state
            ReadyBinding();
        }

        /// <summary>
        /// Generic event handler to be called in the event of 
        /// any Warranty property change.
        /// Based on property we can fine tune the screen here.
        ///Here status property is to check a data and bind it to the control
        /// GalleryCategory will sometimes give null if underlined class to set ISINITED property = true
        ///if gallery category gives null means gadgetCategory.Xml file is corrupted
        /// </summary>
        private void Warranty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Status"))
            {
                if (_warranty.GetAssociatedContent() != null)
                {
                    this.CategoriesItemsControl.ItemsSource = _warranty.GetAssociatedContent().Items;
                }
            }
            if (e.PropertyName.Equals("ReadyToBind"))
            {

                if (_warranty.ReadyToBind)
                    ReadyBinding();
            }


        }
        /// <summary>
        /// Event handler in case the Warranty User Control is clicked
        /// Desc:WarrantyManualCheck_Click.
        /// Input Param:object, RoutedEventArgs=>single click on transparent area.
        /// Return:void.
        /// </summary>
        private void WarrantyManualCheck_Click(object obj, RoutedEventArgs rea)
        {
            this.Cursor = Cursors.Wait;
            //Assigning Null so that PIIProcess can retrieve entitlement.
            _warranty.AESData = null;

            //Call the function based on the GARRIRA flag
            if (Common.Utility.Utilities.useGARRIRA)
            {
                if (PIIProcessGARRIRA())
                {
                    PIIPanel objMBPanel = new PIIPanel();
                    string txtValue = PillarContent.Current.GetNodeValue("Warranty.ManualWarrantyCompletedMessage");

                    ShowPIIScreen(objMBPanel, txtValue, "Collapsed", true);
                    MetWarrantyInfoVisibility();
                }
            }
            else 
            {
                if (PIIProcess())
                {
                    PIIPanel objMBPanel = new PIIPanel();
                    string txtValue = PillarContent.Current.GetNodeValue("Warranty.ManualWarrantyCompletedMessage");

                    ShowPIIScreen(objMBPanel, txtValue, "Collapsed", true);
                    MetWarrantyInfoVisibility();
                }
            }
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Base warranty end date,region and model number won't be comes under PII Request
        /// ESP is part of service tag it will be calculated w/o PII.
        /// Enddate is bound to the text control.
        /// </summary>
        /// <returns></returns>
        private bool QueryDataTable()
        {
            bool blnQueryDataTable = false;
            try
            {
                if (_warranty.AESData != null)
                {
                    _warranty.AESData.CaseSensitive = false;
                    DataRow[] dr = _warranty.AESData.Select("Key= 'End Date'");
                    

                      DateTime dDateFr = new DateTime();
                             

                    if (dr.Length > 0)
                    {
                        //Set the EndDate in the warranty class
                        dDateFr = DateTime.Parse(Convert.ToString(dr[0][1]), CultureInfo.CurrentCulture);
                        if (DateTime.MinValue != dDateFr)
                        {
                            _warranty.EndDate = dDateFr;
                            blnQueryDataTable = true;
                        }


                    }


                    dr = null;
                    dr = _warranty.AESData.Select("Key= 'ESP End Date'");

                    string strDate = string.Empty;
                    if (dr.Length > 0)
                    {
                        //Set the ESP End Date in the warranty class
                        strDate = Convert.ToString(dr[0][1]);
                        _warranty.ESPEndDate = DateTime.Parse(strDate, CultureInfo.CurrentCulture);
                    }
                }


            }
            catch (Exception e)
            {
                //Log the exception and throw it
                Boolean rethrow = Common.Utility.Logging.Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                    throw;

                blnQueryDataTable = false;
            }

            return blnQueryDataTable;
        }

        /// <summary>
        /// Based on ErrorStateInfo we will show Container highlighter or not.
        /// </summary>
        private void ManualButton_EndDateVisibility()
        {
            //Graceful ErrorState
            if (_warranty.Status == WarrantyInformation.WarrantyStatus.Unknown)
            {
                stkBaseWarranty.Visibility = Visibility.Hidden;
                stkESP.Visibility = Visibility.Hidden;
            }
            else if (_warranty.Status == WarrantyInformation.WarrantyStatus.Calculated)
            {
                stkBaseWarranty.Visibility = Visibility.Hidden;
                stkESP.Visibility = Visibility.Hidden;
            }
            else if (_warranty.Status == WarrantyInformation.WarrantyStatus.OutOfWarranty)
            {
                stkBaseWarranty.Visibility = Visibility.Visible;
                stkESP.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// This function process the request to PII service
        /// The PII request is triggered based on the different scenerios.If staging and if file is present and if PII request is killed
        /// Then we will give the machine used customer to try the PII request again as there is no other alternative
        /// </summary>
        public bool PIIProcess()
        {
            bool blnProceed = true;
            //Instantiating the class
            objMBPanel = new PIIPanel();

            //Attaching the mouse click events for the message box
            objMBPanel.txbShowSystemInformation.MouseLeftButtonDown -= new MouseButtonEventHandler(txbShowSystemInformation_MouseLeftButtonDown);
            objMBPanel.txbShowSystemInformation.MouseLeftButtonDown += new MouseButtonEventHandler(txbShowSystemInformation_MouseLeftButtonDown);

            objMBPanel.btnNO.Click -= new RoutedEventHandler(btnNO_Click);
            objMBPanel.btnNO.Click += new RoutedEventHandler(btnNO_Click);

            objMBPanel.btnYES.Click -= new RoutedEventHandler(btnYES_Click);
            objMBPanel.btnYES.Click += new RoutedEventHandler(btnYES_Click);

            try
            {
                //Check whether _warranty object has proper model number and serial number
                bool blnStatus = false;
                try
                {
                    if (_warranty.AESData.Rows.Count > 0) {
                        blnStatus = true;
                    }
                    else {
                        blnStatus = false;
                    }
                }
                catch (Exception e)
                {
                    //Log the exception and throw it
                    Boolean rethrow = Common.Utility.Logging.Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType);
                    if (rethrow)
                    {
                        throw;
                    }

                    blnStatus = false;
                }

                //Manual Request should be succeeded provided we have proper PN/SN
                //Based on Manual request permenent enabled  is true
                //Happen only when we negotiated with PII service
                if (blnStatus)
                {
                    if (_warranty.BlnPIIPermAccessExists && _warranty.BlnPIIAlways)
                    {
                        //Check to make sure the HPCUAdvisor (Current User Target Entry is there)
                        ClsRegistry objregpii = new ClsRegistry();
                        bool blnRegKeyExists = objregpii.MetKeyExists(strHPCUADVISOR);
                        if (blnRegKeyExists)
                        {
                            RegistryKey objreg = objregpii.MetOpenKey(strHPCUADVISOR);
                            string strBaseEndDate = Convert.ToString(objreg.GetValue("BaseWarrantyEndDate", null));
                            string strESPEndDate = Convert.ToString(objreg.GetValue("ESPWarrantyEndDate", null));

                            if (strESPEndDate != string.Empty)
                            {
                                _warranty.ESPEndDate = Convert.ToDateTime(strESPEndDate, CultureInfo.CurrentCulture);
                            }
                            if (strBaseEndDate != string.Empty)
                            {
                                _warranty.EndDate = Convert.ToDateTime(strBaseEndDate, CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                //This one is used to cover the issue PII flag=always but permanent consent=true
                                //Entitiement testing manually using permanent flag checking.
                                blnProceed = QueryDataTable();
                            }
                        }
                        else
                        {
                            //For Optional User who connect to web and click on entitlement.
                            //This one is used to cover the issue PII flag= always but permanent consent=true
                            blnProceed = QueryDataTable();
                        }
                    }
                }
                else if (_warranty.BlnPII)
                {
                    //check whether permanent access exists
                    if (_warranty.BlnPIIPermAccessExists)
                    {
                        //Check whether flag is set to always or never
                        if (_warranty.BlnPIIAlways)
                        {
                            //do Entitlement and show the screen to PII consent
                            blnProceed = DoEntitlement();
                        }
                    }
                    else
                    {
                        //Show the envelope PII Request window so that the customer has a choice one-check
                        string txtValue = PillarContent.Current.GetNodeValue("Warranty.PII");

                        AdvisorMessageBoxResult objBoxResult = ShowPIIScreen(objMBPanel, txtValue, "Visible", "none");
                        if (AdvisorMessageBoxResult.Yes == objBoxResult) {
                            blnProceed = true;
                        }
                        else {
                            blnProceed = false;
                        }
                   
                    }
                }//If BlnPII enables
            }
            catch (Exception e)
            {
                //Log the exception and throw it
                Boolean rethrow = Common.Utility.Logging.Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                    throw;

                blnProceed = false;
            }

            return blnProceed;
        }

        public bool PIIProcessGARRIRA()
        {
            bool blnProceed = true;
            //Instantiating the class
            objMBPanel = new PIIPanel();

            //Attaching the mouse click events for the message box
            objMBPanel.txbShowSystemInformation.MouseLeftButtonDown -= new MouseButtonEventHandler(txbShowSystemInformation_MouseLeftButtonDown);
            objMBPanel.txbShowSystemInformation.MouseLeftButtonDown += new MouseButtonEventHandler(txbShowSystemInformation_MouseLeftButtonDown);

            objMBPanel.btnNO.Click -= new RoutedEventHandler(btnNO_Click);
            objMBPanel.btnNO.Click += new RoutedEventHandler(btnNO_Click);

            objMBPanel.btnYES.Click -= new RoutedEventHandler(btnYES_Click);
            objMBPanel.btnYES.Click += new RoutedEventHandler(btnYES_Click);

            try
            {
                //Special case for GARRIRA where the GARRIRA registery key is found and the key value is 2 (always)
                if (Common.Utility.Utilities.GARRIRAWarrantyAlways)
                {
                    blnProceed = DoEntitlement();
                }
                    //Check if the flag is not 1 (never) so the user will be prompted incase 0 (Ask)
                else if (_warranty.BlnPII)
                {
                    //Show the envelope PII Request window so that the customer has a choice one-check
                    string txtValue = PillarContent.Current.GetNodeValue("Warranty.PII");

                    AdvisorMessageBoxResult objBoxResult = ShowPIIScreen(objMBPanel, txtValue, "Visible", "none");
                    if (AdvisorMessageBoxResult.Yes == objBoxResult)
                    {
                        blnProceed = true;
                    }
                    else
                    {
                        blnProceed = false;
                    }

                }// if BlnPII enables
                
            }
            catch (Exception e)
            {
                //Log the exception and throw it
                Boolean rethrow = Common.Utility.Logging.Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                    throw;

                blnProceed = false;
            }

            return blnProceed;
        }

        

        /// <summary>
        /// This function fetches the entitlement
        /// </summary>
        private DataTable FetchEntitlement()
        {
            AES_MHT_Parser.ClsAES_MHT_Parser objaes = null;
            DataTable dtblResult = null;
            String strEnvLoc;

            try
            {
                //Get The Web Service end point from the file.
                //Step 1
                objaes = new AES_MHT_Parser.ClsAES_MHT_Parser();
                strEnvLoc = objaes.metGetAES_URL(_warranty.strCC, _warranty.strPN, _warranty.strSN, _warranty.strCSID);
                //Step 2
                dtblResult = objaes.metGetEntitlement(strEnvLoc);
            }
            catch (Exception ex)
            {
                //Log the exception and throw it
                Boolean rethrow = Common.Utility.Logging.Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                    throw;

                dtblResult = null;
            }
            return dtblResult;
        }
        #endregion

        #region - IHiber

        /// <summary>
        ///Hibernation
        ///This member will tell us whether UI is loaded or not so that we no need to
        ///Worry about the UI changes if UI is not visible
        /// </summary>
        public HibernateMode Hibernation
        {
            get
            {
                return this.hmHibernate;
            }
            set
            {
                if (this.hmHibernate == value)
                {
                    return;
                }

                //Checking for Unhibernate
                if (value == HibernateMode.Active)
                {
                    //Checking for UIElement Hibernation mode first.
                    if ((this.hmHibernate & HibernateMode.Visual) == HibernateMode.Visual)
                    {
                        UnHibernateUIElementMode();
                    }

                    //Checking for Services Hibernation
                    if ((this.hmHibernate & HibernateMode.Services) == HibernateMode.Services)
                    {
                        UnHibernateServicesMode();
                    }

                    //Checking for Binding Hibernation
                    if ((this.hmHibernate & HibernateMode.Binding) == HibernateMode.Binding)
                    {
                        UnHibernateBindingMode();
                    }

                }
                else //Checking for hibernate.
                {
                    //Checking for Binding Hibernation first.
                    if ((value & HibernateMode.Binding) == HibernateMode.Binding)
                    {
                        HibernateBindingMode();
                    }

                    //Checking for Services Hibernation
                    if ((value & HibernateMode.Services) == HibernateMode.Services)
                    {
                        HibernateServicesMode();
                    }

                    //Checking for UIElement Hibernation
                    if ((value & HibernateMode.Visual) == HibernateMode.Visual)
                    {
                        HibernateUIElementMode();
                    }

                }

                //Storing the current hibernation mode in the member
                this.hmHibernate = value;
            }
        }

        /// <summary>
        /// Hibernate the page in binding mode. In the Hibernate Binding Mode, we will remove the
        /// DataContext and ItemsSource
        /// </summary>
        private void HibernateBindingMode()
        {
            //Un-Attaching the events 
            _warranty.PropertyChanged -= new PropertyChangedEventHandler(OnReadyToBind);
            _warranty.PropertyChanged -= new PropertyChangedEventHandler(Warranty_PropertyChanged);

            //Remove the DataContext
            this.DataContext = null;

            CategoriesItemsControl.ItemsSource = null;
        }
  


        /// <summary>
        /// Hibernate the page in services mode. By default, do not remove any ref
        /// </summary>
        private void HibernateServicesMode()
        {
            //Nothing to do
        }

        /// <summary>
        /// Hibernate the page in UIElement mode. By default, this page will hibernate nothing
        /// </summary>
        private void HibernateUIElementMode()
        {
            //Nothing to do
        }
        /// <summary>
        /// UnHibernate the page from UIElement mode. By default, unhibernate nothing
        /// </summary>
        private void UnHibernateUIElementMode()
        {
            //nothing to do
        }

        /// <summary>
        /// UnHibernate the page from Services mode. By default, unhibernate nothing
        /// </summary>
        private void UnHibernateServicesMode()
        {
            //nothing to do
        }
        /// <summary>
        /// UnHibernate the page from Binding mode.
        /// </summary>
        private void UnHibernateBindingMode()
        {
            //Reattaching the events and re-binding the content
            _warranty.PropertyChanged += new PropertyChangedEventHandler(Warranty_PropertyChanged);
            Bind();
        }

        #endregion-IHiber

        #region - CONTEXT BINDER


        /// <summary>
        /// This function executes binding activity.
        /// </summary>
        protected void ReadyBinding()
        {
            if (!_warranty.ReadyToBind)
            {
                _warranty.PropertyChanged -= new PropertyChangedEventHandler(OnReadyToBind);
                _warranty.PropertyChanged += new PropertyChangedEventHandler(OnReadyToBind);
            }
            else
            {
                Bind();
            }
        }

        /// <summary>
        /// This function Binds the visibility parameter to content .
        /// </summary>
        private void Bind()
        {
            //If aready attached them avoid attaching again
            if (_warranty != null)
            {
                //Unregister events
                _warranty.PropertyChanged -= new PropertyChangedEventHandler(Warranty_PropertyChanged);
                _warranty.PropertyChanged += new PropertyChangedEventHandler(Warranty_PropertyChanged);
                
                // 2.0.1.3 set the datacontext
                this.DataContext = _warranty;
                EndDateBlock.Content = _warranty.DisplayEndDate;
                ESPEndDateBlock.Content = _warranty.DisplayESPEndDate;

                if (_warranty.GetAssociatedContent() != null)
                {
                    //If we have data then bind or make it visible
                    //2.0.1.3 Bind Gallery and fit it to content.
                    this.CategoriesItemsControl.ItemsSource = _warranty.GetAssociatedContent().Items;
                }
            }

        }

        /// <summary>
        /// OnReadyToBind.
        /// Desc:If it is not ready to bind in case of NP it will become ready for binding.
        /// Input Param:object,PropertyChangedEventArgs.
        /// Return:void.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReadyToBind(object sender, PropertyChangedEventArgs e)
        {
            //Check for property
            if (e.PropertyName.Equals("ReadyToBind"))
            {
                //If the page is ready to bind, call the sequence of binding
                if (_warranty.ReadyToBind)
                {
                    //try to unregister from our event as we want to avoid multi invokation
                    _warranty.PropertyChanged -= new PropertyChangedEventHandler(OnReadyToBind);
                    Bind();
                }
            }
        }

        #endregion-CONTEXT BINDER

        #region - NAVIGATION

        /// <summary>
        ///  PAGE CLOSE OR BACK NAVIGATION.
        ///  Desc:The back navigation when you click on the back arrow on the Mini Render Settings Panel.
        ///  Input Param:object, RoutedEventArgs
        ///  Return:none.
        /// </summary>
        /// <param name="sender">back ISClose event.</param>
        /// <param name="e">when you click on x on top</param>
        private void OnBttNavBackClick(object sender, RoutedEventArgs e)
        {
            //Window and HubPageHost open the page for Tiles respectively
            //when you go back to gadgets and click on you can't see
            //the gallery screen until you resize because when it is opening
            //because the gallery is opened in a special host called gadget page host
            //when you go back from tiles all the pages need to reload
            //user control cached once again it will  not be unloaded
            //and gallery screen would appear 5 times hence we need to navigateback.
            NavigationService.GoBack();
        }

        #endregion-NAVIGATION

    }
}
