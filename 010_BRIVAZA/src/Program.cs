/*
 * Command-line entry point that works out and records a computer's warranty start date. Main
 * creates a Warranty folder under local application data and parses the arguments into the shared
 * WarrantyStartDate object. It loads settings from the configurator or, failing that, from
 * defaults plus an ini file, then hands over the list of date files. An argument then picks test
 * mode, reset, or the normal run, which reconciles the stored dates, may query the entitlement
 * service, and appends a record to an XML log. The static fields carry state between these steps,
 * so setArgs must run before the config loaders, and both before setupValidDates.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Net;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;
using Configurator;
using PririVio;
using HP.ActiveSupportLibrary.Warranty;

namespace BRIVAZA
{
    static class Program
    {
        /// <summary>
        /// Shared by every method here; Main creates it before calling any of them.
        /// </summary>
        private static WarrantyStartDate warranty;
        /// <summary>
        /// In-memory log text built up by addToLog.
        /// </summary>
        public static string logVar = "";
        /// <summary>
        /// Date file paths in order: configured backup locations first, the main date file last,
        /// and setupValidDates receives them in that order.
        /// </summary>
        private static ArrayList fileLocations = new ArrayList();
        /// <summary>
        /// Folder path ending in a backslash; it stays "" until Main sets it, so a failure before
        /// that point writes the error log relative to the working directory.
        /// </summary>
        private static string path = "";
        /// <summary>
        /// Set whenever Status or Check is assigned in the normal run, so writeLog adds an entry
        /// only on those runs.
        /// </summary>
        private static bool writeLogVar = false;
        /// <summary>
        /// True once a "/country:" argument is seen; it stops the config loaders from replacing
        /// CurrentLocation and turns off test mode.
        /// </summary>
        private static bool countryArgSet = false;


        //main
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                string folder = Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData);

                path = folder + "\\MellaDor\\HP Support Framework\\Warranty\\";
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(path);

                string fileStart = path + "HP_WSD.dat";

                // Only appends to logVar; nothing is written to disk here.
                addToLog("Created warranty Directory");
                //Initialize warranty object
                //************************************************
                warranty = new WarrantyStartDate();
                // Must run before the config loaders, which read countryArgSet.
                setArgs(args);
                //************************************************

                //load configurator properties
                //************************************************
                try
                {
                    // Any exception here, including a non-numeric setting, falls back to the
                    // defaults; backup paths that were already added stay in the list.
                    loadConfigProperties();
                    addToLog("Loaded ASL config properties");
                }
                catch (Exception e)
                {
                    loadDefaultConfigProperties();
                    addToLog("Loaded Default config properties");
                }

                //Add location of warranty.dat
                fileLocations.Add(fileStart);
                //Set possible valid dates
                warranty.setupValidDates(fileLocations);
                //************************************************

                //if test
                //**************************************************
                if (args.Length > 2 && testCustomNums(args[0]))
                {
                    // With "/t serial product", the given numbers are used for the query, and Arg
                    // becomes "-u", which leads into the normal run below.
                    warranty.SerialNumber = args[1];
                    warranty.ProductNumber = args[2];
                    warranty.Arg = "-u";
                }

                // Test mode needs "/f" plus a file path as the second argument; a country argument
                // turns it off.
                if (test() && args.Length > 1 && !countryArgSet)
                {
                    addToLog("Begin test mode");
                    // Each line of this file holds a serial number and a product number separated
                    // by one space.
                    string testFilePath = args[1];
                    ArrayList testSNs = readTestSNs(testFilePath);
                    ArrayList results = testEWS(testSNs);
                    // Results go to a fixed file; no warranty log record is written on this path.
                    writeTestResults(results);
                    addToLog("Successfully wrote test results");
                }

                //Reset BRIVAZA
                //***************************************************
                else if (reset())
                {
                    addToLog("Begin reset");
                    // Deletes every stored start date; the normal run and writeLog are skipped.
                    warranty.deleteAll();
                    addToLog("Successfully reset WSD.");
                }
                else
                {

                    //Primary process
                    //***************************************************
                    if (!warranty.checkDatesEqual() || !warranty.checkAllFilesPresent())
                    {
                        // Reached when the stored copies disagree or one is missing. With no valid
                        // stored date, the start comes from today (the "/i" argument with
                        // WSDInitial on) or from the serial number's manufacture date. Otherwise
                        // the earliest valid stored date is written to every location.
                        if (!warranty.validDatesExist())
                        {
                            // Only the "/i" argument together with WSDInitial may set the start
                            // date to today.
                            if (HPTCS() && warranty.WSDInitial)
                            {
                                addToLog("Begin BRIVAZA initial.");
                                // Today's date still has to pass isValidDate, or the manufacture
                                // date is used instead.
                                if (warranty.isValidDate(warranty.getCurrentDate()))
                                {
                                    addToLog("Setting Born-on date to today.");
                                    setToCurrentDate();
                                    warranty.setFirstBoot(warranty.getCurrentDate());
                                    // StartSource codes in this file: "0" earliest stored date,
                                    // "1" today, "2" serial-number manufacture date, "3"
                                    // entitlement service.
                                    warranty.writeGARRIRA_Registry("WSD_Source", "1");
                                    warranty.StartSource = "1";
                                }
                                else
                                {
                                    addToLog("Born-on date invalid. Set to MFG Date.");
                                    setBySystemMFGDate();
                                }
                            }
                            else
                            {
                                setBySystemMFGDate();
                                if (warranty.getFirstBoot() == null)
                                {
                                    // "Unknown" is stored only when no first-boot value exists
                                    // yet.
                                    warranty.setFirstBoot("Unknown");
                                }
                            }
                        }
                        else
                        {
                            string date = warranty.getMinDate();

                            // getMinDate's result is rewritten to all locations, so the copies
                            // agree on the next run.
                            if (warranty.isValidDate(date))
                            {
                                warranty.writeAll(date);
                                warranty.Start = date;
                                warranty.StartSource = "0";
                            }
                            else
                            {
                                setBySystemMFGDate();
                            }
                        }
                        // Check "4" marks a local reconciliation; the service branch below may
                        // overwrite both values.
                        warranty.Status = "2";
                        warranty.Check = "4";
                        writeLogVar = true;
                    }
                    else
                    {
                        // All copies exist and agree, so the stored values are reused without
                        // writing anything.
                        warranty.Start = warranty.getStart();
                        warranty.StartSource = warranty.getStartSource();
                    }

                    // The service is queried, and Check and Status are recomputed, only when
                    // checkEntitlementService returns true.
                    if (warranty.checkEntitlementService())
                    {
                        string results = null;
                        bool performedService = false;

                        if (warranty.isUserCheck())
                        {
                            // A user check queries only when canUserAccessService allows it;
                            // otherwise results stays null.
                            if (warranty.canUserAccessService())
                            {
                                results = warranty.performESQuery();
                            }
                        }
                        else
                        {
                            results = warranty.performESQuery();
                        }
						// extractDate returns null for null or unusable replies, so a skipped
						// query ends in the failure branches below.
						string date = extractDate(results);
                        if (warranty.isValidDate(date))
                        {
                            //Entitlement service check was successful
                            write(path + "Entitlement.xml", results);
                            // A valid service date overrides any local date: the reply is saved as
                            // Entitlement.xml, the date is written to every location, and source
                            // and Check become "3".
                            warranty.writeAll(date);
                            warranty.writeGARRIRA_Registry("WSD_Source", "3");
                            warranty.writeGARRIRA_Registry("HPEWS_Status", "1");
                            warranty.Check = "3";
                            warranty.Start = date;
                            warranty.StartSource = "3";
                            performedService = true;
                        }
                        else if (warranty.isUserCheck() && warranty.canUserAccessService())
                        {//Entitlement service check failed but user check indicator was present

                            // Recorded only for a user check that was allowed to run; other failed
                            // queries leave HPEWS_Status unchanged.
                            warranty.writeGARRIRA_Registry("HPEWS_Status", "0");

                        }
                        // A non-null reply means the service answered, even without a usable date,
                        // so Check becomes "2" unless the date was applied.
                        if (results != null)
                        {
                            if (!performedService)
                            {
                                warranty.Check = "2";
                            }
                            // Stores today's date as the time of the latest check.
                            warranty.writeGARRIRA_Registry("WSD_Check", warranty.getCurrentDate());

                            if (warranty.isUserCheck())
                            {
                                //Perform User Check
                                //******************************************
                                warranty.addUserCheck();
                                // Counts this user check and stamps its date, which is how later
                                // runs limit checks per day.
                                warranty.setUserCheckDate();
                                //******************************************
                            }
                            else
                            {
                                //Perform Age or Validation Check
                                //******************************************
                                if (warranty.IsAgeCheck)
                                {
                                    // Only the check kinds flagged for this run are marked as
                                    // done.
                                    warranty.setAgeCheckPerformed();
                                }
                                if (warranty.IsExpireCheck)
                                {
                                    warranty.setExpireCheckPerformed();
                                }
                                //******************************************
                            }
                        }
                        else if (isInternetConnected())
                        {
                            // No reply, but a test web request succeeded, gives Check "1"; with no
                            // connection at all, Check is "0".
                            warranty.Check = "1";
                        }
                        else
                        {
                            warranty.Check = "0";

                        }

                        // Status is "2" when no expiration is known, "0" when
                        // getDaysPastExpiration is positive, and "1" otherwise.
                        string expire = warranty.getExpiration();
                        if (expire == null)
                        {
                            warranty.Status = "2";
                        }
                        else
                        {
                            if (warranty.getDaysPastExpiration(expire) > 0)
                            {
                                warranty.Status = "0";
                            }
                            else
                            {
                                warranty.Status = "1";
                            }
                        }
                        writeLogVar = true;
                    }

                    if (warranty.FirstBoot == null)
                    {
                        // Loads the stored first-boot value only when this run did not set one.
                        warranty.FirstBoot = warranty.getFirstBoot();
                    }

                    if (writeLogVar)
                    {
                        // Appends one record to the XML log, only when this run assigned Status or
                        // Check.
                        writeLog(warranty.Status, warranty.Check, warranty.Start, warranty.StartSource, warranty.FirstBoot);
                    }
                }
                //********************************************
            }
            catch (Exception ex)
            {
                // Records the top frame's line number; GetFileLineNumber gives 0 when no debug
                // symbols are available.
                StackTrace st = new StackTrace(ex, true);
                string lineNum = st.GetFrame(0).GetFileLineNumber().ToString();
                // Overwrites the log each time, so only the latest failure is kept; the exit code
                // of -1 marks the failed run.
                File.WriteAllText(path + "BRIVAZALog.log", "Source: " + ex.Source + Environment.NewLine + "Message: " + ex.Message + Environment.NewLine + "Type: " + ex.GetType().ToString() + Environment.NewLine + "Line: " + lineNum);
                Environment.ExitCode = -1;
            }

        }

        /// <summary>
        /// Uses the serial number's manufacture date as the start date without checking it, writes
        /// it to all locations, and records source "2".
        /// </summary>
        private static void setBySystemMFGDate()
        {
            string date = warranty.getSNManufactureDate();
            warranty.writeAll(date);
            warranty.writeGARRIRA_Registry("WSD_Source", "2");
            warranty.Start = date;
            warranty.StartSource = "2";
        }

        /// <summary>
        /// Handles exactly one or two arguments; any other count leaves Arg unset. With two, a
        /// "/country:" argument in either position sets CurrentLocation, and the other argument
        /// becomes Arg only if argValid accepts it. Without a country argument, the first becomes
        /// Arg and the second is ignored here.
        /// </summary>
        public static void setArgs(string[] arguments)
        {
            if (arguments.Length == 2)
            {
                if (arguments[0].ToUpper().Contains("/COUNTRY:"))
                {

                    countryArgSet = true;
                    // Drops the first nine characters, the length of "/country:", so "/COUNTRY:DE"
                    // gives "DE".
                    warranty.CurrentLocation = arguments[0].Substring(9);

                    if (argValid(arguments[1]))
                    {
                        warranty.Arg = arguments[1];
                    }
                    else
                    {
                        // An invalid partner argument is only logged, and Arg stays unset, so
                        // every mode check returns false and the normal run follows.
                        File.WriteAllText(path + "BRIVAZALog.log", "Invalid argument " + arguments[1]);
                    }
                }
                else if (arguments[1].ToUpper().Contains("/COUNTRY:"))
                {
                    countryArgSet = true;
                    warranty.CurrentLocation = arguments[1].Substring(9);

                    if (argValid(arguments[0]))
                    {
                        warranty.Arg = arguments[0];
                    }
                    else
                    {
                        File.WriteAllText(path + "BRIVAZALog.log", "Invalid argument " + arguments[0]);
                    }
                }
                else
                {
                    // The second argument stays in args, where Main reads it as the test file path
                    // in "/f" mode.
                    warranty.Arg = arguments[0];
                }
            }
            else if (arguments.Length == 1)
            {
                warranty.Arg = arguments[0];
            }

        }

        /// <summary>
        /// Case-insensitive match against the i, c, r, f, u, s and t switches, each with "/" or
        /// "-".
        /// </summary>
        public static bool argValid(string arg)
        {
            arg = arg.ToLower();
            if (arg.Equals("/i") || arg.Equals("-i") || arg.Equals("/c") || arg.Equals("-c") || arg.Equals("/r") || arg.Equals("-r") || arg.Equals("/f") || arg.Equals("-f") || arg.Equals("/u") || arg.Equals("-u") || arg.Equals("-s") || arg.Equals("/s")
                || arg.Equals("-t") || arg.Equals("/t"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for "/i" or "-i" in either case, which enables the path that may set the start date
        /// to today; the match is exact, so surrounding spaces fail.
        /// </summary>
        public static bool HPTCS()
        {
            switch (warranty.Arg)
            {
                case "/i":
                    return true;
                case "/I":
                    return true;
                case "-i":
                    return true;
                case "-I":
                    return true;
                default:
                    return false;
            }
        }

        //Method determines if reset argument is present
        //*************************************************************
        public static bool reset()
        {
            // Same exact-match rule as HPTCS, for the r switch.
            switch (warranty.Arg)
            {
                case "/r":
                    return true;
                case "/R":
                    return true;
                case "-r":
                    return true;
                case "-R":
                    return true;
                default:
                    return false;
            }
        }

        //Method determines if test argument is present
        //*************************************************************
        public static bool test()
        {

            // Same exact-match rule, for the f switch; Main also needs a file path argument before
            // entering test mode.
            switch (warranty.Arg)
            {
                case "/f":
                    return true;
                case "/F":
                    return true;
                case "-f":
                    return true;
                case "-F":
                    return true;
                default:
                    return false;

            }
        }

        //Method determines if custom serial and product numbers are given
        //*************************************************************
        public static bool testCustomNums(string arg)
        {
            // Checks the raw first argument rather than Arg, because setArgs stores nothing when
            // there are three arguments.
            switch (arg)
            {
                case "/t":
                    return true;
                case "/T":
                    return true;
                case "-t":
                    return true;
                case "-T":
                    return true;
                default:
                    return false;

            }
            
        }

        /// <summary>
        /// Writes today's date to all locations and uses it as both start and first boot; the
        /// caller sets StartSource.
        /// </summary>
        public static void setToCurrentDate()
        {
            String date = warranty.getCurrentDate();

            warranty.writeAll(date);
            warranty.Start = date;
            warranty.FirstBoot = date;

        }

        /* Method writes the given text to the given fileLocation
         * @param fileLocation: The location of the file to wrriten, including
         *                      filename.
         * @param text: The text to write to the file.
         * Postcondition: Contents of file are overwritten! All text in file is
         *                 lost.
         * ***************************************************************/
        public static void write(String fileLocation, String text)
        {
            // Overwrites the file, then polls File.Exists until it is true or the Seconds part of
            // the elapsed time passes 5. All errors are swallowed, so the caller gets no sign of
            // failure.
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(fileLocation);
                sw.Write(text);
                sw.Close();
                DateTime present = Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US"));

                while (!File.Exists(fileLocation))
                {
                    if (Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US")).Subtract(present).Seconds > 5)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Covers the case where Write throws before the Close inside the try; closing
                // twice has no further effect.
                if (sw != null) sw.Close();
            }
        }



        /// <summary>
        /// Reads the overall warranty start date from an entitlement reply. Removing the hyphens
        /// turns "YYYY-MM-DD" into the eight-digit yyyyMMdd form that the date checks expect. Null
        /// input, malformed XML or a missing node all return null.
        /// </summary>
        private static string extractDate(string xmlData)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched.
                doc.XmlResolver = null;
                doc.Load(new StringReader(xmlData));
                XmlNode node = doc.SelectSingleNode("/EsReply/CombinedUnitEntitlement/OverallWarrantyStartDate");
                string date = node.InnerText.Replace("-", "");
                return date;
            }
            catch
            {
                return null;
            }
        }

        /* Method is called when no config file is present.U
         * */
        private static void loadDefaultConfigProperties()
        {
            // A country from the command line takes priority over the one derived from the user's
            // region.
            if (!countryArgSet)
            {
                warranty.CurrentLocation = BindCountries();
            }

            // Defaults apply when BRIVAZA.ini is missing or lacks a key; MaxUserChecksPerDay has
            // no ini key.
            warranty.MinDaysSinceLastCheck = 1;
            warranty.MaxUserChecksPerDay = 1;
            warranty.MinSystemAge = 0;
            warranty.MinDaysPastExpiration = 90;
            warranty.WarrantyEnabled = 0;
            warranty.SNDays = 0;
            warranty.WSDInitial = false;

            // A read or parse error stops reading at that line; keys read before it keep their
            // values.
            try
            {
                string tempLine;
                TextReader reader = new StreamReader(WarrantyStartDate.getMainAppPath() + "BRIVAZA.ini");
                while ((tempLine = reader.ReadLine()) != null)
                {
                    // Each key must start its line, and the Substring offset equals the key's
                    // length: "MinExpiration=" is 14 characters, so "MinExpiration=90" gives 90.
                    if (tempLine.IndexOf("Button=") == 0)
                    {
                        warranty.WarrantyEnabled = Convert.ToInt32(tempLine.Substring(7));
                    }
                    else if (tempLine.IndexOf("SNMfgDate=") == 0)
                    {
                        warranty.SNDays = Convert.ToInt32(tempLine.Substring(10));
                    }
                    else if (tempLine.IndexOf("WSDInitial=") == 0)
                    {
                        // Parsed as an integer first, so "0" is false and any other number is
                        // true; text such as "true" throws.
                        warranty.WSDInitial = Convert.ToBoolean(Convert.ToInt32(tempLine.Substring(11)));
                    }
                    else if (tempLine.IndexOf("SystemAge=") == 0)
                    {
                        warranty.MinSystemAge = Convert.ToInt32(tempLine.Substring(10));
                    }
                    else if (tempLine.IndexOf("LastCheck=") == 0)
                    {
                        warranty.MinDaysSinceLastCheck = Convert.ToInt32(tempLine.Substring(10));
                    }
                    else if (tempLine.IndexOf("MinExpiration=") == 0)
                    {
                        warranty.MinDaysPastExpiration = Convert.ToInt32(tempLine.Substring(14));
                    }
                    else if (tempLine.IndexOf("WSDBackup=") == 0)
                    {
                        // Each WSDBackup line adds one more date file location, and the key may
                        // repeat.
                        fileLocations.Add(tempLine.Substring(10) + "\\HP_WSD.dat");
                    }
                }
            }
            catch
            {

            }

        }

        /* Method gets properties that ASL set in configurator class
        * */
        private static void loadConfigProperties()
        {
            // Reads the settings from the configurator; a missing section or a non-numeric value
            // throws, and Main then falls back to loadDefaultConfigProperties. Convert.ToInt32
            // turns a null string into 0.
            ConfigHelper reader = new ConfigHelper();
            Configurator.Warranty properties = reader.getWarrantyProperties();
            string lastCheck = properties.CheckRule.LastCheck;
            string age = properties.CheckRule.SystemAge;
            string numUser = properties.CheckRule.UserChecks;
            string minExpirations = properties.CheckRule.MinExpiration;
            string button = properties.Button;
            string snage = properties.SNMfgDate;
            string wsdInitial = properties.WSDInitial;
            ArrayList backupFolders = properties.WSDBackup;

            // Backup paths are added before the numeric conversions, so they stay in the list when
            // a conversion throws.
            for (int i = 0; i < backupFolders.Count; i++)
            {
                fileLocations.Add(backupFolders[i].ToString() + "\\HP_WSD.dat");
            }

            warranty.MinDaysSinceLastCheck = Convert.ToInt32(lastCheck);
            warranty.MaxUserChecksPerDay = Convert.ToInt32(numUser);
            warranty.MinSystemAge = Convert.ToInt32(age);
            warranty.MinDaysPastExpiration = Convert.ToInt32(minExpirations);
            warranty.WarrantyEnabled = Convert.ToInt32(button);
            warranty.SNDays = Convert.ToInt32(snage);
            warranty.WSDInitial = Convert.ToBoolean(Convert.ToInt32(wsdInitial));

            if (!countryArgSet)
            {
                // Skipped when a country argument was given.
                warranty.CurrentLocation = reader.getCurrentLocation();
            }

        }

        /// <summary>
        /// Appends one War element, dated today, to the warLog.xml file one folder above the
        /// Warranty folder. The element holds Status, Check, Start, StartSource and FirstBoot as
        /// name/value attribute children.
        /// </summary>
        public static void writeLog(string status, string check, string start, string startSource, string firstBoot)
        {
            string folder = Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData);

            // This local path hides the static field of the same name.
            string path = folder + "\\MellaDor\\HP Support Framework\\warLog.xml";
            XmlDocument doc = new XmlDocument();

            if (!File.Exists(path))
            {
                // Creates the file with an empty Warranty root; closing the writer ends the open
                // element.
                XmlTextWriter xmlWriter = new XmlTextWriter(path, System.Text.Encoding.UTF8);
                xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                xmlWriter.WriteStartElement("Warranty");
                xmlWriter.Close();
            }
            doc.Load(path);
            XmlNode root = doc.DocumentElement;
            XmlNode war = doc.CreateElement("War");
            XmlAttribute date = doc.CreateAttribute("date");
            date.Value = warranty.getCurrentDate();
            war.Attributes.Append(date);

            XmlNode stat = doc.CreateElement("attribute");
            XmlAttribute statName = doc.CreateAttribute("name");
            statName.Value = "Status";
            XmlAttribute statVal = doc.CreateAttribute("value");
            statVal.Value = status;
            stat.Attributes.Append(statName);
            stat.Attributes.Append(statVal);
            war.AppendChild(stat);

            XmlNode checkNode = doc.CreateElement("attribute");
            XmlAttribute checkName = doc.CreateAttribute("name");
            checkName.Value = "Check";
            XmlAttribute checkVal = doc.CreateAttribute("value");
            checkVal.Value = check;
            checkNode.Attributes.Append(checkName);
            checkNode.Attributes.Append(checkVal);
            war.AppendChild(checkNode);

            XmlNode startNode = doc.CreateElement("attribute");
            XmlAttribute startName = doc.CreateAttribute("name");
            startName.Value = "Start";
            XmlAttribute startVal = doc.CreateAttribute("value");
            startVal.Value = start;
            startNode.Attributes.Append(startName);
            startNode.Attributes.Append(startVal);
            war.AppendChild(startNode);

            // Appending war again below only moves the same node to the end, so each call adds one
            // War element.
            root.AppendChild(war);


            XmlNode srcNode = doc.CreateElement("attribute");
            XmlAttribute srcName = doc.CreateAttribute("name");
            srcName.Value = "StartSource";
            XmlAttribute srcVal = doc.CreateAttribute("value");
            srcVal.Value = startSource;
            srcNode.Attributes.Append(srcName);
            srcNode.Attributes.Append(srcVal);
            war.AppendChild(srcNode);

            XmlNode fboot = doc.CreateElement("attribute");
            XmlAttribute fbootName = doc.CreateAttribute("name");
            fbootName.Value = "FirstBoot";
            XmlAttribute fbootVal = doc.CreateAttribute("value");
            fbootVal.Value = firstBoot;
            fboot.Attributes.Append(fbootName);
            fboot.Attributes.Append(fbootVal);
            war.AppendChild(fboot);

            root.AppendChild(war);

            // Saves, then polls for the file for about five seconds, as write does.
            doc.Save(path);
            DateTime present = Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US"));

            while (!File.Exists(path))
            {
                if (Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US")).Subtract(present).Seconds > 5)
                {
                    break;
                }
            }
            return;
        }

        /// <summary>
        /// Reads one entry per line; blank lines become empty entries.
        /// </summary>
        public static ArrayList readTestSNs(String filename)
        {
            ArrayList serialNums = new ArrayList();
            TextReader reader = new StreamReader(filename);
            string tempLine;
            while ((tempLine = reader.ReadLine()) != null)
            {
                serialNums.Add(tempLine);
            }

            reader.Close();
            return serialNums;
        }

        public static void writeTestResults(ArrayList results)
        {
            // Writes to a fixed file at the root of drive C, overwriting it on every test run.
            TextWriter writer = new StreamWriter("c:\\HPWSDresults.txt");

            for (int i = 0; i < results.Count; i++)
            {
                writer.WriteLine(results[i]);
            }

            writer.Close();
        }

        /// <summary>
        /// For each "serial product" line, queries the service and records "serial expiration" when
        /// the reply has a valid start date, otherwise "serial Invalid". Valid replies are saved as
        /// serial.xml in the Warranty folder, invalid ones in C:\BRIVAZALogs. A line without a
        /// space makes sn[1] throw, which ends the run through Main's catch.
        /// </summary>
        private static ArrayList testEWS(ArrayList testSNs)
        {
            ArrayList results = new ArrayList();

            String[] sn;
            for (int i = 0; i < testSNs.Count; i++)
            {
                string datum = (string)testSNs[i];
                sn = datum.Split(' ');
                string data = warranty.performESQuery(sn[0], sn[1]);
                string date = extractDate(data);
                if (warranty.isValidDate(date))
                {
                    write(path + sn[0] + ".xml", data);
                    results.Add(sn[0] + " " + warranty.getExpiration());
                }
                else
                {
                    Directory.CreateDirectory("C:\\BRIVAZALogs");
                    write("C:\\BRIVAZALogs\\" + sn[0] + ".xml", data);
                    results.Add(sn[0] + " Invalid");
                }
            }

            return results;
        }

        /* public static bool isInternetConnected()
        * Method checks the users internet connection
        * @return: true if connected to the internet, false otherwise
        * ********************************************************/
        public static bool isInternetConnected()
        {
            // Tries two fixed URLs in order and returns true at the first one that opens; any
            // exception moves on to the next.
            bool container = false;

            string[] urlList = new string[] {
                "http://www.google.com", 
                "http://www.vendor.example"
            };

            foreach (string url in urlList)
            {
                try
                {
                    WebClient wc = new WebClient();
                    wc.OpenRead(url);
                    container = true;
                    wc.Dispose();
                    break;
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            return container;
        }



        //method returns US on default
        public static String BindCountries()
        {
            // Maps the user's Windows region to a two-letter code. Each specific culture whose
            // name ends in "-" plus a listed code becomes a RegionInfo, and a GeoId match stores
            // its code. A later match replaces an earlier one, and no match returns "". "US" comes
            // back only when the outer block throws, for example when getUserLocation returns ""
            // and Convert.ToInt32 fails.
            try
            {
                String containerUS = "";

                //Sets the Geo ID to get Containter/region info later on.
                int ID = Convert.ToInt32(getUserLocation());

                CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
                foreach (System.Globalization.CultureInfo culture in cultures)
                {
                    bool IsSupported = false;

                    foreach (string culturePattern in getHPSupportedISOs())
                    {
                        if (culture.Name.EndsWith("-" + culturePattern, StringComparison.OrdinalIgnoreCase))
                        {
                            IsSupported = true;
                            break;
                        }
                    }

                    if (IsSupported)
                    {
                        try
                        {
                            // Building a RegionInfo from an LCID can throw for some cultures; the
                            // inner catch skips them.
                            RegionInfo reg = new RegionInfo(culture.LCID);
                            if (ID == reg.GeoId)
                            {
                                string container = reg.DisplayName;
                                // Upper-cased so the result matches codes such as "DE".
                                containerUS = reg.TwoLetterISORegionName.ToUpper();
                            }
                        }
                        catch (Exception ex)
                        {
                            //continue
                        }
                    }
                }

                return containerUS;
            }
            catch (Exception ex)
            {
                //continue
            }
            return "US";//default to US


        }

        internal static string getUserLocation()
        {
            try
            {
                // Nation holds the numeric Geo ID as a string; a missing key throws, and the catch
                // returns "".
                string container = (String)Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo").GetValue("Nation");
                return container;
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Returns a new array of 196 two-letter region codes on every call; BindCountries calls it
        /// once per culture.
        /// </summary>
        internal static string[] getHPSupportedISOs()
        {
            //There are currently 196 supported regions. 
            //So Initialize an array containing those ISO standards.
            String[] ISO = new String[196];
            ISO[0] = "AD";
            ISO[1] = "AE";
            ISO[2] = "AF";
            ISO[3] = "AG";
            ISO[4] = "AL";
            ISO[5] = "AM";
            ISO[6] = "AO";
            ISO[7] = "AR";
            ISO[8] = "AT";
            ISO[9] = "AU";
            ISO[10] = "AZ";
            ISO[11] = "BA";
            ISO[12] = "BB";
            ISO[13] = "BD";
            ISO[14] = "BE";
            ISO[15] = "BF";
            ISO[16] = "BG";
            ISO[17] = "BH";
            ISO[18] = "BI";
            ISO[19] = "BJ";
            ISO[20] = "BN";
            ISO[21] = "BO";
            ISO[22] = "BR";
            ISO[23] = "BS";
            ISO[24] = "BT";
            ISO[25] = "BW";
            ISO[26] = "BY";
            ISO[27] = "BZ";
            ISO[28] = "CA";
            ISO[29] = "CD";
            ISO[30] = "CF";
            ISO[31] = "CG";
            ISO[32] = "CH";
            ISO[33] = "CI";
            ISO[34] = "CL";
            ISO[35] = "CM";
            ISO[36] = "CN";
            ISO[37] = "CO";
            ISO[38] = "CR";
            ISO[39] = "CU";
            ISO[40] = "CV";
            ISO[41] = "CY";
            ISO[42] = "CZ";
            ISO[43] = "DA";
            ISO[44] = "DE";
            ISO[45] = "DJ";
            ISO[46] = "DK";
            ISO[47] = "DM";
            ISO[48] = "DO";
            ISO[49] = "DZ";
            ISO[50] = "EC";
            ISO[51] = "EE";
            ISO[52] = "EG";
            ISO[53] = "ER";
            ISO[54] = "ES";
            ISO[55] = "ET";
            ISO[56] = "FI";
            ISO[57] = "FJ";
            ISO[58] = "FM";
            ISO[59] = "FR";
            ISO[60] = "GA";
            ISO[61] = "GB";
            ISO[62] = "GD";
            ISO[63] = "GE";
            ISO[64] = "GH";
            ISO[65] = "GM";
            ISO[66] = "GN";
            ISO[67] = "GQ";
            ISO[68] = "GR";
            ISO[69] = "GT";
            ISO[70] = "GW";
            ISO[71] = "GY";
            ISO[72] = "HK";
            ISO[73] = "HN";
            ISO[74] = "HR";
            ISO[75] = "HT";
            ISO[76] = "HU";
            ISO[77] = "ID";
            ISO[78] = "IE";
            ISO[79] = "IL";
            ISO[80] = "IN";
            ISO[81] = "IQ";
            ISO[82] = "IR";
            ISO[83] = "IS";
            ISO[84] = "IT";
            ISO[85] = "JM";
            ISO[86] = "JO";
            ISO[87] = "JP";
            ISO[88] = "KE";
            ISO[89] = "KG";
            ISO[90] = "KH";
            ISO[91] = "KI";
            ISO[92] = "KM";
            ISO[93] = "KN";
            ISO[94] = "KP";
            ISO[95] = "KR";
            ISO[96] = "KW";
            ISO[97] = "KZ";
            ISO[98] = "LA";
            ISO[99] = "LB";
            ISO[100] = "LC";
            ISO[101] = "LI";
            ISO[102] = "LK";
            ISO[103] = "LR";
            ISO[104] = "LS";
            ISO[105] = "LT";
            ISO[106] = "LU";
            ISO[107] = "LV";
            ISO[108] = "LY";
            ISO[109] = "MA";
            ISO[110] = "MC";
            ISO[111] = "MD";
            ISO[112] = "ME";
            ISO[113] = "MG";
            ISO[114] = "MH";
            ISO[115] = "MK";
            ISO[116] = "ML";
            ISO[117] = "MM";
            ISO[118] = "MN";
            ISO[119] = "MR";
            ISO[120] = "MT";
            ISO[121] = "MU";
            ISO[122] = "MV";
            ISO[123] = "MW";
            ISO[124] = "MX";
            ISO[125] = "MY";
            ISO[126] = "MZ";
            ISO[127] = "NA";
            ISO[128] = "NE";
            ISO[129] = "NG";
            ISO[130] = "NI";
            ISO[131] = "NL";
            ISO[132] = "NO";
            ISO[133] = "NP";
            ISO[134] = "NR";
            ISO[135] = "NZ";
            ISO[136] = "OM";
            ISO[137] = "PA";
            ISO[138] = "PE";
            ISO[139] = "PG";
            ISO[140] = "PH";
            ISO[141] = "PK";
            ISO[142] = "PL";
            ISO[143] = "PR";
            ISO[144] = "PT";
            ISO[145] = "PW";
            ISO[146] = "PY";
            ISO[147] = "QA";
            ISO[148] = "RO";
            ISO[149] = "RS";
            ISO[150] = "RU";
            ISO[151] = "RW";
            ISO[152] = "SA";
            ISO[153] = "SB";
            ISO[154] = "SC";
            ISO[155] = "SD";
            ISO[156] = "SE";
            ISO[157] = "SG";
            ISO[158] = "SI";
            ISO[159] = "SK";
            ISO[160] = "SL";
            ISO[161] = "SM";
            ISO[162] = "SN";
            ISO[163] = "SO";
            ISO[164] = "SR";
            ISO[165] = "ST";
            ISO[166] = "SV";
            ISO[167] = "SY";
            ISO[168] = "SZ";
            ISO[169] = "TD";
            ISO[170] = "TG";
            ISO[171] = "TH";
            ISO[172] = "TJ";
            ISO[173] = "TL";
            ISO[174] = "TM";
            ISO[175] = "TN";
            ISO[176] = "TO";
            ISO[177] = "TR";
            ISO[178] = "TT";
            ISO[179] = "TV";
            ISO[180] = "TW";
            ISO[181] = "TZ";
            ISO[182] = "UA";
            ISO[183] = "UG";
            ISO[184] = "US";
            ISO[185] = "UY";
            ISO[186] = "UZ";
            ISO[187] = "VC";
            ISO[188] = "VE";
            ISO[189] = "VN";
            ISO[190] = "VU";
            ISO[191] = "WS";
            ISO[192] = "YE";
            ISO[193] = "ZA";
            ISO[194] = "ZM";
            ISO[195] = "ZW";
            return ISO;
        }

        internal static void addToLog(string entry)
        {
            // Each entry ends with CRLF.
            logVar += entry + "\r\n";
        }




    }
}
