// Stand-in for Microsoft.Practices.EnterpriseLibrary.ExceptionHandling (not served by NuGet here).
// Logs the exception in category ERROR and tells the caller whether to rethrow:
// "Propagate Policy" rethrows, "Log Only Policy" and any other policy do not.
using System;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public static class ExceptionPolicy
    {
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            Logger.Write(policyName + ": " + exceptionToHandle, "ERROR", 3, 300, TraceEventType.Error);
            return policyName == "Propagate Policy";
        }
    }
}
