/*
 * Works out which antivirus product is installed and records its name, version, status and
 * attention state, plus action handlers that open the product or its updater. Initialize asks
 * GetSecurityProvider which source to use, then runs one initializer that fills the inherited
 * Provider, DisplayName, ProductVersion, Status, State, LaunchApp and LaunchAppParam members. Two
 * initializers query the symantecServer object through GetSymantecProperty and differ only in
 * command codes and in how status codes map to Status and State. The third reads the
 * AntiVirusProduct class in the local WMI root\SecurityCenter namespace. Status describes what the
 * product is doing, and State is a separate summary set alongside it.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Management;
using SecurityStatusServer;
using System.Diagnostics;
using DorreVan.Common.ActionHandler;
using System.ComponentModel;
using DorreVan.Common.Utility.Logging;
using System.Security.Principal;


namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// Status, State, Provider, DisplayName, ProductVersion, LaunchApp, NotifyPropertyChanged,
    /// GetSymantecProperty and SYMANTECGUID are not declared here, so they come from
    /// SecurityApplication.
    /// </summary>
    public class AntiVirus : SecurityApplication
    {
		#region Member Variables

        /// <summary>
        /// Stays null until one of the initializers assigns a handler. The WMI initializer assigns
        /// one only when at least one instance is found.
        /// </summary>
        IActionHandler launchUpdater = null;
        /// <summary>
        /// Its runtime type depends on the branch. The vendor paths store a List&lt;object&gt; of
        /// server object, command code and SYMANTECGUID, while the WMI path stores a
        /// List&lt;string&gt; holding one executable path.
        /// </summary>
        object launchUpdaterParam = null;

        /// <summary>
        /// Created on the first WMI initialization and kept for later calls.
        /// </summary>
        private ManagementScope antiVirusScope;

        #endregion

        #region Constructor

        public AntiVirus()             
        {
        }

        #endregion

        /// <summary>
        /// Raises the change notification only when the new handler is a different reference, so
        /// assigning the same handler again stays silent.
        /// </summary>
        public IActionHandler LaunchUpdater 
        {
            get { return launchUpdater; }
            set
            {
                if (launchUpdater != value)
                {
                    launchUpdater = value;
                    NotifyPropertyChanged("LaunchUpdater");
                }
            }
        }

        /// <summary>
        /// Values are compared by reference. Every initializer builds a fresh list, so each run
        /// raises a notification even when the contents are unchanged.
        /// </summary>
        public object LaunchUpdaterParam
        {
            get { return launchUpdaterParam; }
            set
            {
                if (launchUpdaterParam != value)
                {
                    launchUpdaterParam = value;
                    NotifyPropertyChanged("LaunchUpdaterParam");
                }
            }
        }


        #region Public Methods

        /// <summary>
        /// Any provider other than NIS or N360 falls through to the WMI initializer. The
        /// initializer's bool result is discarded, so callers get only the chosen provider and must
        /// read Status and State for the outcome.
        /// </summary>
        public SecurityProviderEnum Initialize(HPInternetSecurityStatus symantecServer)
        {
            SecurityProviderEnum provider = GetSecurityProvider(symantecServer);
            switch (provider)
            {
                case SecurityProviderEnum.NIS:
                    Log.Debug("Security Provider is NIS");
                    InitializeAntivirusSymantecNIS(symantecServer);
                    break;
                case SecurityProviderEnum.N360:
                    Log.Debug("Security Provider is N360");
                    InitializeAntivirusSymantecN360(symantecServer);
                    break;
                case SecurityProviderEnum.WMI://EC:fall back on WMI Antivirus status checking.
                    Log.Debug("Security Provider is WMI");
                    InitializeAntivirusWMI();
                    break;
                default:
                    Log.Debug("Defaulting to WMI Security Provider");
                    InitializeAntivirusWMI();
                    break;
            }
            return provider;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Reads the name and version, builds the launch parameters, then maps the overall-status
        /// query onto Status and State. The result is true after an eNoError status query. For
        /// other error codes it stays true only if neither the name query nor the version query
        /// returned eNoError. Any exception gives false.
        /// </summary>
        private bool InitializeAntivirusSymantecNIS(HPInternetSecurityStatus symantecServer)
        {
            bool noExceptions = true;

            try
            {
                Provider = "Symantec Corporation";             

                string str = null;
                // On any error code DisplayName keeps its previous value, and the same holds for
                // ProductVersion below.
                if (GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusIs360AvProductName, out str) == IS_ERROR_CODES.eNoError)
                {
                    DisplayName = str;
                    noExceptions = false;
                }

                if (GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusProductVersion, out str) == IS_ERROR_CODES.eNoError)
                {
                    ProductVersion = str;
                    noExceptions = false;
                }

                // The updater and the app launcher get the same handler kind and identical
                // three-item arguments: the server object, eLiveUpdateManageNavEx cast to int, and
                // SYMANTECGUID.
                LaunchUpdater = ActionManager.GetActionHandler("symantec");
                // The capacity of 3 matches the three items added next.
                LaunchUpdaterParam = new List<object>(3);
                ((List<object>)LaunchUpdaterParam).Add(symantecServer);
                ((List<object>)LaunchUpdaterParam).Add((int)IS_STATUS_COMMANDS.eLiveUpdateManageNavEx);
                ((List<object>)LaunchUpdaterParam).Add(SYMANTECGUID);                

                LaunchApp = ActionManager.GetActionHandler("symantec");
                LaunchAppParam = new List<object>(3);
                ((List<object>)LaunchAppParam).Add(symantecServer);
                ((List<object>)LaunchAppParam).Add((int)IS_STATUS_COMMANDS.eLiveUpdateManageNavEx);
                ((List<object>)LaunchAppParam).Add(SYMANTECGUID);

                IS_STATUS_CODES statusCode;
                // statusCode is only consulted by the nested switch when res is eNoError, though
                // the debug line below prints it in every case.
                IS_ERROR_CODES res = GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusOverallStatus, out statusCode);
                
                switch (res)
                {
                    case IS_ERROR_CODES.eNoError:
                        switch (statusCode)
                        {
                            // Protected and SecuritySyncIssue both give ATTENTION for Status and
                            // State, while OK and SilentMode give ENABLED.
                            case IS_STATUS_CODES.eStatusProtected:
                            case IS_STATUS_CODES.eStatusSecuritySyncIssue:
                                Status = AppStatus.ATTENTION;
                                State = AppStatus.ATTENTION;
                                break;

                            case IS_STATUS_CODES.eStatusUnprotected:
                            case IS_STATUS_CODES.eStatusWarning:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.DISABLED;
                                break;

                            case IS_STATUS_CODES.eStatusOK:
                            case IS_STATUS_CODES.eStatusSilentMode:
                                Status = AppStatus.ENABLED;
                                State = AppStatus.ENABLED;
                                break;

                            // Status says the product runs, while State still flags attention.
                            case IS_STATUS_CODES.eStatusDownloadProblem:
                                Status = AppStatus.ENABLED;
                                State = AppStatus.ATTENTION;
                                break;

                            case IS_STATUS_CODES.eStatusExpired:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.DISABLED;
                                break;

                            // An unlisted status code is reported as NOT_INSTALLED with State
                            // ATTENTION.
                            default:
                                Status = AppStatus.NOT_INSTALLED;
                                State = AppStatus.ATTENTION;
                                break;
                        }
                        noExceptions = true;
                        break;

                    // Only eErrorNotConfigured sets State to NOT_CONFIGURED. Every other error
                    // code, whether listed or not, gets NOT_CONFIGURED with State ATTENTION.
                    case IS_ERROR_CODES.eErrorNotConfigured:
                        Status = AppStatus.NOT_CONFIGURED;
                        State = AppStatus.NOT_CONFIGURED;
                        break;
                    case IS_ERROR_CODES.eErrorNotApproved:
                    case IS_ERROR_CODES.eErrorNotInstalled:
                    default:
                        Status = AppStatus.NOT_CONFIGURED;
                        State = AppStatus.ATTENTION;
                        break;
                }
                Log.Debug("AntiVirus INFORMATION::" + res.ToString() + "::" + statusCode.ToString() + "::" + Status.ToString() + "::" + State.ToString());
            }
            catch
            {
                // Fields already assigned before the exception keep their new values.
                noExceptions = false;
            }

            return noExceptions;
        }

        /// <summary>
        /// Follows the same sequence as the NIS variant but reads the version with
        /// eStatusIs360AvProductRelease and passes eLiveUpdateManageN360 to both actions. Its
        /// mappings differ in three ways. Unprotected and Warning give State ATTENTION rather than
        /// DISABLED. SecuritySyncIssue and SilentMode fall to the default case. Error codes other
        /// than eErrorNotConfigured give ATTENTION for both Status and State. It writes no debug
        /// line.
        /// </summary>
        private bool InitializeAntivirusSymantecN360(HPInternetSecurityStatus symantecServer)
        {
            bool noExceptions = true;

            try
            {
                Provider = "Symantec Corporation";
                
                string str = null;
                if (GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusIs360AvProductName, out str) == IS_ERROR_CODES.eNoError)
                {
                    DisplayName = str;
                    noExceptions = false;
                }

                if (GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusIs360AvProductRelease, out str) == IS_ERROR_CODES.eNoError)
                {
                    ProductVersion = str;
                    noExceptions = false;
                }

                LaunchUpdater = ActionManager.GetActionHandler("symantec");
                LaunchUpdaterParam = new List<object>(3);
                ((List<object>)LaunchUpdaterParam).Add(symantecServer);
                ((List<object>)LaunchUpdaterParam).Add((int)IS_STATUS_COMMANDS.eLiveUpdateManageN360);
                ((List<object>)LaunchUpdaterParam).Add(SYMANTECGUID);

                LaunchApp = ActionManager.GetActionHandler("symantec");
                LaunchAppParam = new List<object>(3);
                ((List<object>)LaunchAppParam).Add(symantecServer);
                ((List<object>)LaunchAppParam).Add((int)IS_STATUS_COMMANDS.eLiveUpdateManageN360);
                ((List<object>)LaunchAppParam).Add(SYMANTECGUID);

                IS_STATUS_CODES statusCode;
                // As in the NIS variant, statusCode is read only on the eNoError branch.
                IS_ERROR_CODES res = GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusOverallStatus, out statusCode);

                switch (res)
                {
                    case IS_ERROR_CODES.eNoError:
                        switch (statusCode)
                        {
                            // Unlike the NIS mapping, only eStatusProtected reaches
                            // ATTENTION/ATTENTION here.
                            case IS_STATUS_CODES.eStatusProtected:
                                Status = AppStatus.ATTENTION;
                                State = AppStatus.ATTENTION;
                                break;

                            case IS_STATUS_CODES.eStatusUnprotected:
                            case IS_STATUS_CODES.eStatusWarning:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.ATTENTION;
                                break;

                            case IS_STATUS_CODES.eStatusOK:
                                Status = AppStatus.ENABLED;
                                State = AppStatus.ENABLED;
                                break;

                            case IS_STATUS_CODES.eStatusDownloadProblem:
                                Status = AppStatus.ENABLED;
                                State = AppStatus.ATTENTION;
                                break;

                            case IS_STATUS_CODES.eStatusExpired:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.DISABLED;
                                break;

                            default:
                                Status = AppStatus.NOT_INSTALLED;
                                State = AppStatus.ATTENTION;
                                break;
                        }
                        noExceptions = true;
                        break;

                    case IS_ERROR_CODES.eErrorNotConfigured:
                        Status = AppStatus.NOT_CONFIGURED;
                        State = AppStatus.NOT_CONFIGURED;
                        break;

                    case IS_ERROR_CODES.eErrorNotApproved:
                    case IS_ERROR_CODES.eErrorNotInstalled:
                    default:
                        Status = AppStatus.ATTENTION;
                        State = AppStatus.ATTENTION;
                        break;
                }
            }
            catch
            {
                // Fields already assigned before the exception keep their new values.
                noExceptions = false;
            }

            return noExceptions;
        }
    
        /// <summary>
        /// Returns false when the class has no instances or when any WMI call or property read
        /// throws. A throw also sets Status to NOT_INSTALLED but leaves State untouched. Each
        /// instance overwrites the shared fields, and the loop stops at the first instance judged
        /// ENABLED. If none is enabled, the last instance's values remain and the method still
        /// returns true.
        /// </summary>
        private bool InitializeAntivirusWMI()
        {
            if (antiVirusScope == null)
            {
                // \\localhost targets the local machine. Only construction is skipped on later
                // calls.
                antiVirusScope = new ManagementScope(@"\\localhost\root\SecurityCenter");
            }

            ManagementPath antiVirusPath = new ManagementPath("AntiVirusProduct");

            try
            {
                // Connect runs on every call, and a connection failure lands in the catch below.
                antiVirusScope.Connect();
                
                ManagementClass antiVirusMgmtClass = new ManagementClass(antiVirusScope, antiVirusPath, null);

                if (antiVirusMgmtClass == null)
                {
                    return false;
                }

                ManagementObjectCollection antiVirusCollection = antiVirusMgmtClass.GetInstances();

                // An empty collection returns false before any field is written, so values from an
                // earlier run remain.
                if ((antiVirusCollection == null) || (antiVirusCollection.Count == 0))
                {
                    return false;
                }

                bool uptodate = false;

                foreach (ManagementObject o in antiVirusCollection)
                {
                    uptodate = false;
                    Provider = (string)o.Properties["companyName"].Value;
                    DisplayName = (string)o.Properties["displayName"].Value;

                    // The bool casts need the property to hold a non-null boolean. Otherwise the
                    // unboxing throws and the catch reports NOT_INSTALLED.
                    uptodate = (bool)o.Properties["onAccessScanningEnabled"].Value;
                    if (uptodate)
                    {
                        Status = AppStatus.ENABLED;
                        State = AppStatus.ENABLED;
                    }
                    else
                    {
                        Status = AppStatus.DISABLED;
                        State = AppStatus.DISABLED;
                    }

                    // An out-of-date product is downgraded only if it was enabled. For example,
                    // onAccessScanningEnabled=true with productUptoDate=false gives
                    // ATTENTION/ATTENTION, while a disabled product stays DISABLED whatever this
                    // flag says.
                    uptodate = (bool)o.Properties["productUptoDate"].Value;
                    if ((Status == AppStatus.ENABLED) && !uptodate)
                    {
                        Status = AppStatus.ATTENTION;
                        State = AppStatus.ATTENTION;
                    }

                    ProductVersion = (string)o.Properties["versionNumber"].Value;

                    LaunchAppParam = new List<string>(1);
                    LaunchApp = ActionManager.GetActionHandler("exe");
                    // A case-insensitive name match selects a fixed path that still contains the
                    // unexpanded %ProgramFiles% variable. Every other product uses its own
                    // pathToSignedProductExe.
                    if (DisplayName.Equals("Symantec Antivirus", StringComparison.OrdinalIgnoreCase))
                    {
                        ((List<string>)LaunchAppParam).Add(@"%ProgramFiles%\Symantec AntiVirus\VPC32.exe");
                    }
                    else
                    {
                        ((List<string>)LaunchAppParam).Add((string)o.Properties["pathToSignedProductExe"].Value);
                    }

                    // The updater always gets pathToSignedProductExe, even when the launcher got
                    // the fixed path above.
                    LaunchUpdaterParam = new List<string>(1);
                    ((List<string>)LaunchUpdaterParam).Add((string)o.Properties["pathToSignedProductExe"].Value);
                    LaunchUpdater = ActionManager.GetActionHandler("exe");

                    // Leaving the loop here keeps the enabled product's values as the final ones.
                    if (AppStatus.ENABLED == Status)
                    {
                        break;
                    }
                }
            }
            catch
            {
                Status = AppStatus.NOT_INSTALLED;
                return false;
            }

            return true;
        }

        #endregion
    }
}
