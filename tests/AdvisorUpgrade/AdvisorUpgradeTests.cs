/*
 * Runs AdvisorUpgrade's entry point in-process through reflection, one verb per test, and checks
 * its exit code (0 success, -1 failure) and what it left in files, the registry and the console.
 * Each test gets a fresh instance, so the constructor's new temp folder becomes the current folder
 * and the registry keys the verbs fill are cleared first. Dispose puts back the process-wide state
 * the tests change (current folder, UI culture, environment variables) so it does not leak into
 * later tests. Files the program expects at fixed Windows paths are planted through MakeFile, and
 * registry values are read back through SysProp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace DorreVan.Tests.AdvisorUpgrade
{
    /// <summary>
    /// Starts AdvisorUpgrade's Main with each verb, in a folder of its own. Under Mono the program's fixed
    /// relative Windows paths (c:\hp\bin\RStonePost.INI...) are looked for as file names in the current
    /// folder, while opening such a file also needs the folder it names (c:/hp/bin).
    /// </summary>
    public class AdvisorUpgradeTests : IDisposable
    {
        /// <summary>
        /// Key the sysprops verb fills; it is deleted in the constructor so "without overwriting"
        /// and "changes nothing" start from no values at all.
        /// </summary>
        const string SysProps = @"SOFTWARE\MellaDor\System Properties";
        /// <summary>
        /// A new Guid per instance keeps tests from sharing files even when a previous run left its
        /// folder behind.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "advisorupgrade-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor changes them, since both are global to the process or
        /// thread and are restored in Dispose.
        /// </summary>
        readonly string cwd = Environment.CurrentDirectory;
        readonly CultureInfo culture = Thread.CurrentThread.CurrentUICulture;

        public AdvisorUpgradeTests()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            // The false argument makes deleting an absent key a no-op instead of an exception.
            Registry.LocalMachine.DeleteSubKeyTree(SysProps, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MellaDor\SDPApp", false);
        }

        public void Dispose()
        {
            // Must run before the current folder is restored: the name resolves as a file inside
            // the test folder, and File.Delete does nothing when it is absent.
            File.Delete(@"c:\hp\bin\RStonePost.INI");
            Environment.CurrentDirectory = cwd;
            Thread.CurrentThread.CurrentUICulture = culture;
            foreach (string name in new[] { "programdata", "programfiles", "KERNEL32_USER_GEO", "DORREVAN_WMI_REPOSITORY" })
                Environment.SetEnvironmentVariable(name, null);
            Directory.Delete(dir, true);
        }

        static int Main(params string[] args)
        {
            // Args is wrapped in an object array because Invoke takes Main's parameter list;
            // passing the string array alone would be read as that list, one string per parameter.
            return (int)Assembly.Load("AdvisorUpgrade").EntryPoint.Invoke(null, new object[] { args });
        }

        /// <summary>Makes a file the program finds at a relative Windows path.</summary>
        static void MakeFile(string windowsPath, string contents)
        {
            // The file is written under a plain name, then moved to the backslash name, which
            // becomes one file in the current folder; e.g. c:\hp\bin\RStonePost.INI stays a single
            // entry in dir.
            File.WriteAllText("made.tmp", contents);
            File.Move("made.tmp", windowsPath);
            // Creates the relative folder the name stands for, c:/hp/bin under dir, which the
            // summary says opening the file also needs.
            Directory.CreateDirectory(Path.GetDirectoryName(windowsPath.Replace('\\', '/')));
        }

        static object SysProp(string name)
        {
            // Null when sysprops never created the key, as in the test without the INI.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SysProps))
                return key == null ? null : key.GetValue(name);
        }

        [Fact]
        public void RemoveTakesAwayTheInstallFolderAndTheAdvisorRegistry()
        {
            string install = Path.Combine(dir, "install");
            Directory.CreateDirectory(Path.Combine(install, "bin"));
            File.WriteAllText(Path.Combine(install, "bin", "Advisor.exe"), "x");
            MakeFile(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\MellaDor\IXVEVO Advisor.lnk", "lnk");
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                run.SetValue("DorreVan", "advisor.exe");
            using (RegistryKey advisor = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\IXVEVO Advisor\ExperienceCenter"))
                advisor.SetValue("Version", "7.0");
            using (RegistryKey feeds = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\Feeds"))
            {
                feeds.SetValue("12", "feed");
                feeds.SetValue("98", "kept");
            }

            // The third argument names the feeds key: after the run only "98" may remain there, so
            // "12" must be removed and "98" kept.
            Assert.Equal(0, Main("remove", install, @"SOFTWARE\MellaDor\Feeds"));

            Assert.False(Directory.Exists(install));
            Assert.False(File.Exists(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\MellaDor\IXVEVO Advisor.lnk"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\IXVEVO Advisor"));
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Null(run.GetValue("DorreVan"));
            using (RegistryKey feeds = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\Feeds"))
                Assert.Equal(new[] { "98" }, feeds.GetValueNames());
        }

        [Fact]
        public void RemoveFailsWhenAFileOfTheInstallFolderStays()
        {
            string locked = Path.Combine(dir, "install", "bin", "Advisor.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(locked));
            File.WriteAllText(locked, "x");
            // The immutable attribute stops deletion even for root, so the remove has to fail; the
            // finally clears it so Dispose can delete the folder.
            Process.Start("chattr", "+i \"" + locked + "\"").WaitForExit();   // cannot be deleted, as a file in use on Windows
            try
            {
                Assert.Equal(-1, Main("remove", Path.Combine(dir, "install"), @"SOFTWARE\MellaDor\Feeds"));
            }
            finally
            {
                Process.Start("chattr", "-i \"" + locked + "\"").WaitForExit();
            }
        }

        [Fact]
        public void RemoveGadgetRunsOnlyForANonEnglishUser()
        {
            // Main runs synchronously on this thread, so the UI culture set here is the one the
            // program sees: en-US must fail with -1, de-DE succeed.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Assert.Equal(-1, Main("removegadget"));

            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            Assert.Equal(0, Main("removegadget"));
        }

        [Fact]
        public void CceSetsTheIniPathAndCopiesTheIniFromTheOldFolder()
        {
            // Both variables point into dir, so the copy goes from pf\MellaDor\sdp\ceement.ini to
            // pd\MellaDor\sdp\ceement\ceement.ini, while the registry keeps the unexpanded
            // %programdata% form.
            Environment.SetEnvironmentVariable("programdata", Path.Combine(dir, "pd"));
            Environment.SetEnvironmentVariable("programfiles", Path.Combine(dir, "pf"));
            Directory.CreateDirectory(Path.Combine(dir, "pf", "MellaDor", "sdp"));
            File.WriteAllText(Path.Combine(dir, "pf", "MellaDor", "sdp", "ceement.ini"), "[cee]");

            Assert.Equal(0, Main("cce"));

            Assert.Equal("[cee]", File.ReadAllText(Path.Combine(dir, "pd", "MellaDor", "sdp", "ceement", "ceement.ini")));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\SDPApp"))
                Assert.Equal(@"%programdata%\MellaDor\sdp\ceement\ceement.ini", key.GetValue("CeeIniFile"));
        }

        [Fact]
        public void SyspropsFillsTheSystemPropertiesFromTheIniWithoutOverwriting()
        {
            // Each input maps to one asserted value: geo FR gives country FR, fr-FR gives language
            // fr, OSArchitecture 32-bit gives OSBit 32, ProdNum and ModelName give product and
            // model numbers.
            Environment.SetEnvironmentVariable("KERNEL32_USER_GEO", "FR");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            File.WriteAllText("wmi.xml", @"<wmi><namespace name='root\cimv2'><class name='Win32_OperatingSystem'><instance><property name='OSArchitecture'>32-bit</property></instance></class></namespace></wmi>");
            Environment.SetEnvironmentVariable("DORREVAN_WMI_REPOSITORY", Path.Combine(dir, "wmi.xml"));
            // The INI's SerialNumber CND1 must lose to the KEPT value set below, and cycle joins
            // release with BrandName by a semicolon: "70;HP Pavilion".
            MakeFile(@"c:\hp\bin\RStonePost.INI", "[BIOS Strings]\r\nBrandName=HP Pavilion\r\nProdNum=D7X42AV\r\nModelName=dv6\r\n[SMBIOSType1]\r\nSerialNumber=CND1\r\n");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SysProps))
                key.SetValue("serialnumber", "KEPT");

            Assert.Equal(0, Main("sysprops"));

            Assert.Equal("FR", SysProp("country"));
            Assert.Equal("fr", SysProp("language"));
            Assert.Equal("32", SysProp("OSBit"));
            Assert.Equal("70", SysProp("release"));
            Assert.Equal("D7X42AV", SysProp("productnumber"));
            Assert.Equal("dv6", SysProp("modelnumber"));
            Assert.Equal("KEPT", SysProp("serialnumber"));
            Assert.Equal("70;HP Pavilion", SysProp("cycle"));
        }

        [Fact]
        public void SyspropsTakesTheProductNumberFromTheBiosSkuWhenTheIniHasNone()
        {
            // The INI has no ProdNum, so the product number must come whole from SystemSKU,
            // including its #ABA suffix.
            MakeFile(@"c:\hp\bin\RStonePost.INI", "[BIOS Strings]\r\nBrandName=HP\r\n");
            using (RegistryKey bios = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                bios.SetValue("SystemSKU", "D7X42AV#ABA");

            Assert.Equal(0, Main("sysprops"));

            Assert.Equal("D7X42AV#ABA", SysProp("productnumber"));
            Registry.LocalMachine.DeleteSubKeyTree(@"HARDWARE\DESCRIPTION\System\BIOS");
        }

        [Fact]
        public void SyspropsWithoutTheIniChangesNothing()
        {
            // The fresh folder holds no RStonePost.INI, yet the exit code is still 0 and the key
            // must not even be created.
            Assert.Equal(0, Main("sysprops"));

            Assert.Null(Registry.LocalMachine.OpenSubKey(SysProps));
        }

        [Fact]
        public void FlagsAreSetReadAndDeleted()
        {
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            // Console output is captured to check what readflag prints; the finally restores the
            // real writer even when an assertion fails.
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Main("setflag", "UpdateFlag", "1"));
                Assert.Equal(0, Main("readflag", "UpdateFlag"));
                Assert.Equal(0, Main("deleteflag", "UpdateFlag"));
                Assert.Equal(-1, Main("readflag", "UpdateFlag"));
                Assert.Equal(-1, Main("deleteflag", "UpdateFlag"));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            // Exactly "1" and two line ends: the value printed by the successful readflag, plus a
            // single empty line from the other calls together.
            Assert.Equal("1" + Environment.NewLine + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void ExitFileIsWrittenInANewFolder()
        {
            // The exit folder does not exist yet, so the verb must create it before writing the
            // text.
            string path = Path.Combine(dir, "exit", "upgrade.exit");

            Assert.Equal(0, Main("exitfile", path, "done"));

            Assert.Equal("done", File.ReadAllText(path));
        }
    }
}
