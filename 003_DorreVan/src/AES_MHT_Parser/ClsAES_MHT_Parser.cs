/*
 * Builds a lookup URL from a country, a product number and an optional serial number or custom
 * solution id. It downloads the page to a temporary file and parses its lines into a two-column
 * Key/Value DataTable of entitlement fields. metGetEntitlement picks the parser: metReadHTML scans
 * each line for the heading strings in strEntList and reads each value from a line a fixed
 * distance below its heading, while metReadHTML_CSID collects offer end dates per entitlement
 * section and keeps only the latest. The parsers share state through fields: allRead holds the
 * current file's lines, int_g_linecount the matched heading's index, and dtAES the table being
 * filled, which each parse replaces with an empty copy. Errors go to Log.HandleException and are
 * rethrown only when it says so; otherwise a null or partly filled table is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DorreVan.Common.Utility;
using DorreVan.Common.Utility.Logging;

namespace AES_MHT_Parser
{
    /// <summary>
    /// An instance keeps the last parse's lines and table in fields, so calls on one instance
    /// overwrite each other's state; a table already returned stays as it was, because the next
    /// parse swaps in a fresh copy.
    /// </summary>
    public class ClsAES_MHT_Parser
    {
        #region Contant Declaration

        /// <summary>
        /// Value lines are read this many lines below the heading line, or one line further; for a
        /// heading at index 10 that is index 12 or 13.
        /// </summary>
        const int intMHT1 = 2;//Duplicate content was coming in between

        //Headings on HTML page
        public const string strDOL = "Date Of Lookup";
        public const string strCountry = "Country";
        public const string strPN = "Product Number";
        public const string strSN = "Serial Number";
        public const string strPDesc = "Product Description";
        public const string strPLine = "Product Line";
        public const string strWarrCat = "Warranty Category";
        public const string strWarrMsg = "Warning Message";
        public const string strEntType = "Entitlement Type";
        public const string strStatus = "Status";
        public const string strStartDate = "Start Date";
        public const string strEndDate = "End Date";
        public const string strDaysLeft = "Days Left";
        public const string strEntSource = "Entitlement Source";
        public const string strWarrCode = "Warranty Code";
        public const string strGracePeriod = "Grace Period";
        public const string strOfferStatus = "Offer Status";
        public const string strStartDateType = "Start Date Type";
        public const string strOfferStartDate = "Offer Start Date";
        public const string strOfferEndDate = "Offer End Date";
        public const string strOfferLength = "Offer Length";
        public const string strCarePackSerialNumber = "Carepack Serial";
        public const string strServiceContractId = "Service Contract Id";
        public const string strOfferDesc = "Offer Desc";
        public const string strDeliverables = "Deliverables";

        /// <summary>
        /// Section markers for the serial/custom-id parse: a Factory Warranty line opens a base
        /// entry, the other three open care pack entries, and the marker text is written out as the
        /// Entitlement Source value.
        /// </summary>
        public const string BaseProductWarranty = "Factory Warranty";
        public const string CATSCarePack = "CATS Carepack";
        public const string CarePackWarranty = "Carepack Warranty";
        public const string ContractsBundles = "Contracts and Bundles";

        #endregion Contant Declaration

        #region Variables Declaration

        /// <summary>
        /// Lines of the file currently being parsed; set by both read methods and read again by
        /// metSplit_Deliverables when a value runs over several lines.
        /// </summary>
        private String[] allRead;

        /// <summary>
        /// Result table with Key and Value columns; each parse replaces it with an empty clone
        /// before filling it.
        /// </summary>
        private DataTable dtAES;
        /// <summary>
        /// Index in allRead of the heading line last matched by metReadHTML; metSplit_Deliverables
        /// counts continuation lines from it.
        /// </summary>
        private int int_g_linecount;

        #endregion Variables Declaration

        #region Table Declaration

        /// <summary>
        /// Temporary variable to extract datetime from the MHT file
        /// </summary>
        private String[] strEntList = new String[] {strDOL, strCountry, strPN, strSN, strPDesc, strPLine, strWarrCat, strWarrMsg, strEntType, strStatus, strStartDate, strEndDate, strDaysLeft, strEntSource, strWarrCode, strGracePeriod, strOfferStatus, strStartDateType, strOfferStartDate, strOfferEndDate, strOfferLength, strCarePackSerialNumber, strServiceContractId, strOfferDesc, strDeliverables };

        /// <summary>
        /// There are 25 headings on the MHT file, which are disabled once extracted
        /// to avoid repeated extraction
        /// </summary>
        private int[] intTraversed = new int[25];

        #endregion Table Declaration

        // AES URL parameters
        #region URL Declaration

        /// <summary>
        /// IXVEVO URL
        /// </summary>
        private String strHP_URL = String.Empty;

        /// <summary>
        /// AES-TCA Base URL
        /// </summary>
        private string strbase_URL = System.Configuration.ConfigurationManager.AppSettings["AESBaseUrl"] ?? "http://warranty.example/embed/TCA-AES?lc=en&dlc=en&cc=us";

        /// <summary>
        /// Query fragments appended to the base URL by metGetAES_URL, each followed directly by its
        /// value.
        /// </summary>
        private string strPN_URL = "&prodName=";
        private string strSN_URL = "&serialnum=";
        private string strCC_URL = "&cntry=";
        private string strCS_URL = "&custom_solutionid=";
        private string strColon = ":";

        #endregion URL Declaration

        #region Constructor

        public ClsAES_MHT_Parser()
        {
            // create data table

            dtAES = new DataTable();
            // Every row the parsers produce is a pair: the heading text as Key and the extracted
            // text as Value.
            dtAES.Columns.Add("Key");
            dtAES.Columns.Add("Value");
        }

        #endregion Constructor

        #region ClsMHT_Parser Methods

        #region Form AES URL

        /// <summary>
        /// This method will form HTML Page URL.
        /// </summary>
        /// <param name="strCC"></param>
        /// <param name="strPN"></param>
        /// <param name="strSN"></param>
        /// <param name="strCSId"></param>
        /// <returns></returns>
        public String metGetAES_URL(string strCC, string strPN, string strSN, string strCSId)
        {
            // Reset first, so a call with an empty country or product number returns an empty
            // string rather than the previous URL.
            strHP_URL = String.Empty;
            // Only the empty string is rejected, so a null argument passes and is concatenated as
            // nothing.
            if (strCC != string.Empty && strPN != string.Empty)
            {
                if (strSN == string.Empty && strCSId == string.Empty)
                {
                    // Example: country us and product X1 with no serial or id give the base URL
                    // followed by &prodName=X1&cntry=us.
                    strHP_URL = strbase_URL + strPN_URL + strPN + strCC_URL + strCC;
                }
                else if (strSN == string.Empty && strCSId != string.Empty)
                {
                    strHP_URL = strbase_URL + strPN_URL + strPN + strCC_URL + strCC + strCS_URL + strCSId;
                }
                else if (strSN != string.Empty && strCSId == string.Empty)
                {
                    strHP_URL = strbase_URL + strPN_URL + strPN + strSN_URL + strSN + strCC_URL + strCC;
                }
                else
                {
                    // With both a serial and a custom id the order is product, serial, country,
                    // id; metGetEntitlement later routes on the words serialnum and custom in this
                    // URL.
                    strHP_URL = strbase_URL + strPN_URL + strPN + strSN_URL + strSN + strCC_URL + strCC + strCS_URL + strCSId;
                }
            } return strHP_URL;
        }

        #endregion Fom AES URL

        #region Get Entitlement
        // create TEMP mht file from URL

        /// <summary>
        /// This method fetches HTML from the URL and stores it as a file.
        /// Also parses the HTML file to create the AES Data Table
        /// </summary>
        /// <param name="strAES_URL_p"></param>
        /// <returns></returns>
        public System.Data.DataTable metGetEntitlement(String strAES_URL_p)
        {
            //Issue Fix for Oct 2012 Release: 
            string strTempFileName = Path.Combine(Path.GetTempPath(), "AES_Temp.mht");

            // Stays null if anything below throws and HandleException asks for no rethrow, so
            // callers get null on failure.
            DataTable  dtEntitleData = null;

            try
            {
                // create a client
                WebClient wcClient = new WebClient();

                // retrieve data as a string
                Stream stmStream = wcClient.OpenRead(strAES_URL_p);
                StreamReader srReader = new StreamReader(stmStream);

                //Issue Fix for Oct 2012 Release
                if (File.Exists(strTempFileName))
                {
                    File.Delete(strTempFileName);
                }

                StreamWriter sw = new StreamWriter(strTempFileName);
                string strResult = srReader.ReadLine();

                // Copies the page line by line; the finally closes writer and reader even if a
                // write fails, so the file is complete and released before it is read back.
                try
                {
                    while (strResult != null)
                    {
                        sw.WriteLine(strResult);
                        strResult = srReader.ReadLine();
                    }
                }
                finally
                {
                    sw.Close();
                    srReader.Close();
                }

                // URLs from metGetAES_URL that carry a serial number or custom id go to the
                // end-date parser; product-number-only URLs go to the heading scanner.
                if (strAES_URL_p.Contains("custom") || strAES_URL_p.Contains("serialnum"))
                {
                    dtEntitleData = metReadHTML_CSID(strTempFileName);
                }
                else
                {
                    dtEntitleData = metReadHTML(strTempFileName); // call for read
                }
            }
            catch (Exception ex)
            {
                Boolean rethrow = Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                {
                    throw;
                }
            }
            finally
            {
                //Issue Fix for Oct 2012 Release
                if (File.Exists(strTempFileName))
                {
                    File.Delete(strTempFileName);
                }
            }
            return dtEntitleData;
        }
        #endregion Get Entitlement

        #region Read MHT PN
        /// <summary>
        /// Reads HTML and sends it for Parsing
        /// </summary>
        /// <param name="p_strFilePath"></param>
        /// <returns></returns>
        public DataTable metReadHTML(String p_strFilePath)
        {
            try
            {
                // create reader & open file
                string strFile = p_strFilePath;
                // Index of readStr in allRead, advanced at the end of each pass so value lines can
                // be addressed relative to the heading.
                int intLineFinder = 0;
                int intLoopTrav = 0;
                // The array length must match strEntList, since slot i marks heading i as done.
                intTraversed = new int[25]; // each lookup extracts the headings again, into a table of its own
                // Clone copies only the Key/Value columns, so the results start empty.
                dtAES = dtAES.Clone();

                try
                {
                    allRead = File.ReadAllLines(strFile);
                }
                catch (Exception ex)
                {
                    Log.Error("Invalid file,AES Parsing Error" + ex);
                    MessageBox.Show("Invalid file", "AES Parsing Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Boolean rethrow = Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                    if (rethrow)
                    {
                        throw;
                    }
                }

                // Each line claims at most one heading: the first one in strEntList order that it
                // contains and that has not been extracted yet.
                foreach (string readStr in allRead)
                {
                    intLoopTrav = 0;

                    while (intLoopTrav < strEntList.Length)
                    {
                        // Matching is by substring, so list order decides: a line with Offer
                        // Status is claimed by Status while Status is still open, and Offer End
                        // Date by End Date likewise.
                        if (readStr.IndexOf(strEntList[intLoopTrav]) != -1 && intTraversed[intLoopTrav] == 0)
                        {
                            intTraversed[intLoopTrav] = 1; // heading is extracted only once, avoids duplicated content further down

                            // Recorded before any value is extracted, because
                            // metSplit_Deliverables reads continuation lines relative to this
                            // index.
                            int_g_linecount = intLineFinder;

                            {
                                string strValue;

                                // These headings always take their value from the third line below
                                // the heading.
                                if (strEntList[intLoopTrav] == strPDesc || strEntList[intLoopTrav] == strWarrCat || strEntList[intLoopTrav] == strEntType || strEntList[intLoopTrav] == strEntSource || strEntList[intLoopTrav] == strStartDateType || strEntList[intLoopTrav] == strOfferStartDate || strEntList[intLoopTrav] == strCarePackSerialNumber || strEntList[intLoopTrav] == strServiceContractId)
                                {
                                    strValue = metSplit(strEntList[intLoopTrav], allRead[intLineFinder + intMHT1 + 1]);
                                }
                                else if (strEntList[intLoopTrav] == strStatus || strEntList[intLoopTrav] == strOfferStatus)
                                {
                                    // Status values are looked for two lines down, then three; a
                                    // heading near the end of the file makes the index run past
                                    // allRead, and the outer catch ends the parse.
                                    String strStatusLine = allRead[intLineFinder + intMHT1]; // the same line as readstr popup the value

                                    if (!strStatusLine.Contains("NO") && !strStatusLine.Contains("YES"))
                                    {
                                        strStatusLine = allRead[intLineFinder + intMHT1 + 1];
                                    }
                                    // NO is tested before YES, both as case-sensitive substrings,
                                    // so a line with both yields NO; if neither is present the
                                    // whole line becomes the value.
                                    if (strStatusLine.Contains("NO"))
                                    {
                                        strStatusLine = strStatusLine.Substring(strStatusLine.IndexOf("NO"), 2);
                                    }
                                    else if (strStatusLine.Contains("YES"))
                                    {
                                        strStatusLine = strStatusLine.Substring(strStatusLine.IndexOf("YES"), 3);
                                    }
                                    strValue = strStatusLine;
                                }
                                else if (strEntList[intLoopTrav] == strDeliverables)
                                {
                                    // When the line two below contains this marker character, the
                                    // value is taken from the next line instead.
                                    if (allRead[intLineFinder + intMHT1].Contains("�"))
                                    {
                                        // it is in next line
                                        strValue = metSplit_Deliverables(strEntList[intLoopTrav], allRead[intLineFinder + intMHT1 + 1]);
                                    }
                                    else
                                    {
                                        strValue = metSplit_Deliverables(strEntList[intLoopTrav], allRead[intLineFinder + intMHT1]);
                                    }
                                }
                                else if (strEntList[intLoopTrav] == strWarrMsg)
                                {
                                    // The warning message is always read from the third line below
                                    // and may continue over further lines.
                                    strValue = metSplit_Deliverables(strEntList[intLoopTrav], allRead[intLineFinder + intMHT1 + 1]);
                                }
                                else
                                {
                                    // Same rule as for Deliverables: if the marker character is on
                                    // the line two below, the line after it holds the value.
                                    if (allRead[intLineFinder + intMHT1].Contains("�"))
                                    {
                                        strValue = metSplit(strEntList[intLoopTrav], allRead[intLineFinder + intMHT1 + 1]);
                                    }
                                    else
                                    {
                                        strValue = metSplit(strEntList[intLoopTrav], allRead[intLineFinder + intMHT1]);
                                    }
                                }

                                dtAES.Rows.Add(dtAES.NewRow());
                                // The Carepack Serial heading is stored with Number appended,
                                // giving the key Carepack Serial Number.
                                if (strEntList[intLoopTrav] == strCarePackSerialNumber)
                                {
                                    dtAES.Rows[dtAES.Rows.Count - 1][0] = strEntList[intLoopTrav] + " Number";
                                }
                                else
                                {
                                    dtAES.Rows[dtAES.Rows.Count - 1][0] = strEntList[intLoopTrav];
                                }
                                dtAES.Rows[dtAES.Rows.Count - 1][1] = strValue;
                            }

                            // Once one heading has been extracted from a line, the other headings
                            // are not checked against it.
                            break;
                        }
                        intLoopTrav++;
                    }
                    intLineFinder++;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including an index past the end of allRead, stops the scan; rows
                // added so far stay in dtAES and are returned unless a rethrow is asked for.
                Log.Error("Error on Parsing-" + ex);
                MessageBox.Show("Error on Parsing ");
                Boolean rethrow = Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                {
                    throw;
                }
            }
            return dtAES;
        }
        #endregion Read MHT PN
        #region Read MHT CSID

        /// <summary>
        /// Passes the HTML for CSID or Special IDs
        /// </summary>
        /// <param name="p_strFilePath"></param>
        /// <returns></returns>
        public DataTable metReadHTML_CSID(String p_strFilePath)
        {
            try
            {
                // MetFetchEndDates fills this table through its parameter and MetPushEndDates
                // through the field; both refer to this same object.
                dtAES = dtAES.Clone(); // a table of its own for each lookup
                allRead = File.ReadAllLines(p_strFilePath);
                // The scan starts at index 0, so every line of the file is searched.
                MetFetchEndDates(dtAES, allRead[0], allRead, 0);
            }
            catch (Exception ex)
            {
                Log.Error("Invalid file, AES Parsing Error" + ex);
                MessageBox.Show("Invalid file", "AES Parsing Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Boolean rethrow = Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                {
                    throw;
                }
            }

            return dtAES;
        }
        #endregion Read MHT CSID

        #region Split
        /// <summary>
        /// Splits general format HTML Meta Tags
        /// </summary>
        /// <param name="heading"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public string metSplit(String heading, String str)
        {
            string strFinalOutput = "";

            string pattern = "<";

            int openTagIndex = 0;
            int closeTagIndex = 0;
            // 4 is the length of <TD>, the tag expected to open the value.
            int offset = 4;

            MatchCollection matches = Regex.Matches(str, pattern);
            // With fewer than two '<' both indices stay 0 and Substring gets a length of -4 and
            // throws; the catch logs the line and returns an empty string unless a rethrow is
            // asked for.
            if (matches.Count > 1)
            {
                openTagIndex = matches[0].Index;
                closeTagIndex = matches[1].Index;
            }
            try
            {
                // Example: <TD>1234</TD> has '<' at 0 and 8, so Substring(4, 4) gives 1234.
                strFinalOutput = str.Substring((openTagIndex + offset), ((closeTagIndex - openTagIndex) - offset));
                return strFinalOutput;
            }
            catch (Exception ex)
            {
                Log.Error(str + ", Error-" + ex);
                Boolean rethrow = Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if (rethrow)
                {
                    throw;
                }
            }
            return strFinalOutput;
        }


        /// <summary>
        /// Handles Deliverables data which can span across lines
        /// </summary>
        /// <param name="heading"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public string metSplit_Deliverables(String heading, String str)
        {
            string strOut = "";
            string strOut_Append = "";
            string openTag = "<TD>";
            string closeTag = "</TD>";
            string breakTag = "<br>";

            int openTagIndex = 0;
            int closeTagIndex = 0;
            int offset = 4;

            string[] apdData = new string[0];

            // The opening tag is found case-insensitively; if it is absent its index stays 0 and
            // the value starts at position 4.
            MatchCollection openTagMatches = Regex.Matches(str, openTag, RegexOptions.IgnoreCase);
            MatchCollection closeTagMatches = Regex.Matches(str, closeTag, RegexOptions.IgnoreCase);

            if (openTagMatches.Count > 0)
            {
                openTagIndex = openTagMatches[0].Index;
            }

            // When the closing tag is on the same line, the value is the text between the first
            // <TD> and the first </TD>.
            if (closeTagMatches.Count > 0)
            {
                closeTagIndex = closeTagMatches[0].Index;

                // Example: <TD>A<br>B</TD> has </TD> at 10, so Substring(4, 6) gives A<br>B, and
                // removing the first <br> leaves AB.
                strOut = str.Substring((openTagIndex + offset), ((closeTagIndex - openTagIndex) - offset));

                if (strOut.Contains(breakTag))
                {
                    // Only the first <br> is removed, and this check is case-sensitive.
                    strOut = strOut.Remove(strOut.IndexOf(breakTag), breakTag.Length);
                }

                return strOut;
            }
            else
            {
                // The first search already found no closing tag, so this one finds none either and
                // the loop always runs at least once; inside it the tag must match case exactly.
                closeTagMatches = Regex.Matches(str, closeTag); //Have to do simple search for </TD> WRT Deliverables
                int incr = 1;
                string aesdata = "";
                // Collects the current line, then moves on to later lines until one contains
                // </TD>; if none does, the index runs past allRead and the exception reaches the
                // caller's catch.
                while (closeTagMatches.Count == 0) //Loop till </TD> is not found
                {
                    //Add this line and Resize the array by 1 to Hold each line
                    Array.Resize<string>(ref apdData, apdData.Length + 1);
                    apdData[apdData.Length - 1] = str;

                    //get the next line
                    aesdata = allRead[int_g_linecount + intMHT1 + incr];

                    // An identical next line is skipped; in the heading+3 case this skips the
                    // repeat, so heading+4 is used and incr ends at 3.
                    if (aesdata == str) //Sometimes you will get data duplicated in 2 lines
                    {
                        incr = incr + 1;
                        aesdata = allRead[int_g_linecount + intMHT1 + incr];
                    }
                    incr = incr + 1;

                    str = aesdata; // for regex
                    closeTagMatches = Regex.Matches(str, closeTag);

                    if (closeTagMatches.Count > 0)
                    {
                        //if </TD> is found, then exit from here....
                        Array.Resize<string>(ref apdData, apdData.Length + 1);
                        // From the closing line only the text before </TD> is kept, with leading
                        // blanks trimmed.
                        apdData[apdData.Length - 1] = str.Substring(0, str.IndexOf(closeTag)).TrimStart();
                    }
                }
            }

            // Each collected line is cleaned according to the heading and appended with leading
            // blanks trimmed and no separator between lines.
            foreach (string aRow in apdData)
            {
                if (heading == strDeliverables)
                {
                    // The <br> is found on a lower-cased copy and removed as 4 characters at that
                    // index; then the first '=' and the first exact-case <TD> are removed.
                    if (aRow.ToLower().Contains(breakTag))
                    {
                        strOut_Append = aRow.Remove(aRow.ToLower().IndexOf(breakTag), 4);

                        strOut_Append = strOut_Append.Remove(strOut_Append.IndexOf("="), 1);

                        if (strOut_Append.Contains(openTag))
                        {
                            strOut_Append = strOut_Append.Remove(strOut_Append.IndexOf(openTag), 4);
                        }
                    }
                    else if (aRow.Contains(openTag))
                    {
                        strOut_Append = aRow.Remove(aRow.IndexOf(openTag), 4);
                    }
                    else if (aRow.Contains("="))
                    {
                        strOut_Append = aRow.Remove(aRow.IndexOf("="), 1);
                    }
                    else
                    {
                        strOut_Append = aRow;
                    }
                }
                else if (heading == strWarrMsg)
                {

                    // Warning message lines lose their first '=' and then a first <TD>; lines
                    // without '=' are kept whole, even if they hold a <TD>.
                    if (aRow.Contains("="))
                    {
                        strOut_Append = aRow.Remove(aRow.IndexOf("="), 1);
                        if (strOut_Append.Contains(openTag))
                        {
                            strOut_Append = strOut_Append.Remove(strOut_Append.IndexOf(openTag), 4);
                        }
                    }
                    else
                    {
                        strOut_Append = aRow;
                    }
                }

                strOut_Append = strOut_Append.TrimStart();
                strOut = strOut + strOut_Append;
            }

            return strOut;
        }
        #endregion Split

        #region End Date
        /// <summary>
        /// Fetches the right End Date from MHT
        /// as no direct End Date available in all combinations
        /// </summary>
        /// <param name="dtAES"></param>
        /// <param name="strCurrent"></param>
        /// <param name="alllines"></param>
        /// <param name="currIndex"></param>
        private void MetFetchEndDates(DataTable dtAES, string strCurrent, string[] alllines, int currIndex)
        {

            try
            {
                // Switches from base-warranty mode to care-pack mode once any care pack section is
                // seen, and never switches back.
                bool flgCATS = false;
                // Care pack sections are only recognised after the first Offer End Date has been
                // found in base-warranty mode.
                bool flgLookUpOfferEndDate = false;
                string strSearchLine = "";
                ClsAESDates[] objArrayCATS = new ClsAESDates[0];
                ClsAESDates[] objArrayPSP = new ClsAESDates[0];

                for (int rdLine = currIndex; rdLine < alllines.Length; rdLine++)
                {
                    strSearchLine = alllines[rdLine];

                    // Each Factory Warranty line starts a new base entry; later end dates attach
                    // to the newest one.
                    if (strSearchLine.Contains(BaseProductWarranty))
                    {
                        Array.Resize<ClsAESDates>(ref objArrayPSP, objArrayPSP.Length + 1);
                        objArrayPSP[objArrayPSP.Length - 1] = new ClsAESDates();
                        objArrayPSP[objArrayPSP.Length - 1].EntitlementSource = BaseProductWarranty;
                    }

                    // In base-warranty mode each Offer End Date sets the newest base entry's date
                    // from the third line below, overwriting any earlier value; if no Factory
                    // Warranty line came first, indexing the empty array throws and the catch logs
                    // it, leaving no rows.
                    if (strSearchLine.Contains(strOfferEndDate) && flgCATS == false)
                    {
                        flgLookUpOfferEndDate = true;
                        objArrayPSP[objArrayPSP.Length - 1].EndDate = metSplit(strOfferEndDate, alllines[rdLine + intMHT1 + 1]); //Set in the Obj
                    }

                    if (flgLookUpOfferEndDate == true)
                    {
                        // Each of the three section markers adds a care pack entry named after
                        // itself; a line holding more than one marker adds one entry per marker.
                        if (strSearchLine.Contains(CATSCarePack))
                        {
                            flgCATS = true;
                            Array.Resize<ClsAESDates>(ref objArrayCATS, objArrayCATS.Length + 1);
                            objArrayCATS[objArrayCATS.Length - 1] = new ClsAESDates();
                            objArrayCATS[objArrayCATS.Length - 1].EntitlementSource = CATSCarePack;
                        }

                        if (strSearchLine.Contains(CarePackWarranty))
                        {
                            flgCATS = true;
                            Array.Resize<ClsAESDates>(ref objArrayCATS, objArrayCATS.Length + 1);
                            objArrayCATS[objArrayCATS.Length - 1] = new ClsAESDates();
                            objArrayCATS[objArrayCATS.Length - 1].EntitlementSource = CarePackWarranty;
                        }

                        if (strSearchLine.Contains(ContractsBundles))
                        {
                            flgCATS = true;
                            Array.Resize<ClsAESDates>(ref objArrayCATS, objArrayCATS.Length + 1);
                            objArrayCATS[objArrayCATS.Length - 1] = new ClsAESDates();
                            objArrayCATS[objArrayCATS.Length - 1].EntitlementSource = ContractsBundles;
                        }

                        // In care-pack mode each Offer End Date fills the newest care pack entry,
                        // again from the third line below.
                        if (strSearchLine.Contains(strOfferEndDate))
                        {
                            if (flgCATS == true)
                            {
                                objArrayCATS[objArrayCATS.Length - 1].EndDate = metSplit(strOfferEndDate, alllines[rdLine + intMHT1 + 1]); //Set in the Obj
                            }
                        }
                    }
                }

                // Base entries are pushed first, so their End Date row comes before the care pack
                // rows; both pushes happen only after the whole scan succeeds.
                MetPushEndDates(objArrayPSP);
                MetPushEndDates(objArrayCATS);

            }
            catch (Exception x1)
            {
                // Any failure, including an unparsable date during the pushes, is logged at info
                // level and swallowed, so metReadHTML_CSID returns whatever rows were added before
                // it.
                Log.Info(x1.Message);
            }
        }


        /// <summary>
        /// we got the endate , need to sort out which is latest one
        /// </summary>
        /// <param name="objAESDates"></param>
        private void MetPushEndDates(ClsAESDates[] objAESDates)
        {
            // Collects every non-null end date as a DateTime; a string DateTime.Parse cannot read
            // throws up to MetFetchEndDates.
            ArrayList arrEndDates = new ArrayList();
            foreach (ClsAESDates objAESDateItem in objAESDates)
            {
                if (objAESDateItem.EndDate != null)
                {
                    arrEndDates.Add(DateTime.Parse(objAESDateItem.EndDate));
                }
            }

            // Sort followed by Reverse puts the latest date at index 0.
            arrEndDates.Sort();
            arrEndDates.Reverse();

            // intA is not changed below, so every entry is compared with the latest date only.
            int intA = 0; //Incrementor for the Extracted End Dates
            // The first entry in array order whose date matches the latest by calendar day writes
            // rows, and the loop stops; an empty array or all-null dates add nothing. Example:
            // base end dates d1 and a later d2 write one End Date row with d2's text.
            foreach (ClsAESDates objAESDateItem in objAESDates)
            {
                if (objAESDateItem.EndDate != null)
                {
                    DateTime objDtMHT = DateTime.Parse(objAESDateItem.EndDate);
                    if (objDtMHT.Date.Equals(((DateTime)arrEndDates[intA]).Date))
                    {
                        // A base entry writes a single End Date row; a care pack entry writes its
                        // source under Entitlement Source and its date under ESP End Date.
                        if (objAESDateItem.EntitlementSource == BaseProductWarranty)
                        {
                            dtAES.Rows.Add();
                            dtAES.Rows[dtAES.Rows.Count - 1][0] = strEndDate;
                            // The original string is written rather than the parsed DateTime, so
                            // the page's own date format is kept.
                            dtAES.Rows[dtAES.Rows.Count - 1][1] = objAESDateItem.EndDate;
                        }
                        else
                        {
                            dtAES.Rows.Add();
                            dtAES.Rows[dtAES.Rows.Count - 1][0] = strEntSource;
                            dtAES.Rows[dtAES.Rows.Count - 1][1] = objAESDateItem.EntitlementSource;

                            dtAES.Rows.Add();
                            dtAES.Rows[dtAES.Rows.Count - 1][0] = "ESP End Date";
                            dtAES.Rows[dtAES.Rows.Count - 1][1] = objAESDateItem.EndDate;
                        }
                        break;
                    }
                }
            }
        }
        #endregion End Date

        #endregion ClsMHT_Parser Methods
    }
}
