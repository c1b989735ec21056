/*
 * Answers read-only questions about the Windows registry: whether a key exists, whether a value
 * name exists under it, and whether that value equals a given string, int or long. Paths are full
 * strings such as "HKEY_LOCAL_MACHINE\SOFTWARE\Example". Each is split at the first backslash into
 * a hive name, mapped by OpenBaseRegistryKey, and a subkey path. The value checks all read through
 * GetRegData. Exceptions inside the try blocks go to Log.HandleException, whose result decides
 * whether they are rethrown or the method returns its default of false or null.
 */
using System;
using Microsoft.Win32;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Utility
{
    public class HPRegistry
    {
        public HPRegistry()
        {
        }

        public bool KeyExist(string registryKey)
        {
            // A path with no backslash makes IndexOf return -1, so Remove throws here, outside the
            // try, and that exception is not passed to the handler.
            string baseRegistry = registryKey.Remove(registryKey.IndexOf(@"\", 0));
            string subRegistry = registryKey.Substring(registryKey.IndexOf(@"\", 0) + 1);
            bool registryResult = false;

            try
            {
                RegistryKey keyBase = OpenBaseRegistryKey(baseRegistry);
                // OpenSubKey with one argument opens read-only. An unrecognised hive name leaves
                // keyBase null, so this call throws and the exception goes to the handler instead
                // of the method returning false.
                RegistryKey keySub = keyBase.OpenSubKey(subRegistry);

                registryResult = false;
                if(keySub != null)
                {
                    registryResult = true;
                    keySub.Close();
                }
            }
            catch(Exception except)
            {
                bool rethrow = DorreVan.Common.Utility.Logging.Log.HandleException(except,System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if(rethrow) throw;
            }

            return registryResult;
        }

        public bool NameExist(string registryKey, string registryName)
        {
            bool registryResult = false;

            try
            {
                object registryData = GetRegData(registryKey, registryName);

                // A value name counts as present when GetValue returns non-null, which it does not
                // do for a missing subkey or name.
                registryResult = registryData != null ? true : false;
            }
            catch(Exception except)
            {
                bool rethrow = DorreVan.Common.Utility.Logging.Log.HandleException(except,System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if(rethrow) throw;
            }

            return registryResult;
        }

        public bool DataExist(string registryKey, string registryName, string registryData)
        {
            bool registryResult = false;
            object data;

            try
            {
                data = GetRegData(registryKey, registryName);

                // Check if key is found and a value exists
                if (data == null)
                {
                    return false;
                }

                // Only string data can match, compared ordinally and case-insensitively, so stored
                // "Yes" matches "YES"; numeric data never matches here.
                if (data.GetType().FullName == "System.String" && data.ToString().Equals(registryData, StringComparison.OrdinalIgnoreCase) )
                {
                    registryResult = true;
                }
            }
            catch(Exception except)
            {
                bool rethrow = DorreVan.Common.Utility.Logging.Log.HandleException(except,System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if(rethrow) throw;
            }

            return registryResult;
        }

        public bool DataExist(string registryKey, string registryName, int registryData)
        {
            bool registryResult = false;
            object data;

            try
            {
                data = GetRegData(registryKey, registryName);

                // Check if key is found and a value exists
                if (data == null)
                {
                    return false;
                }

                // The type must be exactly Int32, which is how DWORD values are returned, so the
                // same number stored as a string does not match.
                if (data.GetType().FullName == "System.Int32" && registryData == (int)data )
                {
                    registryResult = true;
                }
            }
            catch(Exception except)
            {
                bool rethrow = DorreVan.Common.Utility.Logging.Log.HandleException(except,System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if(rethrow) throw;
            }

            return registryResult;
        }

        public bool DataExist(string registryKey, string registryName, long regsitryData)
        {
            bool registryResult = false;
            object data;

            try
            {
                data = GetRegData(registryKey, registryName);

                // Check if key is found and a value exists
                if (data == null)
                {
                    return false;
                }

                // Requires Int64, the type returned for QWORD values, so a DWORD holding the same
                // number does not match.
                if (data.GetType().FullName == "System.Int64" && regsitryData == (long)data )
                {
                    registryResult = true;
                }
            }
            catch(Exception except)
            {
                bool rethrow = DorreVan.Common.Utility.Logging.Log.HandleException(except,System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if(rethrow) throw;
            }

            return registryResult;
        }

        /// <summary>
        /// Matches the seven hive names case-insensitively and returns null for anything else,
        /// including short forms such as "HKLM".
        /// </summary>
        private RegistryKey OpenBaseRegistryKey(string baseRegistry)
        {
            RegistryKey rkBaseKey = null;

            if (baseRegistry.Equals("HKEY_CLASSES_ROOT", StringComparison.OrdinalIgnoreCase))
            {
                rkBaseKey = Registry.ClassesRoot;
            }
            else if (baseRegistry.Equals("HKEY_CURRENT_CONFIG", StringComparison.OrdinalIgnoreCase))
            {
                rkBaseKey = Registry.CurrentConfig;
            }
            else if (baseRegistry.Equals("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                rkBaseKey = Registry.CurrentUser;
            }
            else if (baseRegistry.Equals("HKEY_DYN_DATA", StringComparison.OrdinalIgnoreCase))
            {
                rkBaseKey = Registry.DynData;
            }
            else if (baseRegistry.Equals("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
            {
                rkBaseKey = Registry.LocalMachine;
            }
            else if (baseRegistry.Equals("HKEY_PERFORMANCE_DATA", StringComparison.OrdinalIgnoreCase))
            {
                rkBaseKey = Registry.PerformanceData;
            }
            else if (baseRegistry.Equals("HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                rkBaseKey = Registry.Users;
            }

            return rkBaseKey;
        }

        /// <summary>
        /// Returns null when the subkey or the value is missing; the subkey is opened read-only and
        /// closed after reading. The path split happens before this try, so a path without a
        /// backslash throws to the calling method, whose own try passes the exception to the
        /// handler.
        /// </summary>
        private object GetRegData(string registryKey, string registryName)
        {
            string baseRegistry = registryKey.Remove(registryKey.IndexOf(@"\", 0));
            string subRegistry = registryKey.Substring(registryKey.IndexOf(@"\", 0) + 1);
            object registryData = null;

            try
            {
                RegistryKey keyBase = OpenBaseRegistryKey(baseRegistry);
                RegistryKey keySub = keyBase.OpenSubKey(subRegistry);

                if (keySub != null)
                {
                    registryData = keySub.GetValue(registryName);
                    keySub.Close();
                }
            }
            catch(Exception except)
            {
                bool rethrow = DorreVan.Common.Utility.Logging.Log.HandleException(except,System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if(rethrow) throw;
            }

            return registryData;
        }
    }
}
