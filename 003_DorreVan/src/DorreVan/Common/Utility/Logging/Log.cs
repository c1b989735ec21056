using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Runtime.CompilerServices;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Filters;
namespace DorreVan.Common.Utility.Logging
{
    /// <summary>
    /// Simple logging, configurable using the standard Microsoft LoggingBlock app config (xml)
    /// </summary>
    public static class Log
    {
        static Dictionary<string, bool> _cacheLog = new Dictionary<string, bool>();
        static Dictionary<string, string> _cacheException = new Dictionary<string, string>();
        private static string _DefaultPolicy = "Log Only Policy";
        private static bool _DefaultLogStatus = true;
        private static DataTable Mapping
        {
            get
            {
                return ConfigurationManager.GetSection("ExceptionMapping") as DataTable;
            }
        }

        private static List<string> LogEnabled
        {
            get
            {
                return ConfigurationManager.GetSection("LogMappings") as List<string>;
            }
        }

        /// <summary>
        /// Default exception policy loaded from appsettings section in APPNAME.exe.config file.
        /// if value not found, then "Log only policy" is used.
        /// </summary>
        public static string DefaultPolicy
        {
            get
            {
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DefaultExceptionPolicy"]))
                    return ConfigurationManager.AppSettings["DefaultExceptionPolicy"].ToString();
                else
                    return _DefaultPolicy;
            }
            set { _DefaultPolicy = value; }
        }

        /// <summary>
        /// Default Log Status if any exception type is not found in enabled list.
        /// Takes value from appsettings section in APPNAME.exe.config file, default value is true for backward compatibility
        /// </summary>
        public static bool DefaultLogStatus
        {
            get
            {
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DefaultLogStatus"]))
                    return Convert.ToBoolean(ConfigurationManager.AppSettings["DefaultLogStatus"]);
                else
                    return _DefaultLogStatus;
            }
            set { _DefaultLogStatus = value; }
        }

        /// <summary>
        /// Gets & Sets the priority for the logger in application. (0(lowest) to 100 (Highest)).
        /// if logger's priority component is configured then it takes this effect.
        /// </summary>
        public static int LogPriority
        {
            get
            {
                return Logger.GetFilter<PriorityFilter>().MinimumPriority;
            }
            set
            {
                Logger.GetFilter<PriorityFilter>().MinimumPriority = value;
            }
        }

        /// <summary>
        /// Initializes the Log class with the enabled categories
        /// </summary>
        static Log()
        {
            _isDebug = Logger.GetFilter<CategoryFilter>().ShouldLog("DEBUG");
            _isInfo = Logger.GetFilter<CategoryFilter>().ShouldLog("INFO");
            _isError = Logger.GetFilter<CategoryFilter>().ShouldLog("ERROR");
            _isFatal = Logger.GetFilter<CategoryFilter>().ShouldLog("FATAL");
            
        }

        static bool _isDebug;
        static bool _isInfo;
        static bool _isError;
        static bool _isFatal;

        /// <summary>
        /// Boolean value to check if debug logging is enabled for any class in application. 
        /// Logging enabling/disabling is done in Application config file.
        /// </summary>
        public static bool IsDebugEnabled
        {
            get
            {
                return _isDebug;
            }
        }

        /// <summary>
        /// Boolean value to check if Info logging is enabled for any class in application. 
        /// Logging enabling/disabling is done in Application config file.
        /// </summary>
        public static bool IsInfoEnabled
        {
            get
            {
                return _isInfo;
            }
        }

        /// <summary>
        /// Boolean value to check if Error logging is enabled for any class in application. 
        /// Logging enabling/disabling is done in Application config file.
        /// </summary>
        public static bool IsErrorEnabled
        {
            get
            {
                return _isError;
            }
        }

        /// <summary>
        /// Boolean value to check if Fatal logging is enabled for any class in application. 
        /// Logging enabling/disabling is done in Application config file.
        /// </summary>
        public static bool IsFatalEnabled
        {
            get
            {
                return _isFatal;
            }
        }

        /// <summary>
        /// Writes a log entry with severity DEBUG.
        /// </summary>
        /// <param name="message"></param>
        public static void Debug(object message)
        {
            if (_isDebug)
                Logger.Write(message, "DEBUG", 1, 100, System.Diagnostics.TraceEventType.Verbose);
        }

        /// <summary>
        /// Writes a log entry with severity INFO.
        /// </summary>
        /// <param name="message"></param>
        public static void Info(object message)
        {
            if (_isInfo)
                Logger.Write(message, "INFO", 2, 200, System.Diagnostics.TraceEventType.Information);
        }

        /// <summary>
        /// Writes a log entry at the ERROR category.
        /// </summary>
        /// <param name="message"></param>
        public static void Error(object message)
        {
            if (_isError)
                Logger.Write(message, "ERROR", 3, 300, System.Diagnostics.TraceEventType.Error);
        }

        /// <summary>
        /// Writes a log entry at the FATAL category.
        /// </summary>
        /// <param name="message"></param>
        public static void Fatal(object message)
        {
            if (_isFatal)
                Logger.Write(message, "FATAL", 4, 400, System.Diagnostics.TraceEventType.Critical);
        }

