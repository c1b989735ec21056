using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management;
using DorreVan.Common.Content;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// The gadget behind the Printer Status page: the HP printers that WMI (Win32_Printer) lists.
    /// </summary>
    public class HPPrinters : ObservableCollection<HPPrinter>
    {
        /// <summary>
        /// the printer states content, loaded on demand.
        /// </summary>
        private CategoryCollection m_col = null;

        private bool readyToBind = false;

        // INotifyPropertyChanged notification of the gadget's own properties
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lists the printers whose driver is an HP one.
        /// </summary>
        public HPPrinters()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, DriverName, PrinterStatus FROM Win32_Printer");
                foreach (ManagementObject printer in searcher.Get())
                {
                    string driver = printer["DriverName"] as string;
                    if (driver != null && driver.StartsWith("HP", StringComparison.OrdinalIgnoreCase))
                    {
                        Add(new HPPrinter((string)printer["Name"], (PrinterState)Convert.ToInt32(printer["PrinterStatus"])));
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType()))
                    throw;
            }
            ReadyToBind = true;
        }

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
        /// This method gets the category of PrinterStates.xml named after the printer's state ("None" without a printer).
        /// </summary>
        /// <param name="printer">the printer, null when none is selected.</param>
        /// <returns>the content, null when there is none.</returns>
        public ContentCategory GetAssociatedContent(HPPrinter printer)
        {
            if (m_col == null)
            {
                try
                {
                    m_col = CategoryCollection.Load("PrinterStates.xml");
                }
                catch (Exception e)
                {
                    if (Log.HandleException(e, GetType()))
                        throw;
                    return null;
                }
            }
            return CategoryCollection.GetCategoryFromColl(m_col, printer == null ? "None" : printer.State.ToString());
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
