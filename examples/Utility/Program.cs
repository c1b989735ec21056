// Example of 003 DorreVan.Common.Utility: Log, CRC32, XMLEdit, ClsRegistry, HPRegistry, PillarContent, ContentRuleEngine.
// Usage: UtilityExample [file]   (CRC32 of the file, else of this exe). Writes HKLM\SOFTWARE\DorreVanExample:
// run it with MONO_REGISTRY_PATH set to a folder of your own.
using System;
using System.IO;
using DorreVan.Common.Utility;
using DorreVan.Common.Utility.Logging;
using nsRegistry;

namespace UtilityExample
{
    /// <summary>
    /// Runs each utility once, in a fixed order, and prints what it returns. It logs the start and
    /// the end, computes the CRC32 of a file, and adds and then removes a node in a temporary XML
    /// file. It creates a registry key, writes and reads back a value under it, checks that value
    /// through HPRegistry, formats a content string and evaluates one content rule. The XML file
    /// and the registry key are created here before they are read. The XML file is deleted
    /// afterwards, but the registry key is left in place.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Log.Info("UtilityExample started");
            Console.WriteLine("Log: debug " + Log.IsDebugEnabled + ", info " + Log.IsInfoEnabled + " (entries in UtilityExample.log)");

            // With no argument this assembly's own file is used, so there is always a file to
            // checksum.
            string file = args.Length > 0 ? args[0] : typeof(Program).Assembly.Location;
            // "X8" prints the checksum as eight upper-case hex digits padded with leading zeros.
            Console.WriteLine("CRC32 of " + Path.GetFileName(file) + ": " + new CRC32().getCRC32(file).ToString("X8"));

            string xml = Path.Combine(Path.GetTempPath(), "UtilityExample.xml");
            // The file is rewritten on every run with an empty Pages element, so AppendNode always
            // finds its parent and the earlier run leaves no trace.
            File.WriteAllText(xml, "<Settings><Pages /></Settings>");
            XMLEdit edit = new XMLEdit();
            edit.AppendNode(xml, "Pages", "<Page name=\"Warranty\" />");
            // The same XPath is queried after the append and again after the removal, so the two
            // printed lines can be compared.
            Console.WriteLine("XMLEdit: Warranty page added " + edit.FindNode(xml, "Pages/Page[@name='Warranty']"));
            edit.RemoveNode(xml, "Pages/Page[@name='Warranty']");
            Console.WriteLine("XMLEdit: Warranty page after removal " + edit.FindNode(xml, "Pages/Page[@name='Warranty']"));
            File.Delete(xml);

            ClsRegistry registry = new ClsRegistry();
            // MetCreateSubKey takes the hive and the subkey separately, while MetOpenKey below
            // takes the full path. The created key is closed at once and then reopened to get a
            // handle for the value calls.
            registry.MetCloseKey(registry.MetCreateSubKey("HKEY_LOCAL_MACHINE", @"SOFTWARE\DorreVanExample"));
            Microsoft.Win32.RegistryKey key = registry.MetOpenKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\DorreVanExample");
            // The value is an eight-digit year, month and day string.
            registry.MetSetValue("LastRun", DateTime.Now.ToString("yyyyMMdd"), key);
            Console.WriteLine("ClsRegistry: LastRun = " + registry.MetGetValue("LastRun", key));
            // The key is closed before HPRegistry looks the value up by path on its own.
            registry.MetCloseKey(key);
            Console.WriteLine("HPRegistry: LastRun exists " + new HPRegistry().NameExist(@"HKEY_LOCAL_MACHINE\SOFTWARE\DorreVanExample", "LastRun"));

            Console.WriteLine("PillarContent: " + PillarContent.Current.StringFormatter("Example.Checked", DateTime.Now.ToShortDateString()));
            // When GetHpsuInstallStatus returns null, the ?? prints "(not installed)" in its
            // place.
            Console.WriteLine("ContentRuleEngine: HPSUInstall " + ContentRuleEngine.ProcessRule("HPSUInstall") + ", HP Software Update at " + (Utilities.GetHpsuInstallStatus() ?? "(not installed)"));
            Log.Info("UtilityExample done");
        }
    }
}
