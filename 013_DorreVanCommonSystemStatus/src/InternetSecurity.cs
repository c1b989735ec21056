/*
 * Reads the machine's internet-security product and fills the inherited Provider, DisplayName,
 * ProductVersion, Status, State and launch fields. Initialize asks for the provider type and takes
 * one of two paths: a WMI path that queries the Security Center's AntiSpywareProduct instances, or
 * a path that sends status commands to the passed symantecServer. On the symantecServer paths the
 * code first forces Status and State to ENABLED. Each later query result then goes through
 * SetSecurityStatus and SetSecurityState, which can only lower ENABLED to ATTENTION or DISABLED
 * unless told to force a value. The launch handler and its parameter list are set on every path
 * that gets far enough, so the product can be opened later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using DorreVan.Common.Utility.Logging;
using DorreVan.Common.ActionHandler;
using WUApiLib;
using SecurityStatusServer;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// Results land in members inherited from SecurityApplication, so a caller reads them after
    /// Initialize returns.
    /// </summary>
    public class InternetSecurity : SecurityApplication
    {
        /// <summary>
        /// Created on the first WMI initialization and reused on later calls, so repeated calls
        /// reconnect the same scope.
        /// </summary>
        private ManagementScope internetSecurityScope;

        /// <summary>
        /// DEFENDER, WMI and any unknown provider value all take the same WMI path. The bool
        /// results of the Initialize* helpers are discarded here, so callers must judge success
        /// from Status and State.
        /// </summary>
        public void Initialize(HPInternetSecurityStatus symantecServer)
        {
            SecurityProviderEnum provider = GetSecurityProvider(symantecServer);
            switch (provider)
            {
                case SecurityProviderEnum.NIS:
                    Log.Debug("Internet Security is NIS");
                    InitializeInternetSymantecNIS(symantecServer);
                    break;

                case SecurityProviderEnum.N360:
                    Log.Debug("Internet Security is N360");
                    InitializeInternetSymantecN360(symantecServer);
                    break;

                case SecurityProviderEnum.DEFENDER:
                    Log.Debug("Internet Security is Windows Defender");
                    InitializeInternetWMI();
                    break;

                case SecurityProviderEnum.WMI:
                    Log.Debug("Internet Security is WMI");
                    InitializeInternetWMI();
                    break;

                default:
                    Log.Debug("Defaulting to WMI Internet Security");
                    InitializeInternetWMI();
                    break;
            }
        }

        private bool InitializeInternetWMI()
        {            
            // Reset first so a failed or empty query leaves NOT_INSTALLED rather than values from
            // an earlier call.
            Status = AppStatus.NOT_INSTALLED;
            if (internetSecurityScope == null)
            {
                internetSecurityScope = new ManagementScope("\\\\localhost\\root\\SecurityCenter");
            }
            ManagementPath internetSecurityPath = new ManagementPath("AntiSpywareProduct");
            try
            {
                //Connection
                internetSecurityScope.Connect();

                //ManagementClass
                ManagementClass internetSecurityClass = new ManagementClass(internetSecurityScope,
                                                                                    internetSecurityPath, null);
                //InternetSecurity class not found
                if (internetSecurityClass == null)
                {
                    return false;
                }
                //Get all Antispyware products registered with Windows Security Center
                ManagementObjectCollection AntiSpywareProducts = internetSecurityClass.GetInstances();

                //There is no registered AntiSpyware product with the Security Center
                if (AntiSpywareProducts == null || AntiSpywareProducts.Count == 0)
                {
                    return false;
                }

                //Getting all Antispyware security applications info
                foreach (ManagementObject AntiSpywareProduct in AntiSpywareProducts)
                {
                    // Each product in the loop overwrites these fields. If no product breaks the
                    // loop, the values of the last product enumerated remain.
                    Provider = (string)AntiSpywareProduct.Properties["companyName"].Value;
                    DisplayName = (string)AntiSpywareProduct.Properties["displayName"].Value;

                    //Getting Status
                    bool productEnabled = (bool)AntiSpywareProduct.Properties["productEnabled"].Value;
                    if (productEnabled)
                    {
                        Status = AppStatus.ENABLED;
                        State = AppStatus.ENABLED;
                    }
                    else
                    {
                        Status = AppStatus.DISABLED;
                        State = AppStatus.DISABLED;
                    }

                    bool productUpToDate = (bool)AntiSpywareProduct.Properties["productUptoDate"].Value;
                    // Out-of-date only matters for an enabled product. A disabled product stays
                    // DISABLED whatever its update flag.
                    if (Status == AppStatus.ENABLED && !productUpToDate)
                    {
                        Status = AppStatus.ATTENTION;
                        State = AppStatus.ATTENTION;
                    }

                    ProductVersion = (string)AntiSpywareProduct.Properties["versionNumber"].Value;

                    // Parameter order: executable path first, then an empty argument string.
                    List<string> launchParams = new List<string>(2);
                    LaunchAppParam = launchParams;
                    
                     if( ( AntiSpywareProduct.Properties["pathToSignedProductExe"].Value ) == null)
                    {
                         // Used when the product reports no executable path.
                         launchParams.Add(@"C:\Program Files\Windows Defender\MsAsCui.exe".ToString());
                     }
                     else
                    {
                        launchParams.Add(AntiSpywareProduct.Properties["pathToSignedProductExe"].Value.ToString());
                     }
                    launchParams.Add("");
                    
                    LaunchApp = ActionManager.GetActionHandler("exe");

                    // The trimmed, upper-cased name is compared, so "Windows Defender " also
                    // matches. It then becomes UN_KNOWN, which is not ENABLED or ATTENTION, so the
                    // loop keeps looking at the next product. Example: Defender enabled first,
                    // another product enabled second leaves the second product's values and breaks
                    // there.
                    if (!String.IsNullOrEmpty(DisplayName) && DisplayName.Trim().ToUpper() == "WINDOWS DEFENDER")
                    {
                        Status = AppStatus.UN_KNOWN;
                        State = AppStatus.UN_KNOWN;
                    }

                    if ((AppStatus.ENABLED == Status) || (AppStatus.ATTENTION == Status))
                    {
                        //At this point the AntiSpyware information is retrieved.
                        //We break since we are taking into account of only one AntiSpyware registered security product
                        break;
                    }
                }
            }
            catch //NotSupported, InvalidQuery, Not Installed exceptions from WMI class
            {
                // Any exception from connecting, enumerating or reading properties lands here.
                Status = AppStatus.NOT_INSTALLED;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets name and version, forces ENABLED, then lets status commands lower the result. The
        /// version decides which status commands are sent.
        /// </summary>
        private bool InitializeInternetSymantecNIS(HPInternetSecurityStatus symantecServer)
        {
            bool securityStatusNotRetrieved = true;
            try
            {
                // Fixed value here, because this path does not read a company name from the
                // server.
                Provider = "Symantec Corporation";

                // Product Name
                string securityStatus;
                IS_ERROR_CODES retVal = GetSymantecProperty(symantecServer,
                                IS_STATUS_COMMANDS.ISCM_GetProductName, out securityStatus);

                if (retVal == IS_ERROR_CODES.ISCEC_OK)
                {
                    DisplayName = securityStatus;
                    securityStatusNotRetrieved = false;
                }

                // Product Version
                retVal = GetSymantecProperty(symantecServer,
                                IS_STATUS_COMMANDS.ISCM_GetProductVersion, out securityStatus);

                if (retVal == IS_ERROR_CODES.ISCEC_OK)
                {
                    ProductVersion = securityStatus;
                    securityStatusNotRetrieved = false;
                }
                
                LaunchApp = ActionManager.GetActionHandler("symantec");
                List<object> launchParams = new List<object>(3);
                LaunchAppParam = launchParams;
                launchParams.Add(symantecServer);
                launchParams.Add((int)IS_STATUS_COMMANDS.ISCM_LaunchProduct);
                launchParams.Add(SYMANTECGUID);

                SetSecurityStatus(AppStatus.ENABLED, true);
                SetSecurityState(AppStatus.ENABLED, true);

                // A version with no readable major part gives -1, which selects the single
                // ISCM_GetStatus query.
                int majorVersion = getMajorVersion(ProductVersion);
                if (majorVersion >= 16)
                {
                    // The && short-circuits: if the first query does not return ISCEC_OK, the
                    // firewall-state query is never sent. Example: definitions report
                    // ErrorProtectionEnabled (ATTENTION), then firewall reports ProtectionEnabled;
                    // the non-forced ENABLED is ignored, so ATTENTION stays.
                    securityStatusNotRetrieved = QueryAndSetSymantecStatus(symantecServer, IS_STATUS_COMMANDS.ISCM_GetDefSubsState) &&
                                             QueryAndSetSymantecStatus(symantecServer, IS_STATUS_COMMANDS.ISCM_GetFirewallSvcState);
                }
                else
                {
                    // The name and version results set earlier in this method are overwritten by
                    // this query's result.
                    securityStatusNotRetrieved = QueryAndSetSymantecStatus(symantecServer, IS_STATUS_COMMANDS.ISCM_GetStatus);
                }
            }
            catch
            {
                securityStatusNotRetrieved = false;
            }
            return (securityStatusNotRetrieved);
        }

        /// <summary>
        /// Retrieves the major version in the given version string
        /// </summary>
        /// <param name="productVersion"></param>
        /// <returns>Major version of the version string as integer. Returns -1 if unable to retrieve</returns>
        private int getMajorVersion(String productVersion)
        {
            int majorVersion = -1;

            try
            {
                int separatorPosition = productVersion.IndexOf('.');
                if (separatorPosition > 0)
                {
                    majorVersion = int.Parse(productVersion.Substring(0, separatorPosition));
                }
            }
            catch (Exception)
            {
                majorVersion = -1;
            }

            return majorVersion;
        }

        /// <summary>
        /// Forced calls assign directly. Otherwise only two moves happen: any state to DISABLED,
        /// and ENABLED to ATTENTION. Non-forced ENABLED, NOT_CONFIGURED or other values change
        /// nothing, so successive queries can only lower the state. DISABLED is never raised back
        /// to ATTENTION.
        /// </summary>
        private void SetSecurityState(AppStatus newState, bool forceState)
        {
            if (forceState)
            {
                State = newState;
                return;
            }

            switch (newState)
            {
                case AppStatus.DISABLED:
                    State = AppStatus.DISABLED;
                    break;

                case AppStatus.ATTENTION:
                    {
                        if (AppStatus.ENABLED == State)
                        {
                            State = AppStatus.ATTENTION;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Same rules as SetSecurityState, applied to Status. Example: after a forced ENABLED, a
        /// non-forced ATTENTION lowers it, then a non-forced DISABLED lowers it further; a later
        /// ATTENTION leaves DISABLED.
        /// </summary>
        private void SetSecurityStatus(AppStatus newStatus, bool forceStatus)
        {
            if (forceStatus)
            {
                Status = newStatus;
                return;
            }

            switch (newStatus)
            {
                case AppStatus.DISABLED:
                    Status = AppStatus.DISABLED;
                    break;

                case AppStatus.ATTENTION:
                {
                    if (AppStatus.ENABLED == Status)
                    {
                        Status = AppStatus.ATTENTION;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sends one command and folds the returned code into Status and State. Returns true only
        /// when the server answered ISCEC_OK, whatever the status value was.
        /// </summary>
        private bool QueryAndSetSymantecStatus(HPInternetSecurityStatus symantecServer, IS_STATUS_COMMANDS cmd)
        {
            bool securityStatusRetrieved = false;

            IS_STATUS_CODES symantecStatus;
            IS_ERROR_CODES retVal = GetSymantecProperty(symantecServer, cmd, out symantecStatus);
            switch (retVal)
            {
                case IS_ERROR_CODES.ISCEC_OK:
                    switch (symantecStatus)
                    {
                        case IS_STATUS_CODES.ISSC_ProtectionEnabled:
                            SetSecurityStatus(AppStatus.ENABLED, false);
                            SetSecurityState(AppStatus.ENABLED, false);
                            break;

                        case IS_STATUS_CODES.ISSC_ErrorProtectionEnabled:
                            SetSecurityStatus(AppStatus.ATTENTION, false);
                            SetSecurityState(AppStatus.ATTENTION, false);
                            break;

                        case IS_STATUS_CODES.ISSC_ProtectionDisabled:
                            SetSecurityStatus(AppStatus.DISABLED, false);
                            SetSecurityState(AppStatus.DISABLED, false);
                            break;

                        case IS_STATUS_CODES.ISSC_ErrorProtectionDisabled:
                            // Status and State differ here: Status shows ATTENTION while State
                            // records that protection is off.
                            SetSecurityStatus(AppStatus.ATTENTION, false);
                            SetSecurityState(AppStatus.DISABLED, false);
                            break;

                        case IS_STATUS_CODES.ISSC_FirewallDisabled:
                            SetSecurityStatus(AppStatus.ATTENTION, false);
                            SetSecurityState(AppStatus.DISABLED, false);
                            break;

                        default:
                            SetSecurityStatus(AppStatus.ATTENTION, false);
                            SetSecurityState(AppStatus.ATTENTION, false);
                            break;
                    }
                    securityStatusRetrieved = true;
                    break;

                case IS_ERROR_CODES.ISCEC_NA:
                    // Forced, so NOT_CONFIGURED and ATTENTION replace whatever earlier queries had
                    // set. Because the method returns false, the && in
                    // InitializeInternetSymantecNIS then skips the second query.
                    SetSecurityStatus(AppStatus.NOT_CONFIGURED, true);
                    SetSecurityState(AppStatus.ATTENTION, true);
                    break;
                
                case IS_ERROR_CODES.ISCEC_INVALID_DATA:
                case IS_ERROR_CODES.ISCEC_ERR:
                default:
                    // Errors and unknown codes are treated as needing attention without overriding
                    // an existing DISABLED.
                    SetSecurityStatus(AppStatus.ATTENTION, false);
                    SetSecurityState(AppStatus.ATTENTION, false);
                    break;
            }

            return securityStatusRetrieved;
        }

        // The function detects FW and AV status.
        private bool InitializeInternetSymantecN360(HPInternetSecurityStatus symantecServer)
        {
            bool securityStatusNotRetrieved = true;

            string securityStatus;
            IS_ERROR_CODES retVal;
            IS_STATUS_CODES symantecStatus;

            try
            {
                Provider = "Symantec Corporation";

                // Product Name
                if (GetSymantecProperty(symantecServer,
                                IS_STATUS_COMMANDS.ISCM_GetProductName, out securityStatus) == IS_ERROR_CODES.ISCEC_OK)
                {
                    DisplayName = securityStatus;
                    securityStatusNotRetrieved = false;
                }

                // Product Version
                if (GetSymantecProperty(symantecServer,
                                IS_STATUS_COMMANDS.ISCM_GetN360ProductVersion, out securityStatus) == IS_ERROR_CODES.ISCEC_OK)
                {
                    ProductVersion = securityStatus;
                    securityStatusNotRetrieved = false;
                }

                LaunchApp = ActionManager.GetActionHandler("symantec");
                List<object> launchParams = new List<object>(3);
                LaunchAppParam = launchParams;
                launchParams.Add(symantecServer);
                launchParams.Add((int)IS_STATUS_COMMANDS.ISCM_LaunchN360Product);
                launchParams.Add(SYMANTECGUID);

                SetSecurityStatus(AppStatus.ENABLED, true);
                SetSecurityState(AppStatus.ENABLED, true);

                // LegacyStatus command gives the security status of N360 AV and Firewall
                retVal = GetSymantecProperty(symantecServer,
                                IS_STATUS_COMMANDS.ISCM_GetLegacyStatus, out symantecStatus);

                switch (retVal)
                {
                    case IS_ERROR_CODES.ISCEC_OK:

                        switch (symantecStatus)
                        {
                            case IS_STATUS_CODES.ISSC_ProtectionEnabled:
                                // Forced here, unlike the other cases. Coming right after the
                                // forced ENABLED above, it has the same effect.
                                SetSecurityStatus(AppStatus.ENABLED, true);
                                SetSecurityState(AppStatus.ENABLED, true);
                                break;

                            case IS_STATUS_CODES.ISSC_ErrorProtectionEnabled:
                                SetSecurityStatus(AppStatus.ATTENTION, false);
                                SetSecurityState(AppStatus.ATTENTION, false);
                                break;

                            case IS_STATUS_CODES.ISSC_ProtectionDisabled:
                                SetSecurityStatus(AppStatus.DISABLED, false);
                                SetSecurityState(AppStatus.DISABLED, false);
                                break;

                            case IS_STATUS_CODES.ISSC_ErrorProtectionDisabled:
                                SetSecurityStatus(AppStatus.ATTENTION, false);
                                SetSecurityState(AppStatus.DISABLED, false);
                                break;

                            case IS_STATUS_CODES.ISSC_FirewallDisabled:
                                SetSecurityStatus(AppStatus.ATTENTION, false);
                                SetSecurityState(AppStatus.DISABLED, false);
                                break;

                            default:
                                SetSecurityStatus(AppStatus.ATTENTION, false);
                                SetSecurityState(AppStatus.ATTENTION, false);
                                break;
                        }
                        // Set only when the legacy query returned ISCEC_OK. The NA and error
                        // branches keep whatever the name and version lookups left.
                        securityStatusNotRetrieved = true;
                        break;

                    case IS_ERROR_CODES.ISCEC_NA:
                        SetSecurityStatus(AppStatus.NOT_CONFIGURED, true);
                        SetSecurityState(AppStatus.ATTENTION, true);
                        break;
                    case IS_ERROR_CODES.ISCEC_INVALID_DATA:
                    case IS_ERROR_CODES.ISCEC_ERR:
                    default:
                        SetSecurityStatus(AppStatus.ATTENTION, false);
                        SetSecurityState(AppStatus.ATTENTION, false);                        
                        break;
                }
            }
            catch (Exception ex)
            {
                securityStatusNotRetrieved = false;
                if (Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType))
                {

                    throw;
                }
            }
            return (securityStatusNotRetrieved);
        }
    }
}
