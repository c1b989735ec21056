namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// the state of a printer, numbered as WMI's Win32_Printer PrinterStatus.
    /// </summary>
    public enum PrinterState
    {
        Other = 1,
        Unknown,
        Idle,
        Printing,
        WarmUp,
        StoppedPrinting,
        Offline
    }

    /// <summary>
    /// One HP printer of the machine.
    /// </summary>
    public class HPPrinter
    {
        public HPPrinter(string name, PrinterState state)
        {
            Name = name;
            State = state;
        }

        public string Name { get; private set; }

        public PrinterState State { get; private set; }

        // the printer list shows the printer's name
        public override string ToString()
        {
            return Name;
        }
    }
}
