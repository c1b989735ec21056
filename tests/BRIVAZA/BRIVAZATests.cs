/*
 * Each test runs BRIVAZA.exe as a child process and then inspects what it left: files under the
 * temporary data folder, values under the Warranty registry key, warLog.xml entries and, in one
 * test, request bodies caught by a local HTTP listener. Run rewrites wmi.xml and config.xml from
 * the instance fields before every start, so a test sets serial, snMfgDate, userChecks, backups,
 * config or exe and then calls Run. The constructor starts the entitlement service and clears the
 * registry keys the program writes; Dispose stops the service, clears them again and removes the
 * folder.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace DorreVan.Tests.Brivaza
{
    /// <summary>
    /// Runs BRIVAZA.exe as a user would, in a folder of its own: LocalApplicationData is its data/C: folder,
    /// the machine is a WMI repository, the configuration a Configurator file, the entitlement service
    /// the stand-in on the port of BRIVAZA.exe.config, and the main application path (HPActiveSupport\Path)
    /// its app folder, where CASLExec.exe is copied into Warranty when a test uses the BIOS.
    /// </summary>
    public class BRIVAZATests : IDisposable
    {
        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process; then the path goes through Wow6432Node,
        /// otherwise it is the plain Software path.
        /// </summary>
        static readonly string Software = "Software\\" + (IntPtr.Size == 8 ? "Wow6432Node\\" : "") + "MellaDor\\";
        static readonly string Key = Software + "HPActiveSupport\\GARRIRA\\Warranty";
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BRIVAZA.exe");
        /// <summary>
        /// Read once when the class loads, in the same yyyyMMdd form as the dates asserted from the
        /// data files and the registry.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyyMMdd");

        /// <summary>
        /// CND3150ABC is the default serial with start 2013-04-20, CND2470XYZ is only checked
        /// through /t, and CND9150ABC is used by the test where the entitlement start date is
        /// refused.
        /// </summary>
        const string Units = @"<units>
  <unit serialNumber='CND3150ABC' warrantyStartDate='2013-04-20' warrantyEndDate='2014-04-19' warrantyCode='WU' contract='false'>
    <product id='D7X42AV#ABA' description='Notebook' /></unit>
  <unit serialNumber='CND2470XYZ' warrantyStartDate='2012-11-26' warrantyEndDate='2013-11-25' warrantyCode='WD' contract='false'>
    <product id='B4E12UA#ABA' description='Desktop' /></unit>
  <unit serialNumber='CND9150ABC' warrantyStartDate='2008-05-01' warrantyEndDate='2009-04-30' warrantyCode='WU' contract='false'>
    <product id='D7X42AV#ABA' description='Notebook' /></unit>
</units>";
        /// <summary>
        /// {0} takes the serial. {{7}} is String.Format's escape for literal braces, so the
        /// RECOVERY volume's DeviceID becomes \\?\Volume{7}\, which one test creates as a folder
        /// under dir.
        /// </summary>
        const string Wmi = @"<wmi><namespace name='root\cimv2'>
  <class name='Win32_BIOS'><instance><property name='SerialNumber'>{0}</property></instance></class>
  <class name='Win32_Volume'><instance><property name='Label'>RECOVERY</property><property name='DriveLetter' null='true' />
    <property name='DeviceID'>\\?\Volume{{7}}\</property></instance></class>
</namespace><namespace name='root\wmi'><class name='MS_SystemInformation'><instance>
  <property name='SystemSKU'>D7X42AV#ABA</property><property name='SystemFamily'>103C_5336AN</property></instance></class></namespace></wmi>";
        /// <summary>
        /// The format slots are {0} SNMfgDate, {1} UserChecks and {2} the WSDBackup elements. When
        /// config is set to the empty string, Format returns an empty string and config.xml is
        /// written empty.
        /// </summary>
        const string Config = @"<Configurator><General><CurrentLocation>US</CurrentLocation></General>
  <Warranty Button='1' SNMfgDate='{0}' WSDInitial='1'><CheckRule LastCheck='1' SystemAge='0' UserChecks='{1}' MinExpiration='90' />{2}</Warranty>
</Configurator>";

        readonly string dir = Path.Combine(Path.GetTempPath(), "brivaza-" + Guid.NewGuid().ToString("N"));
        readonly int port;
        readonly EntitlementService.Server service;
        string serial = "CND3150ABC", snMfgDate = "0", userChecks = "1", backups = "", config = Config, exe = Exe;

        public BRIVAZATests()
        {
            // The service takes the port of the ESQueryUrl setting in BRIVAZA.exe's own
            // configuration file, so the program's requests reach it without that file being
            // changed.
            string url = ConfigurationManager.OpenExeConfiguration(Exe).AppSettings.Settings["ESQueryUrl"].Value;
            port = new Uri(url).Port;
            service = new EntitlementService.Server(port, Path.Combine(dir, "units.xml"));
            service.Start();
            Directory.CreateDirectory(Path.Combine(dir, "app", "Warranty"));
            File.WriteAllText(Path.Combine(dir, "units.xml"), Units);
            // Registry state left by an earlier test is removed first. The false argument means a
            // missing key is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(Software + "HPActiveSupport\\GARRIRA", false);
            Registry.LocalMachine.DeleteSubKeyTree(Software + "CASLExec", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"software\MellaDor\GARRIRA", false);
            using (RegistryKey main = Registry.LocalMachine.CreateSubKey(Software + "HPActiveSupport"))
                main.SetValue("Path", Path.Combine(dir, "app") + "/");
        }

        public void Dispose()
        {
            service.Stop();
            using (RegistryKey main = Registry.LocalMachine.CreateSubKey(Software + "HPActiveSupport"))
                main.DeleteValue("Path", false);
            Registry.LocalMachine.DeleteSubKeyTree(Software + "HPActiveSupport\\GARRIRA", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"software\MellaDor\GARRIRA", false);
            // not Directory.Delete: /f makes the folder C:\BRIVAZALogs, under Mono one name it cannot delete
            using (Process rm = Process.Start("rm", "-rf \"" + dir + "\""))
                rm.WaitForExit();
        }

        /// <summary>
        /// Resolves a name under the program's data folder, inside dir/data/C:, which Run passes as
        /// LocalApplicationData.
        /// </summary>
        string Data(string name)
        {
            return Path.Combine(dir, "data", "C:", "MellaDor", "HP Support Framework", name);
        }

        string Read(string file)
        {
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        static string Value(string name)
        {
            // Returns null both when the Warranty key is missing and when the value is;
            // ResetClearsEveryStore relies on this.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key))
                return key == null ? null : (string)key.GetValue(name);
        }

        static void SetValue(RegistryKey root, string key, string name, string value)
        {
            using (RegistryKey k = root.CreateSubKey(key))
                k.SetValue(name, value);
        }

        static void OptIn()
        {
            SetValue(Registry.CurrentUser, @"software\MellaDor\GARRIRA\Warranty", "Optin", "1");
        }

        /// <summary>The BIOS answers through CASLExec: CaslVer.exe is found (under Mono the ProgramFiles
        /// " (x86)\..." path is one file name in the current folder) and CASLExec.exe is in app\Warranty.</summary>
        void UseBios(string caslField)
        {
            string cwd = Environment.CurrentDirectory;
            // The relative names below resolve against the current directory, so it is switched to
            // dir for these two calls; the empty file only has to exist.
            Environment.CurrentDirectory = dir;
            File.WriteAllText("CaslVer.exe", "");
            File.Move("CaslVer.exe", @" (x86)\MellaDor\Shared\CaslVer.exe");
            Environment.CurrentDirectory = cwd;
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CASLExec.exe"), Path.Combine(dir, "app", "Warranty", "CASLExec.exe"));
            File.WriteAllText(Path.Combine(dir, "bios.dat"), caslField);
        }

        /// <summary>The attribute values of the warLog.xml entries.</summary>
        string[] Log(string attribute)
        {
            XmlDocument log = new XmlDocument();
            log.Load(Data("warLog.xml"));
            // Selects the value of every War entry's attribute element with the given name, in
            // document order.
            XmlNodeList values = log.SelectNodes("/Warranty/War/attribute[@name='" + attribute + "']/@value");
            string[] result = new string[values.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = values[i].Value;
            return result;
        }

        int Run(params string[] args)
        {
            // Both files are rewritten on every run, so a field a test changed between two runs
            // takes effect on the next Run.
            File.WriteAllText(Path.Combine(dir, "wmi.xml"), String.Format(Wmi, serial));
            File.WriteAllText(Path.Combine(dir, "config.xml"), String.Format(config, snMfgDate, userChecks, backups));
            // Arguments are joined with single spaces and not quoted, so no argument, including
            // the dir-based path of the /f test, may contain a space.
            ProcessStartInfo psi = new ProcessStartInfo(exe, String.Join(" ", args));
            psi.UseShellExecute = false;
            psi.WorkingDirectory = dir;
            // MONO_IOMAP=all lets Windows-style paths and backslashes resolve on the
            // case-sensitive file system. MONO_PATH is the exe's own folder, so the noasl copy
            // cannot load the library from the test folder. XDG_DATA_HOME and localappdata both
            // put the data folder under dir/data/C:.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(exe);
            psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "data", "C:");
            psi.EnvironmentVariables["localappdata"] = Path.Combine(dir, "data", "C:");
            psi.EnvironmentVariables["SystemDrive"] = "C:";
            psi.EnvironmentVariables["DORREVAN_WMI_REPOSITORY"] = Path.Combine(dir, "wmi.xml");
            psi.EnvironmentVariables["DORREVAN_CONFIGURATOR_FILE"] = Path.Combine(dir, "config.xml");
            psi.EnvironmentVariables["HPCASL_BIOS_FILE"] = Path.Combine(dir, "bios.dat");
            psi.EnvironmentVariables["KERNEL32_VOLUMES"] = dir;
            using (Process p = Process.Start(psi))
            {
                // Each run gets 60 seconds; a hung process is killed and the test fails with
                // TimeoutException instead of stalling the suite.
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    throw new TimeoutException("BRIVAZA did not exit");
                }
                return p.ExitCode;
            }
        }

        [Fact]
        public void NoSwitchRepairsTheMissingStoresFromTheBiosDate()
        {
            // No switch and no date on the command line, so the date expected in every store below
            // has to come from this BIOS value through CASLExec.
            UseBios("313330343230");
            // Two backups: a folder under dir written with a Windows path, and the RECOVERY volume
            // label, whose DeviceID in wmi.xml names the Volume{7} folder under dir, where
            // KERNEL32_VOLUMES points.
            backups = "<WSDBackup>" + dir + @"/D:\WSD</WSDBackup><WSDBackup>RECOVERY</WSDBackup>";
            Directory.CreateDirectory(Path.Combine(dir, "Volume{7}"));

            Assert.Equal(0, Run());

            Assert.Equal("20130420", Read(Data(@"Warranty/HP_WSD.dat")));
            Assert.Equal("20130420", Read(Path.Combine(dir, "D:", "WSD", "HP_WSD.dat")));
            Assert.Equal("20130420", Read(Path.Combine(dir, "Volume{7}", "HP_WSD.dat")));
            Assert.Equal("20130420", Value("WSD"));
            Assert.Equal(new[] { "0" }, Log("StartSource"));
            Assert.Equal(new[] { "4" }, Log("Check"));

            // All stores agree now: nothing to repair, nothing logged.
            Assert.Equal(0, Run());
            Assert.Single(Log("Start"));
        }

        [Fact]
        public void WithoutTheActiveSupportLibraryAVolumeBackupLeavesTheOtherStoresWritten()
        {
            // A copy without HP.ActiveSupportLibrary.dll writes each store itself, the volume's through MountDrives.
            exe = Path.Combine(dir, "noasl", "BRIVAZA.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            // Every file beside the test assembly is copied except those whose names start with
            // the library's name, so the copy runs with all its other dependencies.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (!Path.GetFileName(file).StartsWith("HP.ActiveSupportLibrary"))
                    File.Copy(file, Path.Combine(Path.GetDirectoryName(exe), Path.GetFileName(file)));
            backups = "<WSDBackup>RECOVERY</WSDBackup>";

            Assert.Equal(0, Run());

            Assert.Equal("20030418", Read(Data(@"Warranty/HP_WSD.dat")));
        }

        [Fact]
        public void InitialSetsTheBornOnDateToToday()
        {
            Assert.Equal(0, Run("/i"));

            Assert.Equal(Today, Read(Data(@"Warranty/HP_WSD.dat")));
            Assert.Equal("1", Value("WSD_Source"));
            Assert.Equal(Today, Value("firstBoot"));
        }

        [Fact]
        public void UserCheckWithOptInStoresTheEntitlementStartDate()
        {
            OptIn();

            Assert.Equal(0, Run("/u"));

            Assert.Equal("20130420", Read(Data(@"Warranty/HP_WSD.dat")));
            Assert.Contains("<OverallWarrantyEndDate>2014-04-19</OverallWarrantyEndDate>", Read(Data(@"Warranty/Entitlement.xml")));
            Assert.Equal("3", Value("WSD_Source"));
            Assert.Equal("1", Value("HPEWS_Status"));
            Assert.Equal("1", Value("User_Checks"));
            Assert.Equal("3", Log("Check")[0]);
            Assert.Equal("0", Log("Status")[0]);
        }

        [Fact]
        public void UserChecksStopAtTheDailyLimitAndRestartNextDay()
        {
            OptIn();
            // One check has already been counted today, and the configuration's UserChecks is 1,
            // so the next /u must be refused and must fetch nothing.
            SetValue(Registry.LocalMachine, Key, "User_Checks", "1");
            SetValue(Registry.LocalMachine, Key, "User_Check_Date", Today);

            Run("/u");
            Assert.False(File.Exists(Data(@"Warranty/Entitlement.xml")));
            Assert.Equal("1", Value("User_Checks"));

            // With the last check dated yesterday the count starts over: the check runs,
            // User_Checks is back to 1 and the date becomes today.
            SetValue(Registry.LocalMachine, Key, "User_Check_Date", DateTime.Now.AddDays(-1).ToString("yyyyMMdd"));
            Run("/u");
            Assert.True(File.Exists(Data(@"Warranty/Entitlement.xml")));
            Assert.Equal("1", Value("User_Checks"));
            Assert.Equal(Today, Value("User_Check_Date"));
        }

        [Fact]
        public void SerialNumberManufactureDateIsTheFallbackAndTheEarliestValidDate()
        {
            // CND9150ABC: year digit 9 (2009), week 15: the Friday of that week, 20090417, plus SNMfgDate days.
            serial = "CND9150ABC";
            snMfgDate = "10";
            Run();
            Assert.Equal("20090427", Read(Data(@"Warranty/HP_WSD.dat")));
            Assert.Equal("2", Value("WSD_Source"));

            // The entitlement start date 2008-05-01 is before it: refused.
            OptIn();
            Run("/u");
            Assert.Equal("20090427", Read(Data(@"Warranty/HP_WSD.dat")));
            Assert.Equal("0", Value("HPEWS_Status"));
            Assert.False(File.Exists(Data(@"Warranty/Entitlement.xml")));
            // The second Check entry belongs to the /u run; the first comes from the run above.
            Assert.Equal("2", Log("Check")[1]);
        }

        [Fact]
        public void TestNumbersCheckTheGivenUnit()
        {
            OptIn();

            // /t takes a serial and a product number and checks that unit in place of the
            // machine's own; its start date 2012-11-26 is stored.
            Assert.Equal(0, Run("/t", "CND2470XYZ", "B4E12UA#ABA"));

            Assert.Equal("20121126", Read(Data(@"Warranty/HP_WSD.dat")));
            Assert.Equal("3", Value("WSD_Source"));
        }

        [Fact]
        public void FileOfUnitsWritesTheResultsFile()
        {
            // Under Mono c:\HPWSDresults.txt is c:/HPWSDresults.txt in the current folder.
            Directory.CreateDirectory(Path.Combine(dir, "c:"));
            // Two lines of serial and product: a unit the service knows, and one it does not,
            // which the results file must report as Invalid.
            File.WriteAllText(Path.Combine(dir, "units.txt"), "CND3150ABC D7X42AV#ABA\nXXX0000000 D7X42AV\n");

            Assert.Equal(0, Run("/f", Path.Combine(dir, "units.txt")));

            string[] results = File.ReadAllLines(Path.Combine(dir, "c:", "HPWSDresults.txt"));
            Assert.StartsWith("CND3150ABC ", results[0]);
            Assert.Equal("XXX0000000 Invalid", results[1]);
            Assert.Contains("2013-04-20", Read(Data(@"Warranty/CND3150ABC.xml")));
        }

        [Fact]
        public void ResetClearsEveryStore()
        {
            UseBios("313330343230");
            backups = "<WSDBackup>" + dir + @"/D:\WSD</WSDBackup>";
            // The first run writes the D: backup, so /r has a store outside the data folder to
            // clear.
            Run();
            Assert.True(File.Exists(Path.Combine(dir, "D:", "WSD", "HP_WSD.dat")));

            Assert.Equal(0, Run("/r"));

            Assert.False(Directory.Exists(Data("Warranty")));
            Assert.False(File.Exists(Data("warLog.xml")));
            Assert.False(File.Exists(Path.Combine(dir, "D:", "WSD", "HP_WSD.dat")));
            Assert.Null(Value("WSD"));
            Assert.Equal("303030303030", Read(Path.Combine(dir, "bios.dat")));
        }

        [Fact]
        public void CountryArgumentIsSentInTheRequest()
        {
            // The service is stopped so that its port is free for a listener that records request
            // bodies and answers every request with 500.
            service.Stop();
            StringBuilder requests = new StringBuilder();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // A background thread cannot keep the test process alive. GetContext throws once the
            // listener is closed, which ends the loop through the empty catch.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // requests is shared with the test thread, which reads it after the runs;
                        // both sides lock it.
                        lock (requests)
                            requests.Append(new StreamReader(context.Request.InputStream).ReadToEnd());
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            OptIn();
            userChecks = "2";

            Run("/u", "/country:FR");
            Run("/country:DE", "/u");
            // Without configuration nor argument: the user's nation (Japan), with BRIVAZA.ini's settings.
            config = "";
            File.WriteAllText(Path.Combine(dir, "app", "BRIVAZA.ini"), "Button=1\n");
            SetValue(Registry.CurrentUser, @"Control Panel\International\Geo", "Nation", "122");
            Run("/u");
            // Each run waits for its 500 reply, which is sent only after the body has been
            // appended, so all three bodies are in requests before the listener closes.
            listener.Close();

            lock (requests)
            {
                Assert.Contains("<IsoCountryCd>FR</IsoCountryCd>", requests.ToString());
                Assert.Contains("<IsoCountryCd>DE</IsoCountryCd>", requests.ToString());
                Assert.Contains("<IsoCountryCd>JP</IsoCountryCd>", requests.ToString());
            }
        }

        [Fact]
        public void UnknownSwitchIsLoggedAsInvalid()
        {
            // The unknown switch does not stop the run: it exits 0, and the date still comes from
            // the serial, source 2 as in the serial-date test.
            Assert.Equal(0, Run("/country:US", "/x"));

            Assert.Equal("Invalid argument /x", Read(Data(@"Warranty/BRIVAZALog.log")));
            Assert.Equal("2", Value("WSD_Source"));
        }

        [Fact]
        public void AutoChecksAskOnceForTheAgeAndOnceForTheExpiry()
        {
            OptIn();

            Run("/a");
            Assert.Equal("true", Value("ageCheck"));
            Assert.Null(Value("expireCheck"));
            Assert.Equal("3", Value("WSD_Source"));

            // The warranty of Entitlement.xml ended more than MinExpiration days ago.
            Run("/a");
            Assert.Equal("true", Value("expireCheck"));

            // A third /a asks nothing more because both flags are already set, so warLog keeps two
            // Check entries.
            Run("/a");
            Assert.Equal(2, Log("Check").Length);
        }

        [Fact]
        public void RunOnceAsksWithoutOptInAndContactNeedsIt()
        {
            // No OptIn in this test, so the /c run must not fetch an entitlement while the /s run
            // must.
            Run("/c");
            Assert.False(File.Exists(Data(@"Warranty/Entitlement.xml")));

            Run("/s");
            Assert.True(File.Exists(Data(@"Warranty/Entitlement.xml")));
            Assert.Equal("3", Value("WSD_Source"));
        }
    }
}
