/*
 * Checks condition evaluation. Statements are built as XML strings: Content wraps a Conditions
 * element and, optionally, Definitions. They are evaluated with ConditionsProcessor as HPEC or
 * MSWC. The tests cover FileExist, RegKeyExist, And and Or with Invert, a ClassCondition looked up
 * by ConditionKey, ContentRuleEngine rules and HPRegistry's matching. Dispose removes the temp
 * file and both registry keys the tests may create.
 */
using System;
using System.IO;
using DorreVan.Common.Utility;
using Microsoft.Win32;
using Xunit;

namespace DorreVan.Tests.Utility
{
    public class ConditionsTests : IDisposable
    {
        const string Ns = "xmlns:hpswc=\"http://components.example/feeds/ww/ns/SWComponent.htm\"";
        // ClassCondition.Execute wants each parameter as the XmlNode[] of an unknown xsi:type ("xs:string"
        // with xs not the XML Schema namespace), so the statement declares xs and xsi on ConditionParam.
        const string Param = "<hpswc:ConditionParam xmlns:xs=\"urn:hpec\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">{0}</hpswc:ConditionParam>";
        /// <summary>
        /// GetTempFileName creates the file, so FileExist on it holds from the start.
        /// </summary>
        readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
            // With throwOnMissingSubKey false, cleanup succeeds when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\DorreVanTests", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MellaDor\IXVEVO Software Update", false);
        }

        static string Arg(string value)
        {
            // Wraps one value as a single string-typed parameter.
            return "<hpswc:anyType xsi:type=\"xs:string\">" + value + "</hpswc:anyType>";
        }

        static string Condition(string name, string result, string args, string invert = "")
        {
            // invert is pasted into the attribute list as given, so callers pass it with a leading
            // space, as in " Invert=\"1\"".
            return "<hpswc:Condition Name=\"" + name + "\" Result=\"" + result + "\"" + invert + ">" + string.Format(Param, args) + "</hpswc:Condition>";
        }

        static bool Evaluate(string expression, string definitions = "")
        {
            string statement = "<hpswc:Content " + Ns + "><hpswc:Conditions>" + expression + "</hpswc:Conditions>" + definitions + "</hpswc:Content>";
            return new ConditionsProcessor().Evaluate(statement, ConditionsProcessor.ConditionsTypeEnum.HPEC);
        }

        [Fact]
        public void HpecAndOverFileExistAndRegKeyExist()
        {
            string and = "<hpswc:And>" + Condition("FileExist", "True", Arg(file)) + Condition("RegKeyExist", "True", Arg(@"HKEY_LOCAL_MACHINE\SOFTWARE\DorreVanTests")) + "</hpswc:And>";
            // The file exists but the key does not yet, so the And is false; it turns true once
            // the key is created.
            Assert.False(Evaluate(and));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DorreVanTests").Close();
            Assert.True(Evaluate(and));
        }

        [Fact]
        public void InvertedOrAndConditionDefinedByKeyInTheStatement()
        {
            string missing = Condition("FileExist", "True", Arg(file + ".none"));
            // The missing file gives false, and the existing file with Invert gives false too. The
            // Or is therefore false, and its own Invert makes it true.
            Assert.True(Evaluate("<hpswc:Or Invert=\"yes\">" + missing + Condition("FileExist", "True", Arg(file), " Invert=\"1\"") + "</hpswc:Or>"));

            // The definition under key HpsuRun calls HPRegistry.NameExist with the key path and
            // "Run". The Condition named HpsuRun takes no parameters and is resolved through this
            // key.
            string definition = "<hpswc:Definitions><ClassCondition ConditionKey=\"HpsuRun\" " + Ns + ">"
                + string.Format(Param, Arg(@"HKEY_LOCAL_MACHINE\SOFTWARE\MellaDor\IXVEVO Software Update") + Arg("Run"))
                + "<ClassName>DorreVan.Common.Utility.HPRegistry</ClassName><MethodName>NameExist</MethodName><AssemblyFileName>System.dll</AssemblyFileName></ClassCondition></hpswc:Definitions>";
            string hpsuRun = "<hpswc:Condition Name=\"HpsuRun\" Result=\"True\" />";
            Assert.False(Evaluate(hpsuRun, definition));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\IXVEVO Software Update").SetValue("Run", @"C:\HPSU");
            Assert.True(Evaluate(hpsuRun, definition));
        }

        [Fact]
        public void MswcWithoutConditionsHoldsTrue()
        {
            Assert.True(new ConditionsProcessor().Evaluate("<conditions />", ConditionsProcessor.ConditionsTypeEnum.MSWC));
        }

        [Fact]
        public void ContentRuleEngineFollowsTheHpsuRunValue()
        {
            // Without the Run value, HPSUInstall is false and HPSUNotInstalled is true, with the
            // surrounding spaces tolerated. Setting the value swaps both results, and an unknown
            // rule name holds true.
            Assert.False(ContentRuleEngine.ProcessRule("HPSUInstall"));
            Assert.True(ContentRuleEngine.ProcessRule(" HPSUNotInstalled "));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\IXVEVO Software Update").SetValue("Run", @"C:\Program Files\HPSU");
            Assert.True(ContentRuleEngine.ProcessRule("HPSUInstall"));
            Assert.False(ContentRuleEngine.ProcessRule("HPSUNotInstalled"));
            Assert.True(ContentRuleEngine.ProcessRule("AnyOtherRule"));
        }

        [Fact]
        public void HPRegistryMatchesNamesAndTypedData()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DorreVanTests\Props"))
            {
                key.SetValue("Name", "Alpha");
                key.SetValue("Count", 7, RegistryValueKind.DWord);
            }
            HPRegistry registry = new HPRegistry();
            string path = @"HKEY_LOCAL_MACHINE\SOFTWARE\DorreVanTests\Props";
            Assert.True(registry.KeyExist(path));
            Assert.True(registry.NameExist(path, "Name"));
            Assert.False(registry.NameExist(path, "Other"));
            // String data matches without regard to case. The DWord 7 matches an int 7 but not a
            // long 7L, so the type must agree, and a path to a missing key gives false.
            Assert.True(registry.DataExist(path, "Name", "alpha"));
            Assert.True(registry.DataExist(path, "Count", 7));
            Assert.False(registry.DataExist(path, "Count", 7L));
            Assert.False(registry.DataExist(path + "x", "Name", "Alpha"));
        }
    }
}
