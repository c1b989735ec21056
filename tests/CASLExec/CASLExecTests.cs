/*
 * Runs CASLExec.exe as a child process with its BIOS file variable pointing at a file in a fresh
 * temporary folder, and with XDG_DATA_HOME set to that folder so that HPCASL.dat is written under
 * it. Argument 1 reads the BIOS date into HPCASL.dat and argument 2 writes a given date to the
 * BIOS. The tests compare both files and the Invalid registry value.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace DorreVan.Tests.CASLExec
{
    /// <summary>Runs CASLExec.exe as BRIVAZA does, against a BIOS stand-in file and LocalApplicationData of its own.</summary>
    public class CASLExecTests : IDisposable
    {
        static readonly string InvalidKey = "Software\\" + (IntPtr.Size == 8 ? "Wow6432Node\\" : "") + "MellaDor\\CASLExec";
        readonly string dir = Path.Combine(Path.GetTempPath(), "caslexec-" + Guid.NewGuid().ToString("N"));
        string Bios { get { return Path.Combine(dir, "bios.dat"); } }
        string Dat { get { return Path.Combine(dir, "MellaDor", "HP Support Framework", "Warranty", "HPCASL.dat"); } }

        public CASLExecTests()
        {
            Directory.CreateDirectory(dir);
            // The Invalid value is deleted before each test, so a value found afterwards was
            // written by that test's run.
            Registry.LocalMachine.DeleteSubKeyTree(InvalidKey, false);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        int Run(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CASLExec.exe"), string.Join(" ", args));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["HPCASL_BIOS_FILE"] = Bios;
            psi.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            using (Process p = Process.Start(psi))
            {
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    throw new TimeoutException("CASLExec did not exit");
                }
                return p.ExitCode;
            }
        }

        static string Invalid()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InvalidKey))
                return key == null ? null : (string)key.GetValue("Invalid");
        }

        [Fact]
        public void GetFailsOnAnEmptyBios()
        {
            // The BIOS file does not exist yet, so the read must exit non-zero and leave no
            // HPCASL.dat.
            Assert.NotEqual(0, Run("1"));
            Assert.False(File.Exists(Dat));
        }

        [Fact]
        public void SetWritesTheBiosAndReadsTheFullDateBack()
        {
            Assert.Equal(0, Run("2", "20190315"));
            Assert.Equal("313930333135", File.ReadAllText(Bios));
            Assert.Null(Invalid());

            Assert.Equal(0, Run("1"));
            Assert.Equal("20190315", File.ReadAllText(Dat));
        }

        [Fact]
        public void LegacyBiosIsReadAndWrittenInTheLegacyFormat()
        {
            // the legacy format keeps the year's last digit: last year's date comes back whole
            int year = DateTime.Now.Year - 1;
            // The year's last digit is inserted into the BIOS string. If this year ends in 5, year
            // ends in 4, and the read must still give the whole year followed by 0315.
            File.WriteAllText(Bios, "303331353" + year % 10 + "00");
            Assert.Equal(0, Run("1"));
            Assert.Equal(year + "0315", File.ReadAllText(Dat));

            Assert.Equal(0, Run("2", year + "0520"));
            Assert.Equal("303532303" + year % 10 + "00", File.ReadAllText(Bios));
            Assert.Null(Invalid());
        }

        [Fact]
        public void DateTheBiosDoesNotKeepMarksCASLInvalid()
        {
            // The BIOS string is fixed and the date written lies ten years back, so the run still
            // exits 0 but must record Invalid as 1 in the registry.
            File.WriteAllText(Bios, "303331353800");
            Assert.Equal(0, Run("2", (DateTime.Now.Year - 10) + "0315"));
            Assert.Equal("1", Invalid());
        }
    }
}
