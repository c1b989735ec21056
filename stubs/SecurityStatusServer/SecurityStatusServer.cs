// Stand-in for the Norton/Symantec security status COM server (SecurityStatusServer interop). Only
// the members the suite calls: each command is answered from a data file that describes the
// installed security product, the file named by the environment variable
// DORREVAN_SECURITY_STATUS, else SecurityStatus.xml beside this assembly. No file, or no
// <product> in it: every command answers "not installed".
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace SecurityStatusServer
{
    public enum IS_STATUS_COMMANDS
    {
        eStatusIs360AvProductName,
        eStatusIs360AvProductRelease,
        eStatusProductVersion,
        eStatusOverallStatus,
        eServiceCurrentPOLFW,
        eServiceAvCorpPOLFW,
        eLiveUpdateManageNavEx,
        eLiveUpdateManageN360,
        ISCM_GetProductName,
        ISCM_GetProductVersion,
        ISCM_GetN360ProductVersion,
        ISCM_GetStatus,
        ISCM_GetLegacyStatus,
        ISCM_GetDefSubsState,
        ISCM_GetFirewallSvcState,
        ISCM_LaunchProduct,
        ISCM_LaunchN360Product
    }

    /// <summary>The answer of a command; both spellings of the server's versions.</summary>
    public enum IS_ERROR_CODES
    {
        eNoError = 0,
        ISCEC_OK = 0,
        eErrorNotInstalled = 1,
        ISCEC_NA = 1,
        eErrorNotConfigured = 2,
        eErrorNotApproved = 3,
        ISCEC_INVALID_DATA = 4,
        ISCEC_ERR = 5
    }

    public enum IS_STATUS_CODES
    {
        eStatusOK,
        eStatusSilentMode,
        eStatusProtected,
        eStatusSecuritySyncIssue,
        eStatusUnprotected,
        eStatusWarning,
        eStatusDownloadProblem,
        eStatusExpired,
        eStatusEnabled,
        eStatusDisabled,
        eStatusOff,
        ISSC_ProtectionEnabled,
        ISSC_ErrorProtectionEnabled,
        ISSC_ProtectionDisabled,
        ISSC_ErrorProtectionDisabled,
        ISSC_FirewallDisabled
    }

    public class HPInternetSecurityStatus
    {
        internal const string EnvironmentVariable = "DORREVAN_SECURITY_STATUS";

        /// <summary>
        /// Runs a command for the caller: a status command gives its value (a string, or the int of an
        /// IS_STATUS_CODES), a launch command starts the program the product names for it.
        /// </summary>
        public IS_ERROR_CODES ExecuteCommand(int command, string callerGuid, out object value)
        {
            value = null;
            string file = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (String.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(HPInternetSecurityStatus).Assembly.Location), "SecurityStatus.xml");
            if (!File.Exists(file))
                return IS_ERROR_CODES.eErrorNotInstalled;

            XmlDocument document = new XmlDocument();
            document.Load(file);
            XmlElement product = (XmlElement)document.DocumentElement.SelectSingleNode("product");
            if (product == null)
                return IS_ERROR_CODES.eErrorNotInstalled;

            XmlElement answer = (XmlElement)product.SelectSingleNode("command[@name='" + ((IS_STATUS_COMMANDS)command) + "']");
            if (answer == null)
                return IS_ERROR_CODES.eErrorNotConfigured;
            if (answer.HasAttribute("error"))
                return (IS_ERROR_CODES)Enum.Parse(typeof(IS_ERROR_CODES), answer.GetAttribute("error"));

            if (answer.HasAttribute("start"))
            {
                Process.Start(new ProcessStartInfo(Environment.ExpandEnvironmentVariables(answer.GetAttribute("start")),
                    answer.GetAttribute("arguments")) { UseShellExecute = false });
                return IS_ERROR_CODES.eNoError;
            }

            value = answer.InnerText;
            if (Enum.IsDefined(typeof(IS_STATUS_CODES), answer.InnerText))
                value = (int)Enum.Parse(typeof(IS_STATUS_CODES), answer.InnerText);
            return IS_ERROR_CODES.eNoError;
        }
    }
}
