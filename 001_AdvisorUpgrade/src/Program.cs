/*
 * A command-line helper for an upgrade. Main picks one job by its first argument, runs a static
 * method of FilesAndFolderHelper and returns that method's result as the process exit code, 0 for
 * success and -1 otherwise. One job removes an installed product: an autorun value, feed values, a
 * registry subtree, shortcuts and folders. Others fill missing machine properties in a registry
 * key from an INI file, the OS and the culture, place a config INI file, and set, read or delete
 * single flag values under one fixed HKLM key. Most helpers catch their own exceptions, log them
 * through LogHelper and report -1. A missing argument throws before any helper runs.
 */
using System;
using System.Text;
using System.Configuration.Install;
using System.Linq;
using System.Management;
using System.Windows;
using System.Security.Principal;
using Microsoft.Win32;
using System.IO;
using System.Globalization;


namespace AdvisorUpgrade
{
    /// <summary>
    /// Stateless job methods. Unless noted, each returns 0 on success or -1 on failure and logs the
    /// exceptions it catches instead of rethrowing them.
    /// </summary>
    class FilesAndFolderHelper
    {
        /// <summary>
        /// Runs the removal steps in a fixed order and ignores every step's result except the last,
        /// so the return value says only whether installDirPath is gone. regKey and regKeyPath name
        /// the key whose values RemoveECFeedsRegistryEntries clears; Main passes HKLM and its third
        /// argument.
        /// </summary>
        public static int RemoveExistingProduct(string installDirPath, RegistryKey regKey, string regKeyPath)
        {
            RemoveAutoRunKey();

          
            //Remove ECFeeds Registry
            RemoveECFeedsRegistryEntries(regKey, regKeyPath);

            //Remove Advisor specific Registry entries
            RemoveRegistryEntries(Registry.LocalMachine, @"SOFTWARE\MellaDor", "IXVEVO Advisor");

            //Remmove program shortcuts
            RemoveProgramShortCuts();

            //Remove Lang Res
            DeleteFilesAndFolders(@"C:\ProgramData\MellaDor\IXVEVO Advisor\LangRes");

            return DeleteFilesAndFolders(installDirPath);
        }

