/*
 * Handles the "windowsautoupdate" action. The parameter must be a list of objects whose first
 * element is an AutomaticUpdatesClass, and ShowSettingsDialog is called on that element.
 */
using System;
using System.Collections.Generic;
using DorreVan.Common.Utility.Logging;
using WUApiLib;

namespace DorreVan.Common.ActionHandler
{
    /// <summary>
    /// Opens the Windows Update settings through the AutomaticUpdatesClass the parameter holds.
    /// </summary>
    public class WindowsAutoUpdateActionHandler : ActionHandlerBase
    {
        public override string ActionType
        {
            get { return "windowsautoupdate"; }
        }

        public override void Execute(object parameter)
        {
            try
            {
                ((AutomaticUpdatesClass)((IList<object>)parameter)[0]).ShowSettingsDialog();
            }
            catch (Exception ex)
            {
                // Cast failures and COM errors alike go to Log.HandleException, which decides
                // whether to rethrow.
                if (Log.HandleException(ex, GetType())) throw;
            }
        }
    }
}
