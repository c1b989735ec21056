/*
 * Keeps one start date in several places and decides when an online entitlement query may run. The
 * places are a registry value, a list of files (some on a volume reached through MountDrives) and
 * a date produced by an external helper program. setupValidDates must run first: it fills allDates
 * and validDates, and the methods that check, compare, pick the earliest, write or delete dates
 * all read those lists. checkEntitlementService combines the command-line switch in Arg with
 * counters and flags in the registry under getRegPath and with limits set through the public
 * properties. The constructor reads the product number, system family and serial number through
 * WMI, and the serial number drives the age and manufacture-date calculations.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Management;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Forms;
using PririVio;
using Microsoft.Win32;

namespace BRIVAZA
{
    class WarrantyStartDate
    {
        /// <summary>
        /// Supplies its Gregorian calendar when DateTime values are built, so parsed dates do not
        /// depend on the machine's culture.
        /// </summary>
        private DateTimeFormatInfo normDate = new CultureInfo("en-US").DateTimeFormat;
        /// <summary>
        /// Subset of the entries whose stored date passed isValid. setupValidDates rebuilds it.
        /// </summary>
        private ArrayList validDates = new ArrayList();
        /// <summary>
        /// The registry entry, every writable file location and, when it is available, the helper
        /// program's date. writeAll and deleteAll act on the non-registry entries here.
        /// </summary>
        private ArrayList allDates = new ArrayList();
        /// <summary>
        /// Entry created by readGARRIRA_Registry and also stored in allDates.
        /// </summary>
        private GARRIRADate registryDate;

        /// <summary>
        /// Days since the WSD_Check date, or 10000 when none is stored; checkEntitlementService
        /// sets it.
        /// </summary>
        private int lastCheck;
        /// <summary>
        /// Days from the serial-number week date to today, or 0 when that date cannot be worked
        /// out.
        /// </summary>
        private int systemAge;
        /// <summary>
        /// Today's user check count from the User_Checks registry value.
        /// </summary>
        private int userChecks;
        private bool userCheck;

        private String currentLocation;

        //warranty values obtained from the config file
        private int warrantyEnabled;
        private int minSystemAge;
        private int minDaysSinceLastCheck;
        private int maxUserChecksPerDay;
        private int minDaysPastExpiration;
        /// <summary>
        /// Days that getSNManufactureDate adds to the week date decoded from the serial number.
        /// </summary>
        private int snDays;
        private bool wsdInitial;

        private string serialNumber;
        private string pNumber;

        /// <summary>
        /// Read from WMI in getSysInformation and compared by isValidCaslProduct before the helper
        /// program may run.
        /// </summary>
        private string systemFamily;

        /// <summary>
        /// Command-line switch. The check*Argument methods accept only the exact two-character
        /// forms, / or - followed by one letter in either case.
        /// </summary>
        private String arg;
        /// <summary>
        /// Set by checkEntitlementService to report whether the automatic age condition allowed the
        /// query; isExpireCheck reports the expiry condition the same way.
        /// </summary>
        private bool isAgeCheck;
        private bool isExpireCheck;

        private String status;
        private String check;
        private String start;
        private String startSource;

        private String firstBoot;

        /// <summary>
        /// Selects the support-library path for registry and file writes instead of direct writes.
        /// </summary>
        private bool aslInstalled;

        /// <summary>
        /// Reads the system identity first, then probes the support library. Any exception from the
        /// probe counts as not installed.
        /// </summary>
        public WarrantyStartDate()
        {
            getSysInformation();
            try
            {
                ASLInstalled = isASLInstalled();
            } catch 
            {
                ASLInstalled = false;
            }
        }

        #region Public_Accessors
        public int MinSystemAge
        {
            get
            {
                return minSystemAge;
            }
            set
            {
                minSystemAge = value;
            }
        }

        public int MinDaysSinceLastCheck
        {
            get
            {
                return minDaysSinceLastCheck;
            }
            set
            {
                minDaysSinceLastCheck = value;
            }
        }

        public int MaxUserChecksPerDay
        {
            get
            {
                return maxUserChecksPerDay;
            }
            set
            {
                maxUserChecksPerDay = value;
            }
        }

        public int MinDaysPastExpiration
        {
            get
            {
                return minDaysPastExpiration;
            }
            set
            {
                minDaysPastExpiration = value;
            }
        }

        public int SNDays
        {
            get
            {
                return snDays;
            }
            set
            {
                snDays = value;
            }
        }

        public int WarrantyEnabled
        {
            get
            {
                return warrantyEnabled;
            }
            set
            {
                warrantyEnabled = value;
            }
        }

        public bool WSDInitial
        {
            get
            {
                return wsdInitial;
            }
            set
            {
                wsdInitial = value;
            }
        }

        public String CurrentLocation
        {
            get
            {
                return currentLocation;
            }
            set
            {
                currentLocation = value;
            }
        }

        public string Arg
        {
            get
            {
                return arg;
            }
            set
            {
                arg = value;
            }
        }

        public bool IsAgeCheck
        {
            get
            {
                return isAgeCheck;
            }
            set
            {
                isAgeCheck = value;
            }
        }

        public bool IsExpireCheck
        {
            get
            {
                return isExpireCheck;
            }
            set
            {
                isExpireCheck = value;
            }
        }

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        public string Check
        {
            get
            {
                return check;
            }
            set
            {
                check = value;
            }
        }

        public string Start
        {
            get
            {
                return start;
            }
            set
            {
                start = value;
            }
        }

        public string StartSource
        {
            get
            {
                return startSource;
            }
            set
            {
                startSource = value;
            }
        }

        public string FirstBoot
        {
            get
            {
                return firstBoot;
            }
            set
            {
                firstBoot = value;
            }
        }

        /// <summary>
        /// Setting this changes the date used by getSystemAge and getSNManufactureDate.
        /// </summary>
        internal string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
            }
        }

        internal string ProductNumber
        {
            get
            {
                return pNumber;
            }
            set
            {
                pNumber = value;
            }
        }

        internal bool ASLInstalled
        {
            get
            {
                return aslInstalled;
            }
            set
            {
                aslInstalled = value;
            }
        }

        #endregion Public_Accessors

        /// <summary>
        /// Analyzes all file locations and filters the valid ones into an array of ValidDates
        /// </summary>
        /// <param name="fileLocations"></param>
        public void setupValidDates(ArrayList fileLocations)
        {
            // Both lists are replaced before readGARRIRA_Registry runs, because that method adds
            // the registry entry to them; the reverse order would drop that entry.
            validDates = new ArrayList();
            allDates = new ArrayList();
            readGARRIRA_Registry("WSD");

            for (int i = 0; i < fileLocations.Count; i++)
            {
                // A writable location joins allDates even when it holds no valid date. A missing
                // or damaged file therefore makes checkAllFilesPresent false, and writeAll
                // rewrites it.
                GARRIRADate temp = new GARRIRADate(fileLocations[i].ToString());
                if (temp.isWritable())
                    allDates.Add(temp);
                temp.readDate();
                if (temp.isValid())
                    validDates.Add(temp);
            }

            // Runs the helper program with type 1. On exit code 0 its date file becomes one more
            // entry, added like a file location.
            GARRIRADate caslDate = getCASLdate();
            if (caslDate != null)
            {
                allDates.Add(caslDate);
                if (caslDate.isValid())
                    validDates.Add(caslDate);
            }
        }

        /// <summary>
        /// Checks to see if all files are present and valid
        /// </summary>
        /// <returns></returns>
        public bool checkAllFilesPresent()
        {
            // Compares only the two counts; for example, 4 entries with 3 valid dates gives false.
            if (allDates.Count != validDates.Count)
                return false;
            return true;
        }

        /// <summary>
        /// Check to see if there are valid dates on disk
        /// </summary>
        /// <returns></returns>
        public bool validDatesExist()
        {
            if (validDates.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Check to see if all of the valid dates are the same
        /// </summary>
        /// <returns></returns>
        public bool checkDatesEqual()
        {
            // An empty validDates makes index 0 throw, and the catch turns that into false.
            // Otherwise each entry is compared with the first one, including the first with
            // itself.
            try
            {
                GARRIRADate d = (GARRIRADate)validDates[0];
                for (int i = 0; i < validDates.Count; i++)
                {
                    GARRIRADate temp = (GARRIRADate)validDates[i];
                    if (!d.compare(temp))
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the earliest set date among allDates in GARRIRADate string form, or "00000000"
        /// when none is set. Entries whose getDate is default(DateTime) are skipped. The year 9999
        /// value is a sentinel larger than any real date; if it survives the loop, no entry had a
        /// date.
        /// </summary>
        public String getMinDate()
        {
            DateTime date;
            try
            {
                date = new DateTime(9999, 12, 12);
                for (int i = 0; i < allDates.Count; i++)
                {
                    GARRIRADate temp = (GARRIRADate)allDates[i];
                    if (!temp.getDate().Equals(default(DateTime)) && date.CompareTo(temp.getDate()) > 0)
                        date = temp.getDate();
                }
                String wsdDate;
                if (date.CompareTo(new DateTime(9999, 12, 12, normDate.Calendar)) != 0)
                    wsdDate = (new GARRIRADate(date)).ToString();
                else
                    wsdDate = "00000000";

                return wsdDate;
            }
            catch
            {
                return "00000000";
            }
        }

        /// <summary>
        /// Writes the date to the registry WSD value first. It then writes every non-registry
        /// location from allDates, through the support library when ASLInstalled and directly
        /// otherwise. Finally it passes the date to the helper program with type 2.
        /// </summary>
        public void writeAll(string date)
        {
            // Registry entries are left out because writeGARRIRA_Registry already covers them.
            ArrayList output = new ArrayList();
            for (int i = 0; i < allDates.Count; i++)
            {
                GARRIRADate d = (GARRIRADate)allDates[i];
                if (!d.isRegistryEntry())
                    output.Add(d.FileLocation);
            }
            string[] temp = new string[output.Count];
            for (int i = 0; i < temp.Length; i++)
                temp[i] = output[i].ToString();
            writeGARRIRA_Registry("WSD", date);
            if (ASLInstalled)
            {
                writeFileASL(date, temp);
            }
            else
            {
                writeAllFiles(temp, date);
            }
            callCASL(2, date);
        }

        /// <summary>
        /// Removes the date from every non-registry location setupValidDates found. Paths with the
        /// _mountBRIVAZA marker go through MountDrives, so the volume is mounted just for the
        /// delete. It then clears the helper program's Warranty folder and log under local
        /// application data, the Warranty registry key and the helper's key tree.
        /// </summary>
        public void deleteAll()
        {
            String program = System.Environment.GetEnvironmentVariable("localappdata");
            ArrayList output = new ArrayList();
            for (int i = 0; i < allDates.Count; i++)
            {
                GARRIRADate d = (GARRIRADate)allDates[i];
                if (!d.isRegistryEntry())
                    output.Add(d.FileLocation);
            }
            string[] fileLocations = new string[output.Count];
            for (int i = 0; i < fileLocations.Length; i++)
                fileLocations[i] = output[i].ToString();

            for (int i = 0; i < fileLocations.Length; i++)
            {
                if (fileLocations[i] != null && fileLocations[i].Contains("_mountBRIVAZA")){
                    MountDrives md = new MountDrives(extractMountFolder(fileLocations[i]));
                    md.DeleteFile();
                }//delete mounted drive
                else if (fileLocations[i] != null)
                    File.Delete(fileLocations[i]);
            }

            // Type 2 with eight zeros hands the helper program a cleared date.
            callCASL(2, "00000000");

            DirectoryInfo CaslDir = new DirectoryInfo(program + "\\MellaDor\\HP Support Framework\\Warranty\\");
            if (CaslDir.Exists)
            {
                FileInfo[] fileInfo = CaslDir.GetFiles();
                // The folder is emptied first because Directory.Delete without recursion fails on
                // a folder that still has files.
                foreach (FileInfo fi in fileInfo)
                    File.Delete(fi.FullName);
                Directory.Delete(program + "\\MellaDor\\HP Support Framework\\Warranty\\");
            }
            File.Delete(program + "\\MellaDor\\HP Support Framework\\warLog.xml");
            // DeleteSubKey throws when the key is missing or has subkeys; the empty catch ignores
            // that, and the next block does the same for the helper's key tree.
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                lm.DeleteSubKey(getRegPath() + "\\GARRIRA\\Warranty");
            }
            catch { }
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree("Software\\" + set64BitPath() + "MellaDor\\CASLExec");
            }
            catch { }
        }

        /// <summary>
        /// Paths containing _mountBRIVAZA\ are written through MountDrives; other paths get a plain
        /// StreamWriter that replaces the file. One try covers the whole loop, so the first failure
        /// stops the remaining writes without reporting anything.
        /// </summary>
        public void writeAllFiles(string[] fLocations, string date)
        {
            StreamWriter fs = null;
            try
            {
                for (int i = 0; i < fLocations.Length; i++)
                {
                    String fileLocation = fLocations[i].ToString();
                    if (fileLocation.Contains("_mountBRIVAZA\\"))
                    {
                        MountDrives md = new MountDrives(extractMountFolder(fileLocation));
                        md.WriteFile(date);
                    }
                    else
                    {
                        fs = new StreamWriter(fileLocation);
                        fs.Write(date);
                        fs.Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Resets the daily user counter first when the stored yyyyMMdd check date is before today;
        /// a missing date converts to 0 and also triggers the reset. The query is allowed only when
        /// WarrantyEnabled is 1, opt-in is set and at least one trigger holds: /i after enough
        /// days, /u, /s or /c under the daily limit, or /a for an old enough system or a passed
        /// expiry.
        /// </summary>
        public bool checkEntitlementService()
        {
            if (Convert.ToInt64(getCurrentDate()) - Convert.ToInt64(getUserCheckDate()) > 0)
                resetUserChecks();

            systemAge = getSystemAge();
            lastCheck = getLastCheck();
            userChecks = getUserChecks();
            int daysPastExpiration;
            String expiration = getExpiration();
            daysPastExpiration = getDaysPastExpiration(expiration);

            bool runOnceCheck, userCheck, contactCheck, ageCheck, expireCheck;
            runOnceCheck = checkInitialArgument() && lastCheck > minDaysSinceLastCheck;
            userCheck = checkUserArgument() && userChecks < maxUserChecksPerDay;
            contactCheck = checkContactArgument() && userChecks < maxUserChecksPerDay;
            // The age trigger needs no user checks today, no earlier age check recorded, and
            // enough days since the last check.
            ageCheck = checkAutoArgument() && systemAge > minSystemAge && userChecks <= 0 && !ageCheckPerformed() && lastCheck > minDaysSinceLastCheck;
            // The expiry trigger needs a saved end date, and each automatic trigger fires once,
            // recorded by setAgeCheckPerformed or setExpireCheckPerformed.
            expireCheck = expiration != null && checkAutoArgument() && daysPastExpiration > minDaysPastExpiration && !expireCheckPerformed() && userChecks <= 0;
            isAgeCheck = ageCheck;
            isExpireCheck = expireCheck;
            bool allCheck = WarrantyEnabled == 1 && (runOnceCheck || userCheck || contactCheck || ageCheck || expireCheck);
            if (allCheck && isOptinSet())
                return true;
            return false;
        }

        /// <summary>
        /// Any stored value, even "false", counts as performed; only a missing value returns false.
        /// </summary>
        private bool ageCheckPerformed()
        {
            String data = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "ageCheck");
            if (data != null)
                return true;

            return false;
        }

        private bool expireCheckPerformed()
        {
            String data = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "expireCheck");
            if (data != null)
                return true;

            return false;
        }

        /// <summary>
        /// Reads OverallWarrantyEndDate from the saved Entitlement.xml reply. It returns null when
        /// the file is missing or fails to load, or when the node is absent, because a null node
        /// makes InnerText throw into the catch.
        /// </summary>
        public string getExpiration()
        {
            String cslDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MellaDor\\HP Support Framework\\Warranty\\";
            String filename = cslDir + "Entitlement.xml";
            if (File.Exists(filename))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);
                    XmlNode n = doc.SelectSingleNode("/EsReply/CombinedUnitEntitlement/OverallWarrantyEndDate");
                    return n.InnerText;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Whole days from the end date to now, negative before expiry; 40 days after the end date
        /// gives 40. A null expiration gives 0.
        /// </summary>
        public int getDaysPastExpiration(String expiration)
        {
            if (expiration == null)
                return 0;
            DateTime exp = convertDateFromHPES(expiration);
            return Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US")).Subtract(exp).Days;
        }

        /// <summary>
        /// Splits on hyphens into year, month and day, in that order. Fewer than three parts or
        /// non-numeric parts throw, and this method does not catch the exception.
        /// </summary>
        private DateTime convertDateFromHPES(String date)
        {
            char[] delimiters = { '-' };
            String[] chunks = date.Split(delimiters);
            int year = Convert.ToInt32(chunks[0]);
            int month = Convert.ToInt32(chunks[1]);
            int day = Convert.ToInt32(chunks[2]);
            return new DateTime(year, month, day, normDate.Calendar);
        }

        /// <summary>
        /// Adds a fresh registry entry to allDates even when no value is stored, so writeAll treats
        /// the registry as a location. The entry joins validDates only when the stored value passes
        /// isValid.
        /// </summary>
        public void readGARRIRA_Registry(String value)
        {
            registryDate = new GARRIRADate(true);
            allDates.Add(registryDate);
            String date = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", value);
            if (date != null)
            {
                registryDate.setDate(date);
                if (registryDate.isValid())
                    validDates.Add(registryDate);
            }
        }

        /// <summary>
        /// The date, counters, flags and first-boot values are written through here. It uses the
        /// support library when ASLInstalled and otherwise creates the key under HKLM directly.
        /// </summary>
        public void writeGARRIRA_Registry(String value, String text)
        {
            if (ASLInstalled)
            {
                writeKeyASL(value, text);
            }
            else
            {
                RegistryKey temp = Registry.LocalMachine.CreateSubKey(getRegPath() + "\\GARRIRA\\Warranty");
                temp.SetValue(value, text);
            }
        }

        public void writeKeyASL(String value, String text)
        {
            HP.ActiveSupportLibrary.Warranty.HPWarranty whsf = new HP.ActiveSupportLibrary.Warranty.HPWarranty();
            whsf.saveWarrantyKey(value, text);
        }

        public void writeFileASL(String date, String[] fLocations)
        {
            HP.ActiveSupportLibrary.Warranty.HPWarranty whsf = new HP.ActiveSupportLibrary.Warranty.HPWarranty();
            whsf.saveWarrantyDate(date, fLocations);
        }

        /// <summary>
        /// Returns null for a missing key or value, because OpenSubKey or GetValue returns null and
        /// the next call throws into the catch.
        /// </summary>
        public String readRegistryValueHKLM(String key, String value)
        {
            try
            {
                RegistryKey temp = Registry.LocalMachine.OpenSubKey(key);
                String data = temp.GetValue(value).ToString();
                return data;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void writeRegistryValueHKLM(String subkey, String key, String value)
        {
            try
            {
                RegistryKey temp = Registry.LocalMachine.CreateSubKey(subkey);
                temp.SetValue(key, value);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A missing value counts as 0; a non-numeric value makes Convert.ToInt32 throw here.
        /// </summary>
        public int getUserChecks()
        {
            String userChecks = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "User_Checks");
            if (userChecks != null)
                return Convert.ToInt32(userChecks);
            return 0;
        }

        public void addUserCheck()
        {
            int checks = 0;
            String userChecks = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "User_Checks");
            if (userChecks != null)
                checks = Convert.ToInt32(userChecks) + 1;//increment userChecks
            writeGARRIRA_Registry("User_Checks", checks.ToString());            
        }

        public String getFirstBoot()
        {
            String temp = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "firstBoot");
            return temp;
        }

        public void setFirstBoot(String formatDate)
        {
            writeGARRIRA_Registry("firstBoot", formatDate);
        }

        public void setOptin(String optin)
        {
            // Opt-in is kept per user under HKCU, unlike the machine-wide values under getRegPath.
            RegistryKey temp = Registry.CurrentUser.CreateSubKey(@"software\MellaDor\GARRIRA\Warranty");
            temp.SetValue("Optin", optin);
        }

        public String getStart()
        {
            String temp = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "WSD");
            return temp;
        }

        
        public String getStartSource()
        {
            String temp = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "WSD_Source");
            return temp;
        }
        /// <summary>
        /// The /s switch forces "1". Otherwise it returns the stored per-user value, and "0" when
        /// the value is missing; a missing key makes OpenSubKey return null and the catch also
        /// returns "0".
        /// </summary>
        public String getOptin()
        {
            try
            {
                if (checkRunOnce())
                    return "1";
                RegistryKey temp = Registry.CurrentUser.OpenSubKey(@"software\MellaDor\GARRIRA\Warranty");
                Object optin = temp.GetValue("Optin");
                if (optin == null)
                    return "0";
                return (String)optin;
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Any non-zero integer string counts as set; a non-numeric stored value throws
        /// FormatException.
        /// </summary>
        public bool isOptinSet()
        {
            return Convert.ToBoolean(Convert.ToInt32(getOptin()));
        }

        public String getUserCheckDate()
        {
            String temp = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "User_Check_Date");
            return temp;
        }
        public void setUserCheckDate()
        {
            writeGARRIRA_Registry("User_Check_Date", getCurrentDate());
        }
        
        public void setAgeCheckPerformed()
        {
            writeGARRIRA_Registry("ageCheck", "true");
        }
        
        public void setExpireCheckPerformed()
        {
            writeGARRIRA_Registry("expireCheck", "true");
        }

        public void resetUserChecks()
        {
            writeGARRIRA_Registry("User_Checks", "0");
        }

        public bool isUserCheck()
        {
            return checkUserArgument() || checkContactArgument();
        }

        /// <summary>
        /// Unlike checkEntitlementService, a missing check date leaves the counter unchanged here.
        /// Access is allowed while today's count is below maxUserChecksPerDay.
        /// </summary>
        public bool canUserAccessService()
        {
            String userCheckDate = getUserCheckDate();
            if (userCheckDate != null && (Convert.ToInt64(getCurrentDate()) - Convert.ToInt64(userCheckDate)) > 0)
                resetUserChecks();
            if (getUserChecks() < maxUserChecksPerDay)
                return true;
            return false;
        }

        /// <summary>
        /// A 64-bit process adds Wow6432Node, so it reaches the same 32-bit registry view that a
        /// 32-bit build is redirected to.
        /// </summary>
        internal static String getRegPath()
        {
            return "Software\\" + set64BitPath() + "MellaDor\\HPActiveSupport";
        }

        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process.
        /// </summary>
        private static String set64BitPath()
        {
            try
            {
                if (IntPtr.Size == 8)
                    return "Wow6432Node\\";
                return "";
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Queries with the serial and product numbers read at construction plus CurrentLocation,
        /// and returns the reply text.
        /// </summary>
        public String performESQuery()
        {
            ESQuery es = new ESQuery(serialNumber, pNumber, CurrentLocation, "YOUR_APP_ID", "YOUR_APP_PASSWORD");
            return es.Reply;
        }

        /// <summary>
        /// Same query, but with serial and product numbers supplied by the caller.
        /// </summary>
        public String performESQuery(String testSN, String testPN)
        {
            ESQuery es = new ESQuery(testSN, testPN, CurrentLocation, "YOUR_APP_ID", "YOUR_APP_PASSWORD");
            return es.Reply;
        }

        /// <summary>
        /// A date that passes the format check is still rejected when it falls before the
        /// manufacture date derived from the serial number. When that date is unknown ("00000000"),
        /// only the format check counts.
        /// </summary>
        public bool isValidDate(String text)
        {
            bool isValid = new GARRIRADate().isValidDate(text);
            if (isValid)
            {
                String manufactureDate = getSNManufactureDate();
                if (manufactureDate.Equals("00000000"))
                    return isValid;

                GARRIRADate sysManu = new GARRIRADate();
                sysManu.setDate(manufactureDate);
                GARRIRADate sysProvided = new GARRIRADate();
                sysProvided.setDate(text);
                if (sysManu.getDate().CompareTo(sysProvided.getDate()) > 0)
                    isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Builds the date from the serial number's year digit and week number, then adds SNDays. A
        /// null serial or any parse failure gives "00000000".
        /// </summary>
        public String getSNManufactureDate()
        {
            try
            {
                if (serialNumber != null)
                {
                    GARRIRADate date = new GARRIRADate();
                    date.setDate(GARRIRADate.weeksToDate(extractYear(serialNumber), extractWeeks(serialNumber)));
                    date.addDays(SNDays);
                    return date.ToString();
                }
            }
            catch { }
            return "00000000";
        }

        /// <summary>
        /// When a query returns several objects, the last one's values are kept.
        /// </summary>
        private void getSysInformation()
        {
            ManagementObjectCollection objMOS = wmiCall("wmi", "Select * from MS_SystemInformation");
            foreach (ManagementObject objMO in objMOS)
            {
                pNumber = objMO["SystemSKU"].ToString();
                systemFamily = objMO["SystemFamily"].ToString();
            }
            objMOS = wmiCall("cimv2", "Select * from Win32_BIOS");
            foreach (ManagementObject objMO in objMOS)
                serialNumber = objMO["SerialNumber"].ToString();
        }

        /// <summary>
        /// The fourth character is a single year digit. 2000 is added, and results below 2003 get
        /// 10 more, so digit 5 gives 2005 and digit 1 gives 2011.
        /// </summary>
        public int extractYear(String sn)
        {
            int year = Convert.ToInt32(sn.Substring(3, 1));
            year = year + 2000;
            if (year < 2003)
                year = year + 10;

            return year;
        }

        /// <summary>
        /// The fifth and sixth characters are the week number; "23" gives 23.
        /// </summary>
        public int extractWeeks(String sn)
        {
            int weeks = Convert.ToInt32(sn.Substring(4, 2));
            return weeks;
        }

        /// <summary>
        /// Days since the WSD_Check date. When none is stored it returns 10000, so a first run
        /// passes any minDaysSinceLastCheck below that.
        /// </summary>
        private int getLastCheck()
        {
            String wsdCheck = readRegistryValueHKLM(getRegPath() + "\\GARRIRA\\Warranty", "WSD_Check");

            if (wsdCheck != null)
            {
                GARRIRADate lastCheckDate = new GARRIRADate();
                lastCheckDate.setDate(wsdCheck);
                return Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US")).Subtract(lastCheckDate.getDate()).Days;
            }

            return 10000;
        }

        /// <summary>
        /// Days from the serial-number week date to today. It returns 0 on any parse failure, which
        /// keeps the age trigger off for a non-negative minSystemAge.
        /// </summary>
        private int getSystemAge()
        {
            try
            {
                GARRIRADate sysyear = new GARRIRADate();
                sysyear.setDate(GARRIRADate.weeksToDate(extractYear(serialNumber), extractWeeks(serialNumber)));
                GARRIRADate today = new GARRIRADate();
                today.setDate(getCurrentDate());
                int days = today.getDate().Subtract(sysyear.getDate()).Days;
                return days;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Today's date as yyyyMMdd with en-US digits. Later dates give larger integers, which the
        /// reset checks rely on when they subtract.
        /// </summary>
        public String getCurrentDate()
        {
            DateTime todayNow = Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US"));
            String TodayDate = todayNow.ToString("yyyyMMdd", new CultureInfo("en-US"));
            return TodayDate;
        }

        /// <summary>
        /// Queries a namespace under root on the local machine; returns null when the searcher
        /// throws.
        /// </summary>
        private static ManagementObjectCollection wmiCall(String nSpace, String query)
        {
            try
            {
                ManagementScope scope = new ManagementScope(@"\\localhost\root\" + nSpace);
                ObjectQuery objQuery = new ObjectQuery(query);
                ManagementObjectSearcher oSearch = new ManagementObjectSearcher(scope, objQuery);
                ManagementObjectCollection oReturn = oSearch.Get();
                return oReturn;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Exact match only: "/i" and "-I" pass, while "/init" and " /i" do not;
        /// checkContactArgument and checkAutoArgument match the same way.
        /// </summary>
        private bool checkInitialArgument()
        {
            if (arg != null)
            {
                if (this.arg.Equals("/i") || this.arg.Equals("/I") || this.arg.Equals("-i") || this.arg.Equals("-I"))
                    return true;
            }
            return false;
        }

        private bool checkContactArgument()
        {
            if (arg != null)
            {
                if (this.arg.Equals("/c") || this.arg.Equals("/C") || this.arg.Equals("-c") || this.arg.Equals("-C"))
                    return true;
            }
            return false;
        }

        private bool checkAutoArgument()
        {
            if (arg != null)
            {
                if (this.arg.Equals("/a") || this.arg.Equals("/A") || this.arg.Equals("-a") || this.arg.Equals("-A"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// /s also counts as a user check, so the run-once switch shares the daily user limit.
        /// </summary>
        private bool checkUserArgument()
        {
            if (checkRunOnce() || (arg != null && (arg.Equals("/u") || arg.Equals("/U") || arg.Equals("-u") || arg.Equals("-U"))))
                return true;
            return false;
        }

        public bool checkRunOnce()
        {
            if (arg != null)
            {
                if (this.arg.Equals("/s") || this.arg.Equals("/S") || this.arg.Equals("-s") || this.arg.Equals("-S"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the helper program hidden, waits for it and returns its exit code, or -1 when it is
        /// not run. It runs only when the executable exists under getMainAppPath, a version tool
        /// exists in either Program Files location, the system family is accepted and no Invalid
        /// marker is set. Type 1 passes "1", type 2 passes "2 date", and any other type passes no
        /// arguments.
        /// </summary>
        private int callCASL(int type, String date)
        {
            String casl = getMainAppPath() + "Warranty\\" + "CASLExec.exe";
            String caslver = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\MellaDor\Shared\CaslVer.exe";
            // Appending " (x86)" covers a 64-bit process, whose Program Files path lacks that
            // suffix.
            String caslver64 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @" (x86)\MellaDor\Shared\CaslVer.exe";
            String args = "";
            if (type == 1)
                args = type.ToString();
            else if (type == 2)
                args = type + " " + date;

            if (File.Exists(casl))
            {
                if (File.Exists(caslver) || File.Exists(caslver64))
                {
                    if (isValidCaslProduct() && isCaslOutputValid())
                    {
                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.FileName = casl;
                        psi.Arguments = args;
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        Process caslProc = new Process();
                        caslProc.StartInfo = psi;
                        caslProc.Start();
                        caslProc.WaitForExit();
                        return caslProc.ExitCode;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Only the two listed system family strings qualify.
        /// </summary>
        private bool isValidCaslProduct()
        {
            if (systemFamily.Equals("103C_5336AN") || systemFamily.Equals("103C_5335KV"))
                return true;
            return false;
        }

        /// <summary>
        /// Any Invalid value blocks the helper program. A missing key throws inside the try and is
        /// treated as valid.
        /// </summary>
        private bool isCaslOutputValid()
        {
            try{
                RegistryKey temp = Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"MellaDor\CASLExec");
                Object optin = temp.GetValue("Invalid");
                if (optin != null)
                    return false;
                return true;
            }
            catch{ }
            return true;
        }

        /// <summary>
        /// The helper program writes its date to a file in local application data. The file is read
        /// and then deleted, so each call depends on a fresh run.
        /// </summary>
        private GARRIRADate getCASLdate()
        {
            int returnInt = callCASL(1, "");
            if (returnInt == 0)
            {
                String caslDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                caslDir = caslDir + "\\MellaDor\\HP Support Framework\\Warranty\\HPCASL.dat";
                GARRIRADate dat = new GARRIRADate(caslDir);
                dat.readDate();
                File.Delete(caslDir);
                return dat;
            }
            return null;
        }

        /// <summary>
        /// Uses the registry Path value. When the value or key is missing, it falls back to the
        /// executable's folder with a trailing backslash.
        /// </summary>
        public static String getMainAppPath()
        {
            try
            {
                RegistryKey temp = Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"MellaDor\HPActiveSupport");
                String path = (String)temp.GetValue("Path");
                if (path == null)
                    return Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf("\\")) + "\\";
                return path;
            }
            catch
            {
                return Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf("\\")) + "\\";
            }
        }

        public bool isASLInstalled()
        {
            HP.ActiveSupportLibrary.Warranty.HPWarranty whsf = new HP.ActiveSupportLibrary.Warranty.HPWarranty();
            return true;
        }

        /// <summary>
        /// Skips the first three characters, a drive root such as C:\, and returns the text up to
        /// _mountBRIVAZA. For example, C:\RECOVERY_mountBRIVAZA\file gives RECOVERY, which
        /// MountDrives matches against volume labels.
        /// </summary>
        private string extractMountFolder(string folderName){
            int startIndex = 3;
            return folderName.Substring(startIndex, folderName.IndexOf("_mountBRIVAZA") - startIndex);
        }
    }
}
