/*
 * Checks the anti-virus, firewall, internet security and automatic update status classes. The
 * first three read a WMI repository file and a status server file, which the helpers write and
 * name through environment variables; automatic update reads the Auto Update registry key. Each
 * test instance has its own temp directory, exposed as SYSTEMSTATUS_TEST, and one
 * HPInternetSecurityStatus passed to Initialize. The constructor writes a status file with no
 * product, so WMI is the default source until a test writes commands. Helper programs are shell
 * scripts, so the launch tests need a system with sh and chmod.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DorreVan.Common.SystemStatus;
using Microsoft.Win32;
using SecurityStatusServer;
using Xunit;

namespace DorreVan.Tests.SystemStatus
{
    public class SecurityApplicationTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "systemstatus-" + Guid.NewGuid().ToString("N"));
        readonly HPInternetSecurityStatus server = new HPInternetSecurityStatus();

        public SecurityApplicationTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("SYSTEMSTATUS_TEST", dir);
            Norton();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DORREVAN_WMI_REPOSITORY", null);
            Environment.SetEnvironmentVariable("DORREVAN_SECURITY_STATUS", null);
            Directory.Delete(dir, true);
        }

        // root\SecurityCenter with one instance of a class; "name=value" properties, true/false are booleans, "name=" is null.
        void Wmi(string cls, params string[] props)
        {
            // Splitting with a limit of 2 keeps any '=' inside a value. For example,
            // "enabled=true" becomes a boolean-typed property, "pathToSignedProductExe=" becomes a
            // null property and "versionNumber=2.0" stays untyped.
            string xml = string.Concat(props.Select(p => p.Split(new[] { '=' }, 2)).Select(p =>
                "<property name=\"" + p[0] + "\"" + (p[1] == "" ? " null=\"true\"" : p[1] == "true" || p[1] == "false" ? " type=\"boolean\"" : "") + ">" + p[1] + "</property>"));
            File.WriteAllText(Path.Combine(dir, "wmi.xml"), "<wmi><namespace name=\"root\\SecurityCenter\"><class name=\"" + cls + "\"><instance>" + xml + "</instance></class></namespace></wmi>");
            // The variable is set after the file is written, so the next status object reads the
            // complete file.
            Environment.SetEnvironmentVariable("DORREVAN_WMI_REPOSITORY", Path.Combine(dir, "wmi.xml"));
        }

        // The status server's product: "command=value", "command!error" or "command>program"; no commands: not installed.
        void Norton(params string[] commands)
        {
            // The split stops at the first '=', '!' or '>'. The character at index p[0].Length in
            // the original command shows which one it was, and the Select index i finds that
            // original. For example, "eStatusOverallStatus!eErrorNotConfigured" becomes a command
            // with an error attribute.
            string xml = string.Concat(commands.Select(c => c.Split(new[] { '=', '!', '>' }, 2)).Select((p, i) => "<command name=\"" + p[0] + "\"" +
                (commands[i][p[0].Length] == '!' ? " error=\"" + p[1] + "\" />" : commands[i][p[0].Length] == '>' ? " start=\"" + p[1] + "\" />" : ">" + p[1] + "</command>")));
            // With no commands, the product element is left out entirely.
            File.WriteAllText(Path.Combine(dir, "status.xml"), "<securityStatus>" + (commands.Length == 0 ? "" : "<product>" + xml + "</product>") + "</securityStatus>");
            Environment.SetEnvironmentVariable("DORREVAN_SECURITY_STATUS", Path.Combine(dir, "status.xml"));
        }

        // A program that leaves a file of its name when it runs.
        string Program(string name)
        {
            string path = Path.Combine(dir, name);
            // The script touches "<its own path>.ran", which Ran polls for.
            File.WriteAllText(path, "#!/bin/sh\ntouch \"$0.ran\"\n");
            // WaitForExit makes sure the file is executable before any test launches it.
            Process.Start("chmod", "+x " + path).WaitForExit();
            // The path is returned in the %SYSTEMSTATUS_TEST% form, so it only resolves if the
            // launcher expands environment variables.
            return "%SYSTEMSTATUS_TEST%/" + name;
        }

        bool Ran(string name)
        {
            // The launch does not wait for the program, so this polls up to 50 times at 100 ms,
            // about five seconds, before giving up.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, name + ".ran")); i++)
                Thread.Sleep(100);
            return File.Exists(Path.Combine(dir, name + ".ran"));
        }

        [Fact]
        public void AntiVirusFromWmiWhenNoSymantecProduct()
        {
            // The status file still has no product from the constructor, so Initialize reports the
            // WMI provider.
            Wmi("AntiVirusProduct", "companyName=Acme", "displayName=Acme AV", "onAccessScanningEnabled=true", "productUptoDate=true", "versionNumber=2.0", "pathToSignedProductExe=" + Program("av.sh"));
            AntiVirus av = new AntiVirus();
            Assert.Equal(SecurityProviderEnum.WMI, av.Initialize(server));
            Assert.Equal(new[] { AppStatus.ENABLED, AppStatus.ENABLED }, new[] { av.Status, av.State });
            Assert.Equal("Acme Acme AV 2.0", av.Provider + " " + av.DisplayName + " " + av.ProductVersion);

            // the "exe" handler starts the product, its path's environment variables expanded
            av.LaunchApp.Execute(av.LaunchAppParam);
            Assert.True(Ran("av.sh"));

            Wmi("AntiVirusProduct", "companyName=Acme", "displayName=Acme AV", "onAccessScanningEnabled=true", "productUptoDate=false", "versionNumber=2.0", "pathToSignedProductExe=x");
            av = new AntiVirus();
            // Even with a null server, the WMI data is read. productUptoDate=false turns both
            // status and state to ATTENTION.
            av.Initialize(null);
            Assert.Equal(new[] { AppStatus.ATTENTION, AppStatus.ATTENTION }, new[] { av.Status, av.State });
        }

        [Fact]
        public void AntiVirusThroughNortonStatusServer()
        {
            // The '>' command gives the launch action a program to start. An unprotected overall
            // status gives DISABLED, and Provider is a fixed vendor name rather than the file's.
            Norton("eStatusIs360AvProductName=Norton Internet Security", "eStatusProductVersion=17.8", "eStatusOverallStatus=eStatusUnprotected", "eLiveUpdateManageNavEx>" + Program("nis.sh"));
            AntiVirus av = new AntiVirus();
            Assert.Equal(SecurityProviderEnum.NIS, av.Initialize(server));
            Assert.Equal(new[] { AppStatus.DISABLED, AppStatus.DISABLED }, new[] { av.Status, av.State });
            Assert.Equal("Symantec Corporation Norton Internet Security 17.8", av.Provider + " " + av.DisplayName + " " + av.ProductVersion);
            av.LaunchApp.Execute(av.LaunchAppParam);
            Assert.True(Ran("nis.sh"));

            // With a release value and this product name, Initialize reports N360. The same
            // unprotected status now gives DISABLED status but ATTENTION state, and ProductVersion
            // comes from the release.
            Norton("eStatusIs360AvProductName=Norton 360", "eStatusIs360AvProductRelease=5.0", "eStatusOverallStatus=eStatusUnprotected");
            av = new AntiVirus();
            Assert.Equal(SecurityProviderEnum.N360, av.Initialize(server));
            Assert.Equal(new[] { AppStatus.DISABLED, AppStatus.ATTENTION }, new[] { av.Status, av.State });
            Assert.Equal("5.0", av.ProductVersion);

            // An error reply for the overall status gives NOT_CONFIGURED for both values.
            Norton("eStatusProductVersion=17.8", "eStatusOverallStatus!eErrorNotConfigured");
            av = new AntiVirus();
            av.Initialize(server);
            Assert.Equal(new[] { AppStatus.NOT_CONFIGURED, AppStatus.NOT_CONFIGURED }, new[] { av.Status, av.State });
        }

        [Fact]
        public void FirewallFromWmiAndThroughStatusServer()
        {
            Wmi("FirewallProduct", "companyName=Acme", "displayName=Acme FW", "enabled=true", "pathToSignedProductExe=x");
            Firewall fw = new Firewall();
            fw.Initialize(server);
            Assert.Equal(new[] { AppStatus.ENABLED, AppStatus.ENABLED }, new[] { fw.Status, fw.State });
            Assert.Equal("Acme FW", fw.DisplayName);

            // The two firewall policy commands disagree. The result is DISABLED status with
            // ATTENTION state, attributed to the fixed vendor name.
            Norton("eStatusIs360AvProductName=NIS", "eStatusProductVersion=17.8", "eServiceAvCorpPOLFW=eStatusEnabled", "eServiceCurrentPOLFW=eStatusOff");
            fw = new Firewall();
            fw.Initialize(server);
            Assert.Equal(new[] { AppStatus.DISABLED, AppStatus.ATTENTION }, new[] { fw.Status, fw.State });
            Assert.Equal("Symantec Corporation", fw.Provider);

            // NIS that does not report the firewall: Windows Firewall's status from WMI
            Norton("eStatusProductVersion=17.8");
            fw = new Firewall();
            fw.Initialize(server);
            Assert.Equal("Acme", fw.Provider);

            // no root\SecurityCenter: the COM Windows Firewall's status, none here
            File.WriteAllText(Path.Combine(dir, "wmi.xml"), "<wmi />");
            fw = new Firewall();
            fw.Initialize(null);
            Assert.Equal(new[] { AppStatus.DISABLED, AppStatus.DISABLED }, new[] { fw.Status, fw.State });
        }

        [Fact]
        public void InternetSecurityFromNortonAndWmi()
        {
            // At version 17.8, protection and firewall are read separately: protection on with the
            // firewall off gives ATTENTION status and DISABLED state.
            Norton("eStatusProductVersion=17.8", "ISCM_GetProductName=NIS", "ISCM_GetProductVersion=17.8.0.5",
                "ISCM_GetDefSubsState=ISSC_ProtectionEnabled", "ISCM_GetFirewallSvcState=ISSC_FirewallDisabled");
            InternetSecurity security = new InternetSecurity();
            security.Initialize(server);
            Assert.Equal(new[] { AppStatus.ATTENTION, AppStatus.DISABLED }, new[] { security.Status, security.State });
            Assert.Equal("NIS 17.8.0.5", security.DisplayName + " " + security.ProductVersion);

            // before version 16 one overall status
            Norton("eStatusProductVersion=15.0", "ISCM_GetProductVersion=15.0", "ISCM_GetStatus=ISSC_ProtectionDisabled");
            security = new InternetSecurity();
            security.Initialize(server);
            Assert.Equal(new[] { AppStatus.DISABLED, AppStatus.DISABLED }, new[] { security.Status, security.State });

            // Norton 360's legacy status: an error while protection is on
            Norton("eStatusIs360AvProductRelease=5.0", "ISCM_GetLegacyStatus=ISSC_ErrorProtectionEnabled");
            security = new InternetSecurity();
            security.Initialize(server);
            Assert.Equal(new[] { AppStatus.ATTENTION, AppStatus.ATTENTION }, new[] { security.Status, security.State });

            // The empty path becomes a null WMI property. The status stays UN_KNOWN, and the
            // launch list falls back to a fixed program path.
            Wmi("AntiSpywareProduct", "companyName=Microsoft", "displayName=Windows Defender", "productEnabled=true", "productUptoDate=true", "versionNumber=1.1", "pathToSignedProductExe=");
            security = new InternetSecurity();
            security.Initialize(null);
            Assert.Equal(AppStatus.UN_KNOWN, security.Status);
            Assert.Equal(@"C:\Program Files\Windows Defender\MsAsCui.exe", ((List<string>)security.LaunchAppParam)[0]);
        }

        [Fact]
        public void WindowsAutoUpdateFollowsAUOptions()
        {
            // This class's Dispose does not touch the registry, so the try/finally here removes
            // the key.
            const string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update";
            WindowsAutoUpdate update = new WindowsAutoUpdate();
            try
            {
                // Deleting first makes the missing-key case hold even if an earlier run left the
                // key behind.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
                update.Initialize();
                Assert.Equal(AppStatus.NOT_CONFIGURED, update.Status);
                Assert.Equal("windowsautoupdate", update.LaunchApp.ActionType);

                // Each tuple is an AUOptions value, the expected status and the expected launch
                // action type. The same instance is reinitialized for each one.
                foreach (var (options, status, action) in new[] { (1, AppStatus.DISABLED, "windowsautoupdate"),
                    (2, AppStatus.ATTENTION, "exe"), (3, AppStatus.ATTENTION, "exe"), (4, AppStatus.ENABLED, "exe") })
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                        key.SetValue("AUOptions", options, RegistryValueKind.DWord);
                    update.Initialize();
                    Assert.Equal(status, update.Status);
                    Assert.Equal(action, update.LaunchApp.ActionType);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
        }
    }
}