        /// <summary>
        /// Deletes one named value from the current user's Run key. With throwOnMissingValue set to
        /// false an absent value is not an error, and a missing Run key also returns 0.
        /// </summary>
        public static int RemoveAutoRunKey()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (key != null)
                    {
                        // Delete DorreVan
                        key.DeleteValue("DorreVan", false);
                        key.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "RemoveECFeedsRegistryEntries");
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Returns -1 without deleting anything when the UI language is English, so -1 here does
        /// not by itself mean an error. Deletion results are ignored, so any non-English run that
        /// does not throw returns 0.
        /// </summary>
        public static int RemoveSideBarGadgetFiles()
        {
            try
            {
                // Example: a German UI gives "de", which differs from "en", so both gadget folders
                // (64-bit and x86 Program Files) are tried.
                if (!string.IsNullOrEmpty(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) && CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant() != "en".ToLowerInvariant())
                {
                    DeleteFilesAndFolders(@"C:\Program Files\Windows Sidebar\Gadgets\ExperienceCenter.gadget");
                    DeleteFilesAndFolders(@"C:\Program Files (x86)\Windows Sidebar\Gadgets\ExperienceCenter.gadget");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "RemoveSideBarGadgetFiles");
                return -1;
            }

            return -1;
        }
        /// <summary>
        /// Returns 0 only when the value existed and was deleted. A missing key, a missing value
        /// and an exception all give -1, so a caller cannot tell them apart.
        /// </summary>
        public static int DeleteUpdateFlagInRegistry(string registryKey)
        {
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\System Properties", true);
                if (regKey != null)
                {
                    object regValue = regKey.GetValue(registryKey);
                    if (regValue != null)
                    {
                        regKey.DeleteValue(registryKey);
                        return 0;
                    }
                }

                return -1;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "DeleteUpdateFlagInRegistry");
                return -1;
            }
            finally
            {
                // The finally block closes the key on every path, including the early returns
                // inside the try.
                if (regKey != null)
                    regKey.Close();
            }
        }

        /// <summary>
        /// Writes the value only when it is not already present, so an existing flag is never
        /// overwritten. Running again with a different value still returns 0 and leaves the old
        /// value in place.
        /// </summary>
        public static int CreateUpdateFlagInRegistry(string registryKey, string regValue)
        {
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\System Properties", true);
                if (regKey == null)
                {
                    // The key returned by CreateSubKey is discarded, and the next line reopens the
                    // key for writing.
                    Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\System Properties");
                    regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\System Properties", true);
                }

                object value = regKey.GetValue(registryKey);
                if (value == null)
                {
                    regKey.SetValue(registryKey, regValue);
                }

                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "CreateUpdateFlagInRegistry");
                return -1;
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }
        }

        /// <summary>
        /// Returns the flag string, or an empty string when the key or value is missing or empty or
        /// the read throws; Main turns that empty string into exit code -1.
        /// </summary>
        public static string ReadUpdateFlagInRegistry(string registryKey)
        {
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\System Properties", true);
                if (regKey != null)
                {
                    // The cast throws InvalidCastException when the stored value is not a string
                    // type, for example a DWORD, and the catch then returns an empty string.
                    string regValue = (string)regKey.GetValue(registryKey);
                    if (!string.IsNullOrEmpty(regValue))
                    {
                        return regValue;
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "DeleteUpdateFlagInRegistry");
                return string.Empty;
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }
        }

        /// <summary>
        /// Replaces any file at path with contents. It deletes the old file, creates missing parent
        /// folders, then writes with WriteAllText's default UTF-8 encoding.
        /// </summary>
        public static int CreateExitFile(string path, string contents)
        {
            FileInfo fileInfo = null;

            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                fileInfo = new FileInfo(path);
                if (!fileInfo.Directory.Exists)
                {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }

                File.WriteAllText(path, contents);
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "CreateExitFile");
                return -1;
            }
            finally
            {
                if (fileInfo != null)
                    fileInfo = null;
            }

            return 0;
        }

        /// <summary>
        /// Reads a string value without write access. A null root, an empty path or name, a missing
        /// key or value, or a non-string value gives an empty string, and only exceptions are
        /// logged. UpdateSystemProperties uses it as the fallback source for the product number.
        /// </summary>
        public static string ReadFromRegistry(RegistryKey regKeyRoot, string regKeyPath, string regkeyValue)
        {           
            RegistryKey regKey = null;
            string value = string.Empty;

            try
            {
                if (regKeyRoot != null && !string.IsNullOrEmpty(regKeyPath) && !string.IsNullOrEmpty(regkeyValue))
                {
                    regKey = regKeyRoot.OpenSubKey(regKeyPath);

                    if (regKey != null)
                    {
                        value = (string)regKey.GetValue(regkeyValue);
                        if (!string.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "ReadFromRegistry");
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey = null;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Makes sure the registry key holds the path of the ini file and, when the ini file is
        /// missing from ProgramData, copies it there from the Program Files location.
        /// </summary>
        public static int CCESettings()
        {
            RegistryKey regKey = null;
            FileInfo fileInfo = null;

            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\SDPApp", true);
                if (regKey == null)
                {
                    Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\SDPApp");
                    regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\SDPApp", true);
                }

                object value = regKey.GetValue("CeeIniFile");
                if (value == null)
                {
                    // The stored string keeps the unexpanded %programdata% token because SetValue
                    // with a string writes a plain string value. An existing value is left as it
                    // is even when it points somewhere else.
                    regKey.SetValue("CeeIniFile", @"%programdata%\MellaDor\sdp\ceement\ceement.ini");
                }

                // %programfiles% expands according to the process bitness, so a 32-bit process on
                // 64-bit Windows looks under Program Files (x86).
                fileInfo = new FileInfo(Environment.ExpandEnvironmentVariables(@"%programdata%\MellaDor\sdp\ceement\ceement.ini"));
                // Nothing is copied when the ProgramData file already exists, so that file is
                // kept. When neither file exists the method still returns 0.
                if (!fileInfo.Exists)
                {
                    //Other-wise copy the ini file from old path
                    fileInfo = new FileInfo(Environment.ExpandEnvironmentVariables(@"%programfiles%\MellaDor\sdp\ceement.ini"));
                    if (fileInfo.Exists)
                    {
                        fileInfo = new FileInfo(Environment.ExpandEnvironmentVariables(@"%programdata%\MellaDor\sdp\ceement\ceement.ini"));
                        if (!fileInfo.Directory.Exists)
                        {
                            Directory.CreateDirectory(fileInfo.DirectoryName);
                        }
                        // File.Copy does not overwrite, and the existence check above means the
                        // target is normally absent at this point.
                        File.Copy(Environment.ExpandEnvironmentVariables(@"%programfiles%\MellaDor\sdp\ceement.ini"), Environment.ExpandEnvironmentVariables(@"%programdata%\MellaDor\sdp\ceement\ceement.ini"));
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "CCESettings");
                return -1;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey = null;
                }
                if (fileInfo != null)
                {
                    fileInfo = null;
                }
            }
        }

        /// <summary>
        /// Fills the System Properties key from the INI file, the OS and the current culture,
        /// writing each value only when it is absent so that existing values always stay. Without
        /// the INI file nothing is written, not even the values that do not come from it, and the
        /// method still returns 0.
        /// </summary>
        public static int UpdateSystemProperties()
        {
            // The capacity of 100 is passed to GetGeoInfo as the buffer's size limit.
            StringBuilder buff = new StringBuilder(100);
            RegistryKey regKey = null;
            INIFileParser fileParser = null;

            try
            {
                if (File.Exists(@"c:\hp\bin\RStonePost.INI"))
                {
                    fileParser = new INIFileParser(@"c:\hp\bin\RStonePost.INI");

                    regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\System Properties", true);
                    if (regKey == null)
                    {
                        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\System Properties");
                        regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\System Properties", true);
                    }

                    //Add Country ISO 
                    if (regKey.GetValue("country") == null)
                    {
                        // Requests the GEO_ISO2 form of the user's nation GEOID in the UI
                        // culture's LCID. The call's return value is not checked; only a non-empty
                        // buffer is stored.
                        int userGEOId = AdvisorInteropServices.GetUserGeoID(AdvisorInteropServices.SYSGEOCLASS.GEOCLASS_NATION);
                        AdvisorInteropServices.GetGeoInfo(userGEOId, AdvisorInteropServices.SYSGEOTYPE.GEO_ISO2, buff, buff.Capacity, CultureInfo.CurrentUICulture.LCID);
                        if (buff != null && !string.IsNullOrEmpty(buff.ToString()))
                        {
                            regKey.SetValue("country", buff.ToString());
                        }
                    }

                    //Add language
                    if (regKey.GetValue("language") == null)
                    {
                        if (!string.IsNullOrEmpty(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
                        {
                            regKey.SetValue("language", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
                        }
                    }

                    //Add OSBit
                    if (regKey.GetValue("OSBit") == null)
                    {
                        // Keeps the first two characters only when the string is longer than two;
                        // for example "64-bit" stores "64", while a bare "64" is skipped.
                        string osBit = UpgradeHelper.GetOSArchitecture();
                        if (!string.IsNullOrEmpty(osBit) && osBit.Length > 2)
                        {
                            regKey.SetValue("OSBit", osBit.Substring(0, 2));
                        }
                    }

                    //Add release
                    if (regKey.GetValue("release") == null)
                    {
                        // A fixed literal, which the cycle value below also uses as its prefix.
                        regKey.SetValue("release", "70");
                    }

                    //Add platform
                    if (regKey.GetValue("platform") == null)
                    {
                        // Taken from the process environment variable named platform; when it is
                        // unset, nothing is written.
                        string platform = Environment.GetEnvironmentVariable("platform");
                        if (!string.IsNullOrEmpty(platform))
                        {
                            regKey.SetValue("platform", platform);
                        }
                    }

                    //Add pcbrand
                    if (regKey.GetValue("pcbrand") == null)
                    {
                        string brandName = fileParser.GetSetting("BIOS Strings", "BrandName");
                        if (!string.IsNullOrEmpty(brandName))
                        {
                            regKey.SetValue("pcbrand", brandName);
                        }
                    }

                    //Add productnumber
                    if (regKey.GetValue("productnumber") == null)
                    {
                        string prodNum = fileParser.GetSetting("BIOS Strings", "ProdNum");
                        if (!string.IsNullOrEmpty(prodNum))
                        {
                            regKey.SetValue("productnumber", prodNum);
                        }
                        else
                        {
                            // When the INI file has no product number, the method falls back to
                            // the SystemSKU value under the BIOS hardware key.
                            prodNum = FilesAndFolderHelper.ReadFromRegistry(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "SystemSKU");
                            if (!string.IsNullOrEmpty(prodNum))
                            {
                                regKey.SetValue("productnumber", prodNum);
                            }
                        }
                    }

                    //Add serialnumber
                    if (regKey.GetValue("serialnumber") == null)
                    {
                        string serno = fileParser.GetSetting("SMBIOSType1", "SerialNumber");
                        if (!string.IsNullOrEmpty(serno))
                        {
                            regKey.SetValue("serialnumber", serno);
                        }
                    }

                    //Add modelnumber
                    if (regKey.GetValue("modelnumber") == null)
                    {
                        string modelName = fileParser.GetSetting("BIOS Strings", "ModelName");
                        if (!string.IsNullOrEmpty(modelName))
                        {
                            regKey.SetValue("modelnumber", modelName);
                        }
                    }

                    //Add cycle
                    if (regKey.GetValue("cycle") == null && regKey.GetValue("pcbrand") != null)
                    {
                        regKey.SetValue("cycle", "70;" + regKey.GetValue("pcbrand"));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "UpdateSystemProperties");
                return -1;
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();

                buff = null;
                fileParser = null;
            }

            return 0;
        }
        /// <summary>
        /// File.Delete does not throw when the file is absent, though its folder must exist. If the
        /// first delete throws, the second is not attempted.
        /// </summary>
        private static int RemoveProgramShortCuts()
        {
            try
            {
                File.Delete(Constants.advisorShortcutNew);
                File.Delete(Constants.advisorShortcutOld);
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "RemoveProgramShortCuts");
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// Opens path under the given root for writing and deletes every value except the one kept
        /// by the comparison below, leaving subkeys alone. An empty path or a missing key returns 0
        /// with no change, and the root key passed in is not closed.
        /// </summary>
        public static int RemoveECFeedsRegistryEntries(RegistryKey regKey, string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    regKey = regKey.OpenSubKey(path, true);
                    if (regKey != null)
                    {
                        string[] ValueNames = regKey.GetValueNames();
                        foreach (string name in ValueNames)
                        {
                            // The name is trimmed and lower-cased before the comparison, so a
                            // value named " 98 " is kept as well.
                            if (!string.IsNullOrEmpty(name) && "98".ToLowerInvariant() != name.Trim().ToLowerInvariant())
                            {
                                regKey.DeleteValue(name, false);
                            }
                        }
                        regKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "RemoveECFeedsRegistryEntries");
                return -1;
            }       

            return 0;
        }
        /// <summary>
        /// Deletes, with its whole tree, the first subkey whose trimmed name matches compareKeyName
        /// without regard to case, then stops. No match, an empty path or a missing key all return
        /// 0.
        /// </summary>
        private static int RemoveRegistryEntries(RegistryKey regKey, string path, string compareKeyName)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    regKey = regKey.OpenSubKey(path, true);
                    if (regKey != null)
                    {
                        string[] SubKeyNames = regKey.GetSubKeyNames();
                        foreach (string name in SubKeyNames)
                        {
                            if(!string.IsNullOrEmpty(name) && name.Trim().ToLowerInvariant() == compareKeyName.ToLowerInvariant())
                            {
                                regKey.DeleteSubKeyTree(name);
                                regKey.Close();
                                return 0;
                            }
                        }
                        regKey.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                LogHelper.Log(ex, "RemoveRegistryEntries");
                return -1;
            }

            return 0;
        }

        private static int UpdateRegistryEntries(string path)
        {
            return 0;
        }
        /// <summary>
        /// Tries one recursive delete of the whole folder, and a missing folder counts as success.
        /// If that delete throws, for example on a locked file, CleanRemainingFiles removes what it
        /// can item by item, and its result becomes this method's result.
        /// </summary>
        private static int DeleteFilesAndFolders(string path)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                if (directoryInfo.Exists)
                {
                    directoryInfo.Delete(true);
                }
                
                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "DeleteFilesAndFolders");
                return CleanRemainingFiles(path);
            }
        }
        /// <summary>
        /// Best-effort depth-first cleanup. For each subfolder it deletes the direct files,
        /// recurses, then tries to delete the subfolder; after that it deletes this folder's own
        /// files and the folder itself. Each failed delete is logged and skipped so the rest
        /// continue. Returns -1 while path still exists, for example when one locked file keeps it
        /// and its parent folders in place.
        /// </summary>
        private static int CleanRemainingFiles(string path)
        {
            if (Directory.Exists(path))
            {
                // GetDirectories and GetFiles sit outside any try, so an error while listing a
                // folder propagates out of this method and out of DeleteFilesAndFolders's catch.
                var directories = Directory.GetDirectories(path);

                foreach (var directory in directories)
                {
                    var files = Directory.GetFiles(directory);

                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log(ex, "CleanRemainingFiles");
                        }
                    }
                    CleanRemainingFiles(directory);

                    try
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                        if (directoryInfo.Exists)
                        {
                            directoryInfo.Delete(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(ex, "CleanRemainingFiles");
                    }
                }

                foreach (var file in Directory.GetFiles(path))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(ex, "CleanRemainingFiles");
                    }
                }

                try
                {
                    // A non-recursive Directory.Delete succeeds only on an empty folder, that is,
                    // only when every child above was removed.
                    Directory.Delete(path);
                }
                catch (Exception ex)
                {
                    LogHelper.Log(ex, "CleanRemainingFiles");
                }
            }

            return Directory.Exists(path) ? -1 : 0;
        }
    }

    static class Program
    {
        /// <summary>
        /// Starts the helper job that the first argument names; the helper's result is the exit code.
        /// </summary>
        static int Main(string[] args)
        {
            // The command is matched without regard to case. No argument or an unknown command
            // falls through to -1.
            switch (args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty)
            {
                case "remove":
                    // args[1] is the install folder and args[2] is the feed key path under HKLM.
                    // Fewer arguments throw IndexOutOfRangeException before any work is done.
                    return FilesAndFolderHelper.RemoveExistingProduct(args[1], Registry.LocalMachine, args[2]);
                case "removegadget":
                    return FilesAndFolderHelper.RemoveSideBarGadgetFiles();
                case "cce":
                    return FilesAndFolderHelper.CCESettings();
                case "sysprops":
                    return FilesAndFolderHelper.UpdateSystemProperties();
                case "setflag":
                    return FilesAndFolderHelper.CreateUpdateFlagInRegistry(args[1], args[2]);
                case "readflag":
                    // Prints the value, or an empty line when it is missing, and exits with -1
                    // when the value is empty.
                    string value = FilesAndFolderHelper.ReadUpdateFlagInRegistry(args[1]);
                    Console.WriteLine(value);
                    return string.IsNullOrEmpty(value) ? -1 : 0;
                case "deleteflag":
                    return FilesAndFolderHelper.DeleteUpdateFlagInRegistry(args[1]);
                case "exitfile":
                    return FilesAndFolderHelper.CreateExitFile(args[1], args[2]);
            }

            return -1;
        }
    }
}
