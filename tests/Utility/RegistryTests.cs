/*
 * Runs ClsRegistry against a real key under HKEY_CURRENT_USER. It checks that the key is absent,
 * creates it, and writes a value through a writable handle. It then reopens the key read-only to
 * read the value back, list name/value pairs as a DataTable, and confirm that a write is refused.
 * The finally block deletes the key tree so the next run's absence check starts clean.
 */
using System;
using System.Data;
using Microsoft.Win32;
using nsRegistry;
using Xunit;

namespace DorreVan.Tests.Utility
{
    public class RegistryTests
    {
        [Fact]
        public void ClsRegistryCreatesWritesAndReadsKeys()
        {
            ClsRegistry registry = new ClsRegistry();
            string path = @"HKEY_CURRENT_USER\Software\DorreVanTests";
            try
            {
                Assert.False(registry.MetKeyExists(path));
                // Takes the hive name and the subpath separately and returns the opened key, which
                // is closed at once; true means the close succeeded.
                Assert.True(registry.MetCloseKey(registry.MetCreateSubKey("HKEY_CURRENT_USER", @"Software\DorreVanTests")));
                Assert.True(registry.MetKeyExists(path));

                RegistryKey key = registry.MetOpenKey(path);
                Assert.True(registry.MetSetValue("EndDate", "20301231", key));
                registry.MetCloseKey(key);

                // False opens the key read-only, so the later MetSetValue on this handle is
                // expected to return false.
                key = registry.MetOpenKey(path, false);
                Assert.Equal("20301231", registry.MetGetValue("EndDate", key));
                DataTable values = registry.MetGetKeyNameValues(key);
                Assert.Equal("EndDate", values.Rows[0]["RegKey"]);
                Assert.Equal("20301231", values.Rows[0]["RegValue"]);
                Assert.False(registry.MetSetValue("Other", "x", key));
                registry.MetCloseKey(key);

                // Splits at the last backslash into the parent path and the leaf key name.
                Assert.Equal(new[] { @"HKEY_CURRENT_USER\Software", "DorreVanTests" }, registry.SpiltRegPath(path));
            }
            finally
            {
                // False for throwOnMissingSubKey keeps cleanup from throwing if the key was never
                // created.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\DorreVanTests", false);
            }
        }
    }
}
