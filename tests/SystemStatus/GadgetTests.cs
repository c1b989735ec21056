/*
 * Checks warranty status, the PII flags, the security manager's overall state and the printer
 * list. Each test gets its own instance, so each has a fresh temp directory, which the constructor
 * exposes as XDG_DATA_HOME. Tests write the born-on file under that directory, registry values
 * under CurrentUser and LocalMachine, and a WMI repository file. Dispose restores XDG_DATA_HOME,
 * clears the WMI variable, removes the registry trees the tests may create and deletes the
 * directory.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DorreVan.Common.SystemStatus;
using Microsoft.Win32;
using nsRegistry;
using Xunit;

namespace DorreVan.Tests.SystemStatus
{
    public class GadgetTests : IDisposable
    {
        /// <summary>
        /// The key that holds the base and ESP end dates; its presence alone also marks the PII
        /// request as in use.
        /// </summary>
        const string Advisor = @"SOFTWARE\MellaDor\IXVEVO Advisor";
        const string AutoUpdate = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update";
        /// <summary>
        /// A unique name per instance, so that tests never share or clash over files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "gadgets-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor overwrites it. If it was unset, Dispose passes null, which
        /// removes the variable again.
        /// </summary>
        readonly string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public GadgetTests()
        {
            // The warranty folder is created up front so that tests can drop the born-on file
            // straight into it.
            Directory.CreateDirectory(Path.Combine(dir, "MellaDor", "HP Support Framework", "Warranty"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
            Environment.SetEnvironmentVariable("DORREVAN_WMI_REPOSITORY", null);
            // throwOnMissingSubKey is false, so cleanup succeeds for tests that never created a
            // key.
            Registry.CurrentUser.DeleteSubKeyTree(Advisor, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MellaDor\System Properties", false);
            Registry.LocalMachine.DeleteSubKeyTree(AutoUpdate, false);
            Directory.Delete(dir, true);
        }

        static void Set(RegistryKey root, string path, string name, object value)
        {
            // CreateSubKey opens the key or creates the whole path; the using block closes the
            // handle after the write.
            using (RegistryKey key = root.CreateSubKey(path))
                key.SetValue(name, value);
        }

        static string Day(int days)
        {
            // A date relative to today in the current culture's short form, the same form the
            // registry values are written in. For example, Day(-1) is yesterday.
            return DateTime.Today.AddDays(days).ToShortDateString();
        }

        [Fact]
        public void WarrantyStatusFollowsBornOnAndEndDates()
        {
            WarrantyInformation warranty = new WarrantyInformation();
            // With no born-on file and no registry values, the status is Unknown, DaysPassed is
            // zero and the content is named "Unknown".
            Assert.Equal(WarrantyInformation.WarrantyStatus.Unknown, warranty.Status);
            Assert.Equal(TimeSpan.Zero, warranty.DaysPassed);
            Assert.Equal("Unknown", warranty.GetAssociatedContent().Name);

            // the born-on date BRIVAZA keeps; "00000000" is its erased date
            File.WriteAllText(Path.Combine(dir, "MellaDor", "HP Support Framework", "Warranty", "HP_WSD.dat"), "00000000");
            Assert.Equal(WarrantyInformation.WarrantyStatus.Unknown, new WarrantyInformation().Status);
            File.WriteAllText(Path.Combine(dir, "MellaDor", "HP Support Framework", "Warranty", "HP_WSD.dat"), "20130412");
            warranty = new WarrantyInformation();
            // A valid born-on date gives Calculated. DaysPassed counts whole days from that date
            // to today, and DisplayEndDate stays empty because no end date is known yet.
            Assert.Equal(WarrantyInformation.WarrantyStatus.Calculated, warranty.Status);
            Assert.Equal(new DateTime(2013, 4, 12), warranty.BornOnDate);
            Assert.Equal((DateTime.Today - new DateTime(2013, 4, 12)).Days, warranty.DaysPassed.Days);
            Assert.Equal("", warranty.DisplayEndDate);

            Set(Registry.CurrentUser, Advisor, "BaseWarrantyEndDate", Day(-1));
            // Reinitialize rereads the registry on the same instance. A base end date of yesterday
            // turns the status to OutOfWarranty.
            warranty.Reinitialize();
            Assert.Equal(WarrantyInformation.WarrantyStatus.OutOfWarranty, warranty.Status);
            Assert.Equal("OutOfWarranty", warranty.GetAssociatedContent().Name);

            // the later ESP end date keeps the machine under warranty
            Set(Registry.CurrentUser, Advisor, "ESPWarrantyEndDate", Day(30));
            warranty.Reinitialize();
            // With an ESP end date 30 days ahead, the status is Unavailable, and DisplayESPEndDate
            // repeats the registry string as written.
            Assert.Equal(WarrantyInformation.WarrantyStatus.Unavailable, warranty.Status);
            Assert.Equal(Day(30), warranty.DisplayESPEndDate);
        }

        [Fact]
        public void SaveWarrantyInfoThenReinitialize()
        {
            // Product number, serial number and country under System Properties feed the Display
            // properties and strCC.
            Set(Registry.LocalMachine, @"SOFTWARE\MellaDor\System Properties", "productnumber", "D7X42AV#ABA");
            Set(Registry.LocalMachine, @"SOFTWARE\MellaDor\System Properties", "serialnumber", "CND3150ABC");
            Set(Registry.LocalMachine, @"SOFTWARE\MellaDor\System Properties", "country", "US");
            WarrantyInformation warranty = new WarrantyInformation();
            Assert.Equal("D7X42AV#ABA CND3150ABC US", warranty.DisplayProductNumber + " " + warranty.DisplaySerialNumber + " " + warranty.strCC);

            DataTable entitlement = new DataTable();
            entitlement.Columns.Add("Key");
            entitlement.Columns.Add("Value");
            entitlement.Rows.Add("Start Date", Day(-400));
            entitlement.Rows.Add("End Date", Day(-35));
            // SaveWarrantyInfo takes Key/Value rows in the shape the entitlement parser returns,
            // and Reinitialize reads them back. An end date 35 days ago gives OutOfWarranty, and
            // EndDate has no time part because Day starts from DateTime.Today.
            warranty.SaveWarrantyInfo(entitlement);
            warranty.Reinitialize();
            Assert.Equal(DateTime.Today.AddDays(-35), warranty.EndDate);
            Assert.Equal(WarrantyInformation.WarrantyStatus.OutOfWarranty, warranty.Status);

            // Adding an ESP End Date 300 days ahead gives Unavailable, as the registry ESP date
            // does.
            entitlement.Rows.Add("ESP End Date", Day(300));
            warranty.SaveWarrantyInfo(entitlement);
            warranty.Reinitialize();
            Assert.Equal(WarrantyInformation.WarrantyStatus.Unavailable, warranty.Status);
        }

        [Fact]
        public void PIIAnswerFromTheAdvisorKey()
        {
            WarrantyPII pii = new WarrantyPII();
            WarrantyInformation warranty = new WarrantyInformation();
            // Without the Advisor key, all three PII flags are false.
            Assert.False(warranty.BlnPII || warranty.BlnPIIPermAccessExists || warranty.BlnPIIAlways);

            // the Advisor's key is there: the PII request is in use, no answer yet
            Registry.CurrentUser.CreateSubKey(Advisor).Close();
            warranty.Reinitialize();
            Assert.True(warranty.BlnPII);
            Assert.False(warranty.BlnPIIPermAccessExists);

            // the answer as the Warranty page stores it
            ClsRegistry registry = new ClsRegistry();
            // The value named by PIIAlways is written under the parent path and key name that
            // WarrantyPII reports. Reinitialize then reports both that an answer exists and that
            // it is "always".
            RegistryKey key = registry.MetCreateSubKey(pii.PIIparentpath, pii.PIIkeyname);
            registry.MetSetValue(pii.PIIAlways, "true", key);
            registry.MetCloseKey(key);
            warranty.Reinitialize();
            Assert.True(warranty.BlnPIIPermAccessExists && warranty.BlnPIIAlways);
        }

        [Fact]
        public void SecurityManagerOverallState()
        {
            // the shipped status server file: Norton Internet Security, all enabled; Windows Update from AUOptions
            Set(Registry.LocalMachine, AutoUpdate, "AUOptions", 4);
            // The test expects the manager to be ready to bind right after construction. The
            // anti-virus status comes from the status server file, and the overall state comes out
            // GOOD with AUOptions 4.
            SecurityManager security = new SecurityManager();
            Assert.True(security.ReadyToBind);
            Assert.Equal(AppStatus.ENABLED, security.AntiVirus.Status);
            Assert.Equal(ModifierState.GOOD, security.OverallState);
            Assert.Equal("GOOD", security.GetAssociatedContent().Name);

            // Without the Auto Update key the overall state drops to WARN, and AUOptions 1 gives
            // ALERT. The associated content is named after the state.
            Registry.LocalMachine.DeleteSubKeyTree(AutoUpdate);
            Assert.Equal(ModifierState.WARN, new SecurityManager().OverallState);

            Set(Registry.LocalMachine, AutoUpdate, "AUOptions", 1);
            security = new SecurityManager();
            Assert.Equal(ModifierState.ALERT, security.OverallState);
            Assert.Equal("ALERT", security.GetAssociatedContent().Name);
        }

        [Fact]
        public void HPPrintersListsOnlyHPPrinters()
        {
            // Each entry is "Name|DriverName|PrinterStatus" and becomes one Win32_Printer instance
            // in the repository file that DORREVAN_WMI_REPOSITORY names.
            string[] printers = { "HP LaserJet 1020|HP LaserJet 1020|7", "Microsoft Print to PDF|Microsoft Print To PDF|3", "Office|hp deskjet 5550|4" };
            File.WriteAllText(Path.Combine(dir, "wmi.xml"), "<wmi><namespace name=\"root\\cimv2\"><class name=\"Win32_Printer\">" + string.Concat(printers.Select(p => p.Split('|')).Select(p =>
                "<instance><property name=\"Name\">" + p[0] + "</property><property name=\"DriverName\">" + p[1] + "</property><property name=\"PrinterStatus\" type=\"uint16\">" + p[2] + "</property></instance>"))
                + "</class></namespace></wmi>");
            Environment.SetEnvironmentVariable("DORREVAN_WMI_REPOSITORY", Path.Combine(dir, "wmi.xml"));

            HPPrinters hp = new HPPrinters();
            Assert.True(hp.ReadyToBind);
            // The PDF printer is left out, while "Office" is kept on its lower-case driver name.
            // Per the assertion, PrinterStatus 7 reads as Offline and 4 as Printing.
            Assert.Equal(new[] { "HP LaserJet 1020 Offline", "Office Printing" }, hp.Select(p => p.Name + " " + p.State));
            Assert.Equal("Offline", hp.GetAssociatedContent(hp[0]).Name);
            // Without a printer, the content is named "None".
            Assert.Equal("None", hp.GetAssociatedContent(null).Name);
        }
    }
}
