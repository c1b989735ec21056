/*
 * A command-line tool that reads or writes a warranty date through the CASL diagnostics library
 * and reports the library's return code as the process exit code. Mode 1 reads the stored date,
 * decodes it to a digit string and writes it to a local data file. Mode 2 encodes a given date,
 * stores it, reads it back to detect whether the device keeps the shorter legacy form, rewrites it
 * in that form if so, and verifies the result. When the verified date differs, it sets a registry
 * flag. Both modes build XPath queries through CreateNsMgr.
 */
using System;
using System.Linq;
using System.Xml;


namespace CASLExec
{
    static class Program
    {
        /// <summary>
        /// Stays -1 when no argument is given, when the mode is unknown, or when mode 2 has no
        /// date; otherwise it holds the library return code cast to int.
        /// </summary>
        static int exitCode = -1;
        
        private const int GETWSD = 1;
        private const int SETWSD = 2;
      

        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                int param = 0;
                // A non-numeric first argument throws here, before any mode runs.
                param = Convert.ToInt32(args[0]);

                switch (param)
                {
                    case GETWSD:
                        exitCode = (int)getWSD();                        
                        break;

                    case SETWSD:
                        if (args.Length > 1)
                        {
                            string wsd = args[1];
                            exitCode = (int)setWSD(wsd);
                        }
                        break;
                    default:
                        break;
                }

            }
            // Exit is called explicitly, so the process ends with exitCode.
            Environment.Exit(exitCode);
        }

        private static string convertDateToCASL(string WSDDate)
        {
            // Drops the first two characters and keeps the rest: "12345678" becomes "345678".
            char[] A = WSDDate.Substring(2).ToCharArray();
            string CASLDate = "";
            for (int i = 0; i < A.Length; i++)
            {
                // Each character's code is written in hex and then read back as a decimal number,
                // so a digit becomes the two digits 30–39: "345678" becomes "333435363738".
                CASLDate = CASLDate + Convert.ToInt32(((int)A[i]).ToString("X"));
            }

            return CASLDate;
        }

        private static string convertDateToLegacyCASL(string WSDDate)
        {
            // Reorders the input as the two characters at index 4, the two at index 6, then the
            // single character at index 3: "12345678" becomes "56784".
            string newOrderedDate = WSDDate.Substring(4, 2) + WSDDate.Substring(6, 2) + WSDDate.Substring(3, 1);
            char[] A = newOrderedDate.ToCharArray();
            string CASLDate = "";
            for (int i = 0; i < A.Length; i++)
            {
                CASLDate = CASLDate + Convert.ToInt32(((int)A[i]).ToString("X"));
            }
            
            // The trailing "00" is what the Contains("00") checks elsewhere use to recognise this
            // form; a digit-only encoding never contains "00" because every pair starts with 3.
            CASLDate = CASLDate + "00";
            return CASLDate;
        }

        private static string convertDateFromCASL(string CASLDate)
        {
            char[] A = CASLDate.ToCharArray();
            string WDSDate = "";
            // Reads the string in pairs and subtracts 30 from each, reversing convertDateToCASL:
            // "333435363738" gives "345678". An odd length runs past the array and throws.
            for (int i = 0; i < A.Length; i += 2)
            {
                WDSDate = WDSDate + (Convert.ToInt32(A[i].ToString() + A[i + 1].ToString()) - 30);
            }

            // Restores the two leading characters dropped on encoding as a fixed "20".
            return "20" + WDSDate;
        }

        private static string convertDateFromLegacyCASL(string CASLDate)
        {
            char[] A = CASLDate.ToCharArray();
            string WDSDate = "";
            // Stops two characters early so the trailing "00" marker is not decoded.
            for (int i = 0; i < A.Length - 2; i += 2)
            {
                WDSDate = WDSDate + (Convert.ToInt32(A[i].ToString() + A[i + 1].ToString()) - 30);
            }

            // the legacy format keeps the year's last digit only: the latest such year up to this one
            int year = DateTime.Now.Year - (DateTime.Now.Year - Convert.ToInt32(WDSDate.Substring(4, 1))) % 10;
            // Rebuilds year plus the two decoded pairs: "3536373834" decodes to "56784", and a
            // current year ending in 7 gives year minus 3 followed by "5678".
            WDSDate = year + WDSDate.Substring(0, 2) + WDSDate.Substring(2, 2);
            return WDSDate;
        }
        private static hpCASL.enReturnCode setWSD(string wsd)
        {
            hpCASL.IhpCaslDiagnostics caslDiags = null;
            hpCASL.enReturnCode retVal = hpCASL.enReturnCode.E_ERROR;

            try
            {

                string CASLDate = convertDateToCASL(wsd);
                XmlDocument instrDoc = new XmlDocument();
                XmlDocument resultDoc = new XmlDocument();
                string adcCASLSetInput = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SetDiagsDataInput xmlns=\"schemas-hp-com.casl\"><Input><Data><Warranty>" + CASLDate + "</Warranty></Data></Input></SetDiagsDataInput>";
                hpCASL.ChpCaslDiagnostics diags = new hpCASL.ChpCaslDiagnostics();
                caslDiags = diags;
                instrDoc.LoadXml(adcCASLSetInput);
                // The first write always uses the newer encoding; the read-back decides whether
                // the legacy one is needed.
                retVal = caslDiags.Set(instrDoc);
                if (retVal == hpCASL.enReturnCode.SUCCESS)
                {
                    retVal = caslDiags.Get(ref resultDoc);
                    XmlNamespaceManager nsMgr = CreateNsMgr(resultDoc);
                    string readCASLWarrantyDate = resultDoc.SelectSingleNode("/CASLSchema:GetDiagsDataOutput/CASLSchema:Output/CASLSchema:Data/CASLSchema:Warranty", nsMgr).InnerText;
                    // If the stored value has the legacy "00" marker, the device is taken to keep
                    // only the legacy form, so the date is written again in that form.
                    if (readCASLWarrantyDate.Contains("00"))
                    {
                        CASLDate = convertDateToLegacyCASL(wsd);
                        adcCASLSetInput = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SetDiagsDataInput xmlns=\"schemas-hp-com.casl\"><Input><Data><Warranty>" + CASLDate + "</Warranty></Data></Input></SetDiagsDataInput>";
                        instrDoc.LoadXml(adcCASLSetInput);
                        retVal = caslDiags.Set(instrDoc);
                    }
                    // Reads again so the check below sees whatever the last Set left, whichever
                    // encoding was used.
                    retVal = caslDiags.Get(ref resultDoc);
                    string wsdDate = "";
                    if (retVal == hpCASL.enReturnCode.SUCCESS)
                    {
                        nsMgr = CreateNsMgr(resultDoc);
                        string verifiedCASLWarrantyDate = resultDoc.SelectSingleNode("/CASLSchema:GetDiagsDataOutput/CASLSchema:Output/CASLSchema:Data/CASLSchema:Warranty", nsMgr).InnerText;
                        // Uses the first read-back to choose the decoder, so the same format
                        // decision applies to writing and to verifying.
                        if (readCASLWarrantyDate.Contains("00"))
                        {
                            wsdDate = convertDateFromLegacyCASL(verifiedCASLWarrantyDate);

                        }
                        else
                        {
                            wsdDate = convertDateFromCASL(verifiedCASLWarrantyDate);
                        }

                        // An all-zero input is skipped here, so it never sets the invalid flag.
                        if (!wsdDate.Equals(wsd) && !(wsd.Equals("00000000")))
                        {
                            // The CASL set did not result in an updated warranty date,
                            // so mark the CASL registry invalid
                            markCASLInvalid();
                        }
                    }


                }

                // Returns the result of the last Get, not of the Set; any exception, including a
                // missing Warranty node, becomes E_ERROR.
                return retVal;
            }
            catch (Exception)
            {
                return hpCASL.enReturnCode.E_ERROR;
            }
        }
        private static hpCASL.enReturnCode getWSD()
        {
            try
            {
                string wsdDate;
                hpCASL.IhpCaslDiagnostics caslDiags = null;
                hpCASL.enReturnCode retVal = hpCASL.enReturnCode.E_ERROR;
                XmlDocument resultDoc = new XmlDocument();
                hpCASL.ChpCaslDiagnostics diags = new hpCASL.ChpCaslDiagnostics();
                caslDiags = diags;
                retVal = caslDiags.Get(ref resultDoc);
                if (retVal == hpCASL.enReturnCode.SUCCESS)
                {
                    XmlNamespaceManager nsMgr = CreateNsMgr(resultDoc);
                    string readCASLWarrantyDate = resultDoc.SelectSingleNode("/CASLSchema:GetDiagsDataOutput/CASLSchema:Output/CASLSchema:Data/CASLSchema:Warranty", nsMgr).InnerText;
                    // Picks the decoder by the same "00" marker setWSD uses.
                    if(readCASLWarrantyDate.Contains("00")){
                        wsdDate = convertDateFromLegacyCASL(readCASLWarrantyDate);

                    }else{
                        wsdDate = convertDateFromCASL(readCASLWarrantyDate);
                    }
                    // The file is written only when Get succeeds.
                    writeCASLDateToFile(wsdDate);
                }

                return retVal;
            }
            catch (Exception)
            {
                return hpCASL.enReturnCode.E_ERROR;
            }
        }

        public static XmlNamespaceManager CreateNsMgr(XmlDocument doc)
        {
            // Only a default xmlns on the root element gets the CASLSchema prefix; without one,
            // the prefixed XPath used by callers cannot resolve.
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            // Grab root node and grab namespace attribute
            foreach (XmlAttribute attribute in doc.SelectSingleNode("/*").Attributes)
            {
                if (attribute.Name == "xmlns")
                {
                    // Add the namespace attribute and give it a prefix of CASLSchema
                    nsMgr.AddNamespace("CASLSchema", attribute.Value);
                }
            }
            return nsMgr;
        }

        private static void writeCASLDateToFile(string date)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The path is fixed under the current user's local application data folder.
            string CASLPath = root + "\\MellaDor\\HP Support Framework\\Warranty\\HPCASL.dat";
            
            string[] targetFiles = { CASLPath};

            try{
                // Any exception from the library writer falls back to a plain text write of the
                // same date.
                writeGARRIRAFiles(date, targetFiles);
                
            }catch{
                
                writeAllFiles(targetFiles, date);
            }
            
            
        }

        private static void writeGARRIRAFiles(string date, string[] files)
        {
            HP.ActiveSupportLibrary.Warranty.HPWarranty warranty = new HP.ActiveSupportLibrary.Warranty.HPWarranty();
            warranty.saveWarrantyDate(date, files);

        }

        private static void writeAllFiles(string[] fLocations, string date)
        {
            System.IO.StreamWriter sw = null;
            try
            {
                // Each file is overwritten with the bare date string; the first failure ends the
                // loop and is swallowed.
                for (int i = 0; i < fLocations.Length; i++)
                {
                    String currFile = fLocations[i].ToString();

                    //Write the date to the Warranty Date file
                    sw = new System.IO.StreamWriter(currFile);
                    sw.Write(date);
                    sw.Close();
                }
            }
            catch { }
            finally
            {
                // Closes the writer left over if the loop threw after opening it.
                if (sw != null)
                    sw.Close();
            }
        }

        private static void markCASLInvalid()
        {
            try
            {
                Microsoft.Win32.RegistryKey key;
                // CreateSubKey opens the key or creates it, under the machine hive. Any failure,
                // such as missing rights, is silently ignored.
                key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\" + (set64BitPath() + "MellaDor\\CASLExec"));
                key.SetValue("Invalid", "1");

            }
            catch
            { }

        }
        private static string set64BitPath()
        {

            try
            {
                // An 8-byte pointer means a 64-bit process, and then the Wow6432Node segment is
                // added to the registry path.
                if (IntPtr.Size == 8)
                {               
                    return "Wow6432Node\\";
                }
            
                return "";
            }
            catch
            {
                return "";
            }

        }

    }
}
