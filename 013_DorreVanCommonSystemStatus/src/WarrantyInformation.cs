using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using DorreVan.Common.Content;
using DorreVan.Common.Utility.Logging;
using Microsoft.Win32;
using nsRegistry;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// The gadget behind the Warranty page: the product number, serial number and country of the machine
    /// (HKLM System Properties), its born-on date (the warranty start date the warranty tool keeps in HP_WSD.dat),
    /// its warranty end dates (HKCU IXVEVO Advisor) and the user's PII answer (WarrantyPII).
    /// </summary>
    public class WarrantyInformation : INotifyPropertyChanged
    {
        /// <summary>
        /// the state of the warranty.
        /// </summary>
        public enum WarrantyStatus
        {
            /// <summary>no born-on date and no end date are known.</summary>
            Unknown,
            /// <summary>only the born-on date is known; the end dates are still to be fetched.</summary>
            Calculated,
            /// <summary>the last end date has passed.</summary>
            OutOfWarranty,
            /// <summary>the warranty runs on: no out-of-warranty state is available yet.</summary>
            Unavailable
        }

        private const string strSYSTEMPROPERTIES = @"HKEY_LOCAL_MACHINE\SOFTWARE\MellaDor\System Properties";
        private const string strHPCUADVISOR = @"HKEY_CURRENT_USER\SOFTWARE\MellaDor\IXVEVO Advisor";

        /// <summary>
        /// the warranty states content, loaded on demand.
        /// </summary>
        private CategoryCollection m_col = null;

        private bool readyToBind = false;

        // INotifyPropertyChanged notification
        public event PropertyChangedEventHandler PropertyChanged;

        public WarrantyInformation()
        {
            strCSID = string.Empty;
            Reinitialize();
            ReadyToBind = true;
        }

        public string strPN { get; private set; }

        public string strSN { get; private set; }

        public string strCC { get; private set; }

        /// <summary>
        /// the customer-specific id of the warranty lookup; the suite keeps none.
        /// </summary>
        public string strCSID { get; private set; }

        public DateTime BornOnDate { get; private set; }

        public DateTime EndDate { get; set; }

        public DateTime ESPEndDate { get; set; }

        /// <summary>
        /// the last entitlement fetched (Key and Value columns).
        /// </summary>
        public DataTable AESData { get; set; }

        /// <summary>
        /// true when the PII request is in use: the key that holds the user's answer is there.
        /// </summary>
        public bool BlnPII { get; private set; }

        /// <summary>
        /// true when the user answered "always send".
        /// </summary>
        public bool BlnPIIAlways { get; private set; }

        /// <summary>
        /// true when the user's permanent answer is stored.
        /// </summary>
        public bool BlnPIIPermAccessExists { get; private set; }

        public bool ReadyToBind
        {
            get { return readyToBind; }
            set
            {
                if (readyToBind != value)
                {
                    readyToBind = value;
                    NotifyPropertyChanged("ReadyToBind");
                }
            }
        }

        /// <summary>
        /// the time since the born-on date; zero when it is not known.
        /// </summary>
        public TimeSpan DaysPassed
        {
            get { return BornOnDate == DateTime.MinValue ? TimeSpan.Zero : DateTime.Today - BornOnDate; }
        }

        public WarrantyStatus Status
        {
            get
            {
                DateTime lastEndDate = EndDate > ESPEndDate ? EndDate : ESPEndDate;
                if (lastEndDate != DateTime.MinValue)
                {
                    return lastEndDate < DateTime.Today ? WarrantyStatus.OutOfWarranty : WarrantyStatus.Unavailable;
                }
                return BornOnDate == DateTime.MinValue ? WarrantyStatus.Unknown : WarrantyStatus.Calculated;
            }
        }

        public string DisplayEndDate
        {
            get { return EndDate == DateTime.MinValue ? String.Empty : EndDate.ToShortDateString(); }
        }

        public string DisplayESPEndDate
        {
            get { return ESPEndDate == DateTime.MinValue ? String.Empty : ESPEndDate.ToShortDateString(); }
        }

        public string DisplayProductNumber
        {
            get { return strPN; }
        }

        public string DisplaySerialNumber
        {
            get { return strSN; }
        }

        /// <summary>
        /// Reads the warranty information again from its sources; end dates the registry does not hold are kept.
        /// </summary>
        public void Reinitialize()
        {
            ClsRegistry objreg = new ClsRegistry();
            WarrantyPII objWarrantyPII = new WarrantyPII();
            try
            {
                RegistryKey key = objreg.MetOpenKey(strSYSTEMPROPERTIES, false);
                strPN = key == null ? string.Empty : objreg.MetGetValue("productnumber", key);
                strSN = key == null ? string.Empty : objreg.MetGetValue("serialnumber", key);
                strCC = key == null ? string.Empty : objreg.MetGetValue("country", key);
                objreg.MetCloseKey(key);

                BornOnDate = DateTime.MinValue;
                string strWSDFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MellaDor\\HP Support Framework\\Warranty\\HP_WSD.dat";
                DateTime dBornOn;
                if (File.Exists(strWSDFile) && DateTime.TryParseExact(File.ReadAllText(strWSDFile).Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dBornOn))
                {
                    BornOnDate = dBornOn;
                }

                key = objreg.MetOpenKey(objWarrantyPII.PIIparentpath, false) ?? objreg.MetOpenKey(objWarrantyPII.PIIparentpath2, false);
                BlnPII = key != null;
                RegistryKey piiKey = key == null ? null : key.OpenSubKey(objWarrantyPII.PIIkeyname);
                string strAlways = piiKey == null ? null : piiKey.GetValue(objWarrantyPII.PIIAlways) as string;
                BlnPIIPermAccessExists = strAlways != null;
                BlnPIIAlways = "true".Equals(strAlways, StringComparison.OrdinalIgnoreCase);
                objreg.MetCloseKey(piiKey);
                objreg.MetCloseKey(key);

                MetReadEndDateFromRegistry(objreg);
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType()))
                    throw;
            }
            NotifyPropertyChanged("Status");
        }

        /// <summary>
        /// Reads the end dates kept in HKCU IXVEVO Advisor (BaseWarrantyEndDate, ESPWarrantyEndDate).
        /// </summary>
        /// <param name="objreg">the registry to read.</param>
        /// <returns>true when the base warranty end date was read.</returns>
        public bool MetReadEndDateFromRegistry(ClsRegistry objreg)
        {
            RegistryKey key = objreg.MetOpenKey(strHPCUADVISOR, false);
            if (key == null)
            {
                return false;
            }
            try
            {
                string strBaseEndDate = objreg.MetGetValue("BaseWarrantyEndDate", key);
                string strESPEndDate = objreg.MetGetValue("ESPWarrantyEndDate", key);
                if (strESPEndDate != string.Empty)
                {
                    ESPEndDate = Convert.ToDateTime(strESPEndDate, CultureInfo.CurrentCulture);
                }
                if (strBaseEndDate == string.Empty)
                {
                    return false;
                }
                EndDate = Convert.ToDateTime(strBaseEndDate, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType()))
                    throw;
                return false;
            }
            finally
            {
                objreg.MetCloseKey(key);
            }
        }

        /// <summary>
        /// Keeps the end dates of an entitlement ('End Date', 'ESP End Date') in HKCU IXVEVO Advisor.
        /// </summary>
        /// <param name="dtblEntitlement">the entitlement (Key and Value columns).</param>
        public void SaveWarrantyInfo(DataTable dtblEntitlement)
        {
            ClsRegistry objreg = new ClsRegistry();
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MellaDor\IXVEVO Advisor");
                DataRow[] dr = dtblEntitlement.Select("Key= 'End Date'");
                if (dr.Length > 0)
                {
                    objreg.MetSetValue("BaseWarrantyEndDate", Convert.ToString(dr[0][1]), key);
                }
                dr = dtblEntitlement.Select("Key= 'ESP End Date'");
                if (dr.Length > 0)
                {
                    objreg.MetSetValue("ESPWarrantyEndDate", Convert.ToString(dr[0][1]), key);
                }
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType()))
                    throw;
            }
            finally
            {
                objreg.MetCloseKey(key);
            }
        }

        /// <summary>
        /// This method gets the category of WarrantyStates.xml named after the warranty status.
        /// </summary>
        /// <returns>the content, null when there is none.</returns>
        public ContentCategory GetAssociatedContent()
        {
            if (m_col == null)
            {
                try
                {
                    m_col = CategoryCollection.Load("WarrantyStates.xml");
                }
                catch (Exception e)
                {
                    if (Log.HandleException(e, GetType()))
                        throw;
                    return null;
                }
            }
            return CategoryCollection.GetCategoryFromColl(m_col, Status.ToString());
        }

        // handle notifying the bindings in the UI that we have changed.
        private void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
