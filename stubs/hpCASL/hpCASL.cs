// Stand-in for HP's hpCASL diagnostics COM library (its interop types), which reads and writes the
// BIOS warranty field. Only the members CASLExec (002) calls. The BIOS field is kept as text in
// a file: the environment variable HPCASL_BIOS_FILE names it (default
// %LOCALAPPDATA%\hpCASL\Warranty.dat). A legacy BIOS keeps the field's last byte at 00: when the
// stored field ends in 00, Set keeps that byte.
using System;
using System.IO;
using System.Security;
using System.Xml;

namespace hpCASL
{
    public enum enReturnCode
    {
        SUCCESS = 0,
        E_ERROR = 1
    }

    public interface IhpCaslDiagnostics
    {
        enReturnCode Set(XmlDocument input);
        enReturnCode Get(ref XmlDocument output);
    }

    public class ChpCaslDiagnostics : IhpCaslDiagnostics
    {
        const string CaslNamespace = "schemas-hp-com.casl";

        static string BiosFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("HPCASL_BIOS_FILE");
                if (string.IsNullOrEmpty(file))
                    file = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "hpCASL"), "Warranty.dat");
                return file;
            }
        }

        /// <summary>
        /// Stores the Warranty text of a SetDiagsDataInput document in the BIOS field.
        /// </summary>
        public enReturnCode Set(XmlDocument input)
        {
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(input.NameTable);
            nsMgr.AddNamespace("c", CaslNamespace);
            XmlNode warranty = input.SelectSingleNode("/c:SetDiagsDataInput/c:Input/c:Data/c:Warranty", nsMgr);
            if (warranty == null)
                return enReturnCode.E_ERROR;
            string value = warranty.InnerText;
            string stored = File.Exists(BiosFile) ? File.ReadAllText(BiosFile) : "";
            if (stored.EndsWith("00") && value.Length >= 2)
                value = value.Substring(0, value.Length - 2) + "00";
            Directory.CreateDirectory(Path.GetDirectoryName(BiosFile));
            File.WriteAllText(BiosFile, value);
            return enReturnCode.SUCCESS;
        }

        /// <summary>
        /// Answers a GetDiagsDataOutput document holding the BIOS field; fails when nothing is stored.
        /// </summary>
        public enReturnCode Get(ref XmlDocument output)
        {
            string stored = File.Exists(BiosFile) ? File.ReadAllText(BiosFile) : "";
            if (stored.Length == 0)
                return enReturnCode.E_ERROR;
            output.LoadXml("<GetDiagsDataOutput xmlns=\"" + CaslNamespace + "\"><Output><Data><Warranty>" + SecurityElement.Escape(stored) + "</Warranty></Data></Output></GetDiagsDataOutput>");
            return enReturnCode.SUCCESS;
        }
    }
}
