// Stand-in for the WMI repository behind System.Management: an XML file that describes the
// machine (namespaces, classes, instances, typed property values). The file named by the
// environment variable DORREVAN_WMI_REPOSITORY, else WmiRepository.xml beside this assembly.
// Evaluates the WQL the suite sends: SELECT * or a property list FROM a class, with an optional
// WHERE prop = 'value'. An unknown class gives no instances, as WMI does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    internal class Repository
    {
        internal const string EnvironmentVariable = "DORREVAN_WMI_REPOSITORY";

        static readonly Regex Wql = new Regex(@"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>\w+)\s*=\s*('(?<value>[^']*)'|""(?<value>[^""]*)""|(?<value>\S+)))?\s*$",
            RegexOptions.IgnoreCase);

        readonly XmlDocument document = new XmlDocument();

        internal static Repository Load()
        {
            string file = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (String.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(Repository).Assembly.Location), "WmiRepository.xml");
            Repository repository = new Repository();
            repository.document.Load(file);
            return repository;
        }

        /// <summary>The namespace element for a scope path such as \\localhost\root\cimv2.</summary>
        internal XmlElement Namespace(string scopePath)
        {
            string name = scopePath.Replace('/', '\\');
            if (name.StartsWith(@"\\"))
                name = name.Substring(name.IndexOf('\\', 2) + 1);
            foreach (XmlElement ns in document.DocumentElement.SelectNodes("namespace"))
                if (ns.GetAttribute("name").Equals(name, StringComparison.OrdinalIgnoreCase))
                    return ns;
            throw new ArgumentException("Invalid namespace: " + scopePath);
        }

        internal List<ManagementObject> Query(string scopePath, string wql)
        {
            Match match = Wql.Match(wql);
            if (!match.Success)
                throw new ArgumentException("Invalid query: " + wql);
            string[] selected = match.Groups["props"].Value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<ManagementObject> result = new List<ManagementObject>();
            foreach (XmlElement cls in Namespace(scopePath).SelectNodes("class"))
            {
                if (!cls.GetAttribute("name").Equals(match.Groups["class"].Value, StringComparison.OrdinalIgnoreCase))
                    continue;
                foreach (XmlElement instance in cls.SelectNodes("instance"))
                {
                    PropertyDataCollection properties = new PropertyDataCollection();
                    foreach (XmlElement property in instance.SelectNodes("property"))
                        properties.Items.Add(new PropertyData { Name = property.GetAttribute("name"), Value = ValueOf(property) });
                    if (match.Groups["where"].Success && !String.Equals(Convert.ToString(properties[match.Groups["where"].Value].Value, CultureInfo.InvariantCulture),
                        match.Groups["value"].Value, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (selected[0] != "*")
                        properties.Items.RemoveAll(p => Array.FindIndex(selected, s => s.Equals(p.Name, StringComparison.OrdinalIgnoreCase)) < 0);
                    result.Add(new ManagementObject(properties));
                }
            }
            return result;
        }

        /// <summary>The typed value of a property element: type="string" (the default), "boolean",
        /// "uint8", "uint16", "uint32", "uint64", "sint16", "sint32", "sint64" or "real64";
        /// null="true" for a property without a value.</summary>
        static object ValueOf(XmlElement property)
        {
            if (property.GetAttribute("null") == "true")
                return null;
            string text = property.InnerText;
            switch (property.GetAttribute("type"))
            {
                case "boolean": return Boolean.Parse(text);
                case "uint8": return Byte.Parse(text, CultureInfo.InvariantCulture);
                case "uint16": return UInt16.Parse(text, CultureInfo.InvariantCulture);
                case "uint32": return UInt32.Parse(text, CultureInfo.InvariantCulture);
                case "uint64": return UInt64.Parse(text, CultureInfo.InvariantCulture);
                case "sint16": return Int16.Parse(text, CultureInfo.InvariantCulture);
                case "sint32": return Int32.Parse(text, CultureInfo.InvariantCulture);
                case "sint64": return Int64.Parse(text, CultureInfo.InvariantCulture);
                case "real64": return Double.Parse(text, CultureInfo.InvariantCulture);
                default: return text;
            }
        }
    }
}
