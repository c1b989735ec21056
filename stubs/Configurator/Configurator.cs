// Stand-in for the HP Support Framework's configurator (ConfiguratorClass and its property classes),
// used by 009 PririVio and 010 BRIVAZA. Only the members the suite calls. It reads the framework's
// configuration from the XML file named by the environment variable DORREVAN_CONFIGURATOR_FILE, else
// Configurator.xml beside this assembly (a plain sample is shipped):
//   <Configurator>
//     <General><CurrentLocation>US</CurrentLocation></General>
//     <Warranty Button="1" SNMfgDate="0" WSDInitial="1">          (the settings of BRIVAZA.ini)
//       <CheckRule LastCheck="1" SystemAge="0" UserChecks="1" MinExpiration="90" />
//       <WSDBackup>folder or volume label</WSDBackup> ...
//     </Warranty>
//     <Executable command="Warranty" path="" name="BRIVAZA.exe" arguments="/a" />  (path from the file's folder)
//     <String name="Warranty" locale="en-US">Warranty</String> ...
//     <ContactService>Chat</ContactService> ...  <WarrantyBoxService>...</WarrantyBoxService> ...
//   </Configurator>
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Configurator
{
    public class ConfiguratorClass
    {
        public const string EnvironmentVariable = "DORREVAN_CONFIGURATOR_FILE";

        private XmlDocument config;
        private string file;

        public ConfiguratorClass(bool loadNow)
        {
            file = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (String.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(ConfiguratorClass).Assembly.Location), "Configurator.xml");
            if (loadNow)
                loadXML();
        }

        public void loadXML()
        {
            config = new XmlDocument();
            config.Load(file);
        }

        public General getGeneralProperties()
        {
            return new General();
        }

        public Warranty getWarrantyProperties()
        {
            return new Warranty((XmlElement)config.DocumentElement.SelectSingleNode("Warranty"));
        }

        public Troubleshoot getTroubleshootProperties()
        {
            return new Troubleshoot();
        }

        public Maintain getMaintainProperties()
        {
            return new Maintain();
        }

        public GetAssist getGetAssistProperties()
        {
            return new GetAssist();
        }

        public Learn getLearnProperties()
        {
            return new Learn();
        }

        /// <summary>
        /// Starts the warranty tool with the arguments and waits for it.
        /// </summary>
        public void callWarranty(string args)
        {
            string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), getExecutablePath("Warranty"));
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(folder, getExecutableName("Warranty")), args);
            psi.UseShellExecute = false;
            using (Process warranty = Process.Start(psi))
                warranty.WaitForExit();
        }

        public string getExecutablePath(string command)
        {
            return executable(command, "path");
        }

        public string getExecutableName(string command)
        {
            return executable(command, "name");
        }

        public string getExecutableArguments(string command)
        {
            return executable(command, "arguments");
        }

        public string getLocalization(string name, string locale)
        {
            foreach (XmlElement text in config.DocumentElement.SelectNodes("String"))
                if (text.GetAttribute("name") == name && text.GetAttribute("locale").Equals(locale, StringComparison.OrdinalIgnoreCase))
                    return text.InnerText;
            return null;
        }

        public string getCurrentLocation()
        {
            return config.DocumentElement.SelectSingleNode("General/CurrentLocation").InnerText;
        }

        public ArrayList getContactServices()
        {
            return texts("ContactService");
        }

        public ArrayList getWarrantyBoxServices()
        {
            return texts("WarrantyBoxService");
        }

        private string executable(string command, string attribute)
        {
            foreach (XmlElement exe in config.DocumentElement.SelectNodes("Executable"))
                if (exe.GetAttribute("command") == command)
                    return exe.GetAttribute(attribute);
            return null;
        }

        private ArrayList texts(string element)
        {
            ArrayList list = new ArrayList();
            foreach (XmlNode node in config.DocumentElement.SelectNodes(element))
                list.Add(node.InnerText);
            return list;
        }
    }

    public class General
    {
    }

    public class Troubleshoot
    {
    }

    public class Maintain
    {
    }

    public class GetAssist
    {
    }

    public class Learn
    {
    }

    public class Warranty
    {
        internal Warranty(XmlElement warranty)
        {
            CheckRule = new CheckRule((XmlElement)warranty.SelectSingleNode("CheckRule"));
            Button = warranty.GetAttribute("Button");
            SNMfgDate = warranty.GetAttribute("SNMfgDate");
            WSDInitial = warranty.GetAttribute("WSDInitial");
            WSDBackup = new ArrayList();
            foreach (XmlNode folder in warranty.SelectNodes("WSDBackup"))
                WSDBackup.Add(folder.InnerText);
        }

        public CheckRule CheckRule { get; private set; }
        public string Button { get; private set; }
        public string SNMfgDate { get; private set; }
        public string WSDInitial { get; private set; }
        public ArrayList WSDBackup { get; private set; }
    }

    public class CheckRule
    {
        internal CheckRule(XmlElement rule)
        {
            LastCheck = rule.GetAttribute("LastCheck");
            SystemAge = rule.GetAttribute("SystemAge");
            UserChecks = rule.GetAttribute("UserChecks");
            MinExpiration = rule.GetAttribute("MinExpiration");
        }

        public string LastCheck { get; private set; }
        public string SystemAge { get; private set; }
        public string UserChecks { get; private set; }
        public string MinExpiration { get; private set; }
    }
}
