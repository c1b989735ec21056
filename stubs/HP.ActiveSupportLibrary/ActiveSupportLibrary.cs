// Stand-in for HP.ActiveSupportLibrary.ActiveSupportLibrary, the Health Check part of HP's Active
// Support Library. Only the members the suite calls. It answers from the results file Health Check
// writes, HealthCheckAC.xml in the folder of HKLM SOFTWARE\[Wow6432Node\]MellaDor\HPActiveSupport\LOGS
// value Path:
//   <HC_ACheck ScanDate="05/01/2024" Status="Good|Fair|Poor|Invalid">
//     <ISSUE GUID="{...}" Severity="Critical|Recommended|..." Solution="program" Check="program" Ignored="MM/dd/yyyy" />
//   </HC_ACheck>
// The Health Check program is the value HPTCA of that HPActiveSupport key. The service counts as
// started when the LOGS folder exists.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace HP.ActiveSupportLibrary
{
    /// <summary>
    /// Called when Health Check's results change.
    /// </summary>
    public delegate void ASLApplication_StatusChange(object sender, object e);

    /// <summary>
    /// One issue Health Check found.
    /// </summary>
    public class HCResults
    {
        public string Guid { get; set; }
        public string Severity { get; set; }
    }

    public class ActiveSupportLibrary
    {
        private const string ResultsFile = "HealthCheckAC.xml";
        private FileSystemWatcher watcher = null;

        public event ASLApplication_StatusChange ASLChangeEvent;

        public ActiveSupportLibrary()
            : this(false)
        {
        }

        /// <summary>
        /// With events, ASLChangeEvent is raised whenever the results file changes.
        /// </summary>
        public ActiveSupportLibrary(bool events)
        {
            if (events && isASLServiceStarted())
            {
                watcher = new FileSystemWatcher(LogPath, ResultsFile);
                watcher.Changed += delegate(object sender, FileSystemEventArgs e)
                {
                    if (ASLChangeEvent != null)
                    {
                        ASLChangeEvent(this, e);
                    }
                };
                watcher.EnableRaisingEvents = true;
            }
        }

        public bool isASLServiceStarted()
        {
            return !string.IsNullOrEmpty(LogPath) && Directory.Exists(LogPath);
        }

        /// <summary>
        /// Whether the Health Check program is running.
        /// </summary>
        public bool isHCRunning()
        {
            string program = GetValue(null, "HPTCA");
            return !string.IsNullOrEmpty(program) && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(program)).Length > 0;
        }

        /// <summary>
        /// Starts the Health Check program with the culture as its argument.
        /// </summary>
        public void runHealthCheckScan(string culture)
        {
            Process.Start(GetValue(null, "HPTCA"), culture);
        }

        public string getHCScanDate()
        {
            XmlElement root = LoadResults();
            return root == null ? null : root.GetAttribute("ScanDate");
        }

        public string getHCStatus()
        {
            XmlElement root = LoadResults();
            return root == null ? null : root.GetAttribute("Status");
        }

        /// <summary>
        /// The issues of the results file but those ignored until a date to come.
        /// </summary>
        public HCResults[] getHealthCheckResults()
        {
            List<HCResults> results = new List<HCResults>();
            XmlElement root = LoadResults();
            if (root != null)
            {
                foreach (XmlElement issue in root.SelectNodes("ISSUE"))
                {
                    string ignored = issue.GetAttribute("Ignored");
                    if (ignored.Length > 0 && DateTime.ParseExact(ignored, "MM/dd/yyyy", CultureInfo.InvariantCulture) > DateTime.Today)
                    {
                        continue;
                    }
                    HCResults result = new HCResults();
                    result.Guid = issue.GetAttribute("GUID");
                    result.Severity = issue.GetAttribute("Severity");
                    results.Add(result);
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Runs the issue's Solution program; true when it ends with exit code 0.
        /// </summary>
        public bool runHealthCheckSolution(string guid, string appName, bool silent)
        {
            XmlElement issue = FindIssue(LoadResults(), guid);
            return issue != null && issue.GetAttribute("Solution").Length > 0 && Run(issue.GetAttribute("Solution")) == 0;
        }

        /// <summary>
        /// Runs the issue's Check program; when it ends with exit code 0 the issue is gone from the results file.
        /// </summary>
        public void runHealthCheckSingleScan(string guid)
        {
            XmlElement root = LoadResults();
            XmlElement issue = FindIssue(root, guid);
            if (issue != null && issue.GetAttribute("Check").Length > 0 && Run(issue.GetAttribute("Check")) == 0)
            {
                root.RemoveChild(issue);
                root.OwnerDocument.Save(Path.Combine(LogPath, ResultsFile));
            }
        }

        /// <summary>
        /// Ignores the issue until the date (MM/dd/yyyy).
        /// </summary>
        public void saveIgnoredIssue(string guid, string date)
        {
            XmlElement root = LoadResults();
            XmlElement issue = FindIssue(root, guid);
            if (issue != null)
            {
                issue.SetAttribute("Ignored", date);
                root.OwnerDocument.Save(Path.Combine(LogPath, ResultsFile));
            }
        }

        private string LogPath
        {
            get { return GetValue(@"\LOGS", "Path"); }
        }

        private static string GetValue(string subKey, string name)
        {
            foreach (string key in new string[] { @"SOFTWARE\Wow6432Node\MellaDor\HPActiveSupport", @"SOFTWARE\MellaDor\HPActiveSupport" })
            {
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(key + subKey))
                {
                    if (rKey != null)
                    {
                        return rKey.GetValue(name) as string;
                    }
                }
            }
            return null;
        }

        private XmlElement LoadResults()
        {
            if (!isASLServiceStarted() || !File.Exists(Path.Combine(LogPath, ResultsFile)))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(LogPath, ResultsFile));
            return doc.DocumentElement;
        }

        private static XmlElement FindIssue(XmlElement root, string guid)
        {
            return root == null ? null : root.SelectSingleNode("ISSUE[@GUID='" + guid + "']") as XmlElement;
        }

        private static int Run(string program)
        {
            using (Process process = Process.Start(program))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
