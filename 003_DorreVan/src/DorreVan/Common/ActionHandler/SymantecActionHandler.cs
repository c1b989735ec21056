using System;
using System.Collections.Generic;
using DorreVan.Common.Utility.Logging;
using SecurityStatusServer;

namespace DorreVan.Common.ActionHandler
{
    /// <summary>
    /// Runs a command of the Symantec security status server: the parameter holds the server, the command and the caller's GUID.
    /// </summary>
    public class SymantecActionHandler : ActionHandlerBase
    {
        public override string ActionType
        {
            get { return "symantec"; }
        }

        /// <summary>
        /// Tells whether the status server has a Symantec product to answer for.
        /// </summary>
        /// <param name="symantecServer">The status server.</param>
        /// <returns>true when a Symantec product is installed.</returns>
        public static bool IsSymantecProductInstalled(HPInternetSecurityStatus symantecServer)
        {
            try
            {
                object value;
                return symantecServer.ExecuteCommand((int)IS_STATUS_COMMANDS.eStatusOverallStatus, null, out value) != IS_ERROR_CODES.eErrorNotInstalled;
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, typeof(SymantecActionHandler))) throw;
            }
            return false;
        }

        public override void Execute(object parameter)
        {
            try
            {
                IList<object> command = (IList<object>)parameter;
                object value;
                IS_ERROR_CODES res = ((HPInternetSecurityStatus)command[0]).ExecuteCommand((int)command[1], (string)command[2], out value);
                Log.Debug("Symantec command " + command[1] + ": " + res);
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType())) throw;
            }
        }
    }
}