        #region "Log" function with type checks
        /// <summary>
        /// Writes a log entry with severity DEBUG.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="currtype"></param>
        public static void Debug(object message, Type currtype)
        {
            bool logstat = CheckLogEnabledForType(currtype);
            if(logstat)
                Debug(message);
        }

        /// <summary>
        /// Writes a log entry with severity INFO.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="currtype"></param>
        public static void Info(object message, Type currtype)
        {
            bool logstat = CheckLogEnabledForType(currtype);
            if (logstat)
                Info(message);
        }

        /// <summary>
        /// Writes a log entry at the ERROR category.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="currtype"></param>
        public static void Error(object message, Type currtype)
        {
            bool logstat = CheckLogEnabledForType(currtype);
            if (logstat)
                Error(message);
        }

        /// <summary>
        /// Writes a log entry at the Fatal category.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="currtype"></param>
        public static void Fatal(object message, Type currtype)
        {
            bool logstat = CheckLogEnabledForType(currtype);
            if (logstat)
                Fatal(message);
        }
        #endregion

        #region Exception Handler 
        /// <summary>
        /// Handle an exception in a specific manner.
        /// </summary>
        /// <param name="ex">Exception to handle</param>
        /// <param name="policy">Exception handling policy</param>
        /// <returns>True if any previous exception handler handled this exception, false if not</returns>
        public static bool HandleException(Exception ex, String policy)
        {
            return ExceptionPolicy.HandleException(ex, policy);
        }

        /// <summary>
        /// Handle an exception in a specific manner.
        /// Find policy of given class type 't'
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static bool HandleException(Exception ex, Type t)
        {
            string policy = GetPolicyForType(t);
            return ExceptionPolicy.HandleException(ex, policy);
        }

        /// <summary>
        /// Returns Policy name based on the given Type's namespace.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static string GetPolicyForType(Type t)
        {
            if (_cacheException.ContainsKey(t.FullName))
            {
                return _cacheException[t.FullName];
            }
            if (Mapping == null || Mapping.Rows.Count == 0)
            {
                // error checking
                // no serious reason for happening --> shoudl log this but this helper is used in Logger core, hence can not use logging :)
                _cacheException.Add(t.FullName, DefaultPolicy);
                return DefaultPolicy;
            }

            string FullName = t.FullName;
            string[] typeparts = FullName.Split('.');
            string policy = null;
            // combine all parts to find match
            for (int i = 0; i < typeparts.Length; i++)
            {
                string s_currtypename = string.Join(".", typeparts, 0, typeparts.Length - i);
                if (s_currtypename != "")
                {
                    DataRow foundrow = Mapping.Rows.Find(s_currtypename);
                    if (foundrow != null)
                    {
                        policy = foundrow["policy"].ToString();
                        _cacheException.Add(t.FullName, policy);
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(policy))
            {
                Info("Policy matched for Type:" + FullName + " is :" + policy);
                return policy;
            }
            else
            {
                Info("No policy is matched for Type:" + FullName + ", returning default policy:" + Log.DefaultPolicy);
                // might need to warn user in this case, as nothing specified in config file. returning default policy. this might cause to unexpected behavior
                _cacheException[t.FullName] = DefaultPolicy;
                return DefaultPolicy;
            }
        }
        #endregion

        /// <summary>
        /// Returns boolean value based on the given Type's namespace, if log is enabled or not.
        /// </summary>
        /// <param name="t">Type</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static bool CheckLogEnabledForType(Type t)
        {
            if (_cacheLog.ContainsKey(t.FullName))
            {
                return _cacheLog[t.FullName];
            }
            if (LogEnabled == null || LogEnabled.Count == 0)
            {
                //   error checking               
                Info("No mapping specified in Application config file(LogMappings->LogEnabled), ");
                _cacheLog.Add(t.FullName, DefaultLogStatus);
                return DefaultLogStatus;
            }

            string FullName = t.FullName;
            string[] typeparts = FullName.Split('.');
            bool found = false;
            for (int i = 0; i < typeparts.Length; i++)
            {
                string s_currtypename = string.Join(".", typeparts, 0, typeparts.Length - i);
                if (s_currtypename != "")
                {
                    if (LogEnabled.Contains(s_currtypename))
                    {
                        found = true;
                        _cacheLog.Add(t.FullName, true);
                        break;
                    }
                }
            }
            if (found)
            {
                Info("For Type " + t.FullName + ", Found item in application's Log inclusion list(LogMappings->LogEnabled)");
                return true;
            }
            else
            {
                Info("For Type " + t.FullName + ", Could not find the item in appliction's inclusion list(LogMappings->LogEnabled), " +
                    "returning default:" + DefaultLogStatus);
                // might need to warn user in this case, as nothing specified in config file. returning default policy. this might cause to unexpected behavior
                _cacheLog.Add(t.FullName, DefaultLogStatus);
                return DefaultLogStatus;
            }

        }
    }
}
