/*
 * Handles the "exe" action by casting the parameter to a list of strings and expanding environment
 * variables in each entry. It starts the first entry as a program without the shell, with the
 * remaining entries joined by single spaces as its command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.ActionHandler
{
    /// <summary>
    /// Starts a program: the parameter lists the program, then its arguments; environment variables are expanded.
    /// </summary>
    public class ExeActionHandler : ActionHandlerBase
    {
        public override string ActionType
        {
            get { return "exe"; }
        }

        public override void Execute(object parameter)
        {
            try
            {
                IList<string> command = (IList<string>)parameter;
                // An empty list makes this size -1 and throws, which, like a wrong parameter type,
                // reaches the catch.
                string[] arguments = new string[command.Count - 1];
                for (int i = 1; i < command.Count; i++)
                {
                    arguments[i - 1] = Environment.ExpandEnvironmentVariables(command[i]);
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(Environment.ExpandEnvironmentVariables(command[0]), string.Join(" ", arguments).Trim());
                startInfo.UseShellExecute = false;
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType())) throw;
            }
        }
    }
}
