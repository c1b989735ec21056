/*
 * Works out which firewall is active and records its vendor, name, status and attention state,
 * plus a handler that opens its settings. Initialize asks GetFirewallProvider for a source. The
 * symantecServer object is used when an installed NIS or N360 product answers the firewall policy
 * query. Otherwise Windows Firewall is used, read first through the WMI FirewallProduct class in
 * root\SecurityCenter and, when that finds no enabled product, through the HNetCfg.FwMgr COM
 * object. Each initializer writes the inherited Status, State, Provider, DisplayName, LaunchApp
 * and LaunchAppParam members.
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
using NetFwTypeLib;
using System.Security.Principal;


namespace DorreVan.Common.SystemStatus
{
    public class Firewall : SecurityApplication
    {
		#region Member Variables

        /// <summary>
        /// Replaced with a new COM instance on every call to the COM initializer.
        /// </summary>
        NetFwTypeLib.INetFwMgr iWinFwMgr; // EC: Windows Firewall interfaces provided by Windows Firewall API.

        /// <summary>
        /// Created on the first WMI scan and reused by later scans.
        /// </summary>
        private ManagementScope firewallScope;      

        #endregion
        #region Private Methods
        /// <summary>
        /// The name lookup and the launcher setup run outside the try, so exceptions there escape
        /// to Initialize, which has no handler. Only the policy query and its mapping are guarded.
        /// When they throw, the error is logged, Status and State become ATTENTION, and false is
        /// returned.
        /// </summary>
        private bool InitializeFirewallSymantecNIS(HPInternetSecurityStatus symantecServer)
        {
            string str = null;
            // Uses the same product-name command as the antivirus code, and DisplayName keeps its
            // old value on any error code.
            if (GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusIs360AvProductName, out str) == IS_ERROR_CODES.eNoError)
            {
                DisplayName = str;
            }

            Provider = "Symantec Corporation";

            LaunchApp = ActionManager.GetActionHandler("symantec");
            LaunchAppParam = new List<object>(3);
            ((List<object>)LaunchAppParam).Add(symantecServer);
            ((List<object>)LaunchAppParam).Add((int)IS_STATUS_COMMANDS.eLiveUpdateManageNavEx);
            ((List<object>)LaunchAppParam).Add(SYMANTECGUID);

            IS_STATUS_CODES statusCode;
            try
            {
                // get firewall status
                IS_ERROR_CODES res = GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eServiceCurrentPOLFW, out statusCode);

                // The result comes from the eServiceCurrentPOLFW query, and statusCode is read
                // only when that query returns eNoError.
                switch (res)
                {
                    case IS_ERROR_CODES.eNoError:

                        // check service status
                        switch (statusCode)
                        {
                            // Only eStatusEnabled gives ENABLED. eStatusExpired gives DISABLED for
                            // both, while Off, Disabled and any unlisted code give DISABLED with
                            // State ATTENTION.
                            case IS_STATUS_CODES.eStatusEnabled:
                                Status = AppStatus.ENABLED;
                                State = AppStatus.ENABLED;
                                Log.Debug("InitializeFirewallSymantecNIS(): eNoError + eStatusEnabled: State and Status are ENABLED");
                                break;

                            case IS_STATUS_CODES.eStatusOff:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.ATTENTION;
                                Log.Debug("InitializeFirewallSymantecNIS(): eNoError + eStatusOff: State is ATTENTION and Status is DISABLED");
                                break;

                            case IS_STATUS_CODES.eStatusExpired:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.DISABLED;
                                Log.Debug("InitializeFirewallSymantecNIS(): eNoError + eStatusExpired: State and Status are DISABLED");
                                break;

                            case IS_STATUS_CODES.eStatusDisabled:
                            default:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.ATTENTION;
                                Log.Debug("InitializeFirewallSymantecNIS(): eNoError + default: State is ATTENTION and Status is DISABLED");
                                break;
                        }
                            break;

                    // Every error code, whether listed or not, ends as Status DISABLED with State
                    // ATTENTION. The separate cases differ only in their log text.
                    case IS_ERROR_CODES.eErrorNotConfigured:
                        Status = AppStatus.DISABLED;
                        State = AppStatus.ATTENTION;
                        Log.Debug("InitializeFirewallSymantecNIS(): eErrorNotConfigured: State is ATTENTION and Status is DISABLED");
                        break;

                    case IS_ERROR_CODES.eErrorNotInstalled:
                        Status = AppStatus.DISABLED;
                        State = AppStatus.ATTENTION;
                        Log.Debug("InitializeFirewallSymantecNIS(): eErrorNotInstalled: State is ATTENTION and Status is DISABLED");
                        break;
                    case IS_ERROR_CODES.eErrorNotApproved:
                    default:
                        Status = AppStatus.DISABLED;
                        State = AppStatus.ATTENTION;
                        Log.Debug("InitializeFirewallSymantecNIS(): default: State is ATTENTION and Status is DISABLED");
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error("InitializeFirewallSymantecNIS(): " + e.Message);
                Status = AppStatus.ATTENTION;
                State = AppStatus.ATTENTION;
                Log.Debug("InitializeFirewallSymantecNIS(): exception: State and Status are ATTENTION");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the NIS sequence with eLiveUpdateManageN360 in the launch parameters and without
        /// logging. Status-code mappings on eNoError are identical. Error codes map to distinct
        /// Status values: NOT_CONFIGURED, NOT_INSTALLED, or ATTENTION for any other code. In every
        /// error case State is ATTENTION. As in the NIS variant, the name lookup and the launcher
        /// setup sit outside the try.
        /// </summary>
        private bool InitializeFirewallSymantecN360(HPInternetSecurityStatus symantecServer)
        {
            string str = null;
            if (GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eStatusIs360AvProductName, out str) == IS_ERROR_CODES.eNoError)
            {
                DisplayName = str;
            }

            Provider = "Symantec Corporation";

            LaunchApp = ActionManager.GetActionHandler("symantec");
            LaunchAppParam = new List<object>(3);
            ((List<object>)LaunchAppParam).Add(symantecServer);
            ((List<object>)LaunchAppParam).Add((int)IS_STATUS_COMMANDS.eLiveUpdateManageN360);
            ((List<object>)LaunchAppParam).Add(SYMANTECGUID);

            IS_STATUS_CODES statusCode;
            try
            {
                // get firewall status
                IS_ERROR_CODES res = GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eServiceCurrentPOLFW, out statusCode);

                switch (res)
                {
                    case IS_ERROR_CODES.eNoError:

                        // check service status
                        switch (statusCode)
                        {
                            case IS_STATUS_CODES.eStatusEnabled:
                                Status = AppStatus.ENABLED;
                                State = AppStatus.ENABLED;
                                break;

                            case IS_STATUS_CODES.eStatusOff:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.ATTENTION;
                                break;

                            case IS_STATUS_CODES.eStatusExpired:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.DISABLED;
                                break;

                            case IS_STATUS_CODES.eStatusDisabled:
                            default:
                                Status = AppStatus.DISABLED;
                                State = AppStatus.ATTENTION;
                                break;
                        }
                        break;

                    case IS_ERROR_CODES.eErrorNotConfigured:
                        Status = AppStatus.NOT_CONFIGURED;
                        State = AppStatus.ATTENTION;
                        break;

                    case IS_ERROR_CODES.eErrorNotInstalled:
                        Status = AppStatus.NOT_INSTALLED;
                        State = AppStatus.ATTENTION;
                        break;

                    case IS_ERROR_CODES.eErrorNotApproved:
                    default:
                        Status = AppStatus.ATTENTION;
                        State = AppStatus.ATTENTION;
                        break;
                }
            }
            catch
            {
                // On an exception both fields become ATTENTION and false is returned.
                Status = AppStatus.ATTENTION;
                State = AppStatus.ATTENTION;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the FirewallEnabled flag of the current profile through COM. On success only
        /// Status is set, so State keeps whatever value it had before. On any exception both become
        /// DISABLED and false is returned.
        /// </summary>
        private bool InitializeFirewallWindowsFirewall()
        {
            Log.Info("Using COM for Windows Firewall status");
            Type objType;
            try
            {
                // GetTypeFromProgID returns null for an unregistered ProgID. CreateInstance then
                // throws, and the catch below handles it.
                objType = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                iWinFwMgr = (INetFwMgr)Activator.CreateInstance(objType);

                bool enabled = iWinFwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
                if (enabled)
                {
                    Status = AppStatus.ENABLED;
                    Log.Info("Windows Firewall is ENABLED. Status using COM");
                }
                else
                {
                    Status = AppStatus.DISABLED;
                    Log.Info("Windows Firewall is DISABLED. Status using COM");
                }

                LaunchApp = ActionManager.GetActionHandler("exe");
                // Unlike the other branches, the parameter is a two-element string array holding
                // the Control Panel program path and its /name argument, not a List.
                LaunchAppParam = new string[] { "%windir%\\System32\\control.exe", "/name Microsoft.WindowsFirewall" };
            }
            catch
            {
                Status = AppStatus.DISABLED;
                State = AppStatus.DISABLED;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when an instance reports enabled=true, and Initialize falls back to
        /// COM on false. False comes from a missing class, no instances, no enabled instance, or
        /// any exception. Fields from the last instance examined stay set even when false is
        /// returned.
        /// </summary>
        private bool InitializeFirewallWMI()
        {
            if (firewallScope == null)
            {
                firewallScope = new ManagementScope(@"\\localhost\root\SecurityCenter");
                if (firewallScope == null)
                {
                    return false;
                }
            }
            try
            {
                firewallScope.Connect();

                ManagementPath firewallPath = new ManagementPath("FirewallProduct");

                ManagementClass firewallMgmtClass = new ManagementClass(firewallScope, firewallPath, null);

                if (firewallMgmtClass == null)
                {
                    return false;
                }

                ManagementObjectCollection firewallCollection = firewallMgmtClass.GetInstances();

                if ((firewallCollection == null) || (firewallCollection.Count == 0))
                {
                    return false;
                }

                bool enabled = false;

                foreach (ManagementObject o in firewallCollection)
                {
                    enabled = false;
                    // ToString throws on a null companyName or displayName, and the outer catch
                    // then ends the scan with false.
                    Provider = o.Properties["companyName"].Value.ToString();
                    DisplayName = o.Properties["displayName"].Value.ToString();

                    LaunchAppParam = new List<string>(1);
                    LaunchApp = ActionManager.GetActionHandler("exe");
                    // A failed path read is ignored and leaves the list empty. A null path value
                    // is added to the list as null.
                    try
                    {
                        ((List<string>)LaunchAppParam).Add((string)o.Properties["pathToSignedProductExe"].Value);
                    }
                    catch
                    {
                        ;
                    }

                    // The cast needs a non-null boolean, or the outer catch returns false.
                    enabled = (bool)o.Properties["enabled"].Value;
                    if (enabled)
                    {
                        Status = AppStatus.ENABLED;
                        State = AppStatus.ENABLED;
                    }
                    else
                    {
                        Status = AppStatus.DISABLED;
                        State = AppStatus.DISABLED;
                    }

                    // The first enabled product ends the scan, so its values are the ones kept.
                    if (AppStatus.ENABLED == Status)
                    {
                        return true;
                    }
                }
            }
            catch //NotSupported, InvalidQuery, Not Installed exceptions from WMI class
            {
                return false;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Windows Firewall is chosen when there is no server object or no vendor product is
        /// installed. Otherwise NIS is checked before N360, and each is chosen only when the
        /// eServiceAvCorpPOLFW query returns eNoError. Both checks send the same query. For
        /// example, with both products installed and the query failing, it runs twice and the
        /// result is WINDOWSFIREWALL.
        /// </summary>
        internal SecurityProviderEnum GetFirewallProvider(HPInternetSecurityStatus symantecServer)
        {
            if (symantecServer == null)
            {
                return SecurityProviderEnum.WINDOWSFIREWALL;
            }

            if (SymantecActionHandler.IsSymantecProductInstalled(symantecServer) == false)
            {
                return SecurityProviderEnum.WINDOWSFIREWALL;
            }

            //EC: If one of NIS/N360 is Installed, check to make sure that Symantec is providing the correct Firewall status.
            IS_STATUS_CODES res;
            IS_ERROR_CODES status;
            if (NISInstalled(symantecServer))
            {
                status = GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eServiceAvCorpPOLFW, out res);
                if (status == IS_ERROR_CODES.eNoError)
                {
                    return SecurityProviderEnum.NIS;
                }
            }
            if (N360Installed(symantecServer))
            {
                status = GetSymantecProperty(symantecServer, IS_STATUS_COMMANDS.eServiceAvCorpPOLFW, out res);
                if (status == IS_ERROR_CODES.eNoError)
                {
                    return SecurityProviderEnum.N360;
                }
            }
            return SecurityProviderEnum.WINDOWSFIREWALL;
        }

        #region Public Methods
        /// <summary>
        /// Runs the chosen initializer and discards its result. For WINDOWSFIREWALL the COM path
        /// runs only when the WMI scan returns false. The WMI and default cases run the WMI scan
        /// alone, with no COM fallback.
        /// </summary>
        public void Initialize(HPInternetSecurityStatus symantecServer)
        {
            SecurityProviderEnum firewallProvider = GetFirewallProvider(symantecServer);
            switch (firewallProvider)
            {
                case SecurityProviderEnum.NIS:
                    Log.Debug("Firewall Provider is NIS");
                    InitializeFirewallSymantecNIS(symantecServer);
                    break;
                case SecurityProviderEnum.N360:
                    Log.Debug("Firewall Provider is N360");
                    InitializeFirewallSymantecN360(symantecServer);
                    break;
                case SecurityProviderEnum.WINDOWSFIREWALL:
                    Log.Debug("Firewall Provider is Windows Firewall");
                    if (!InitializeFirewallWMI())
                    {
                        InitializeFirewallWindowsFirewall();
                    }
                    break;
                case SecurityProviderEnum.WMI:
                    Log.Debug("Firewall Provider is WMI");
                    InitializeFirewallWMI();
                    break;
                default:
                    Log.Debug("Defaulting to NIS Firewall Provider");
                    InitializeFirewallWMI();
                    break;
            }
        }
        #endregion
    }
}
