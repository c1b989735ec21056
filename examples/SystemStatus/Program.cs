// Example of 013 DorreVan.Common.SystemStatus: initializes the four security applications (from the
// security status server stubs/SecurityStatusServer, else WMI root\SecurityCenter, and AUOptions in
// the registry) and prints their status; then starts the internet monitor and prints the primary
// connection's state (pinging appSetting PingHost); last the state of each gadget of the PC Health & Security
// pages: overall security, drives, HP printers (WMI Win32_Printer), warranty (registry, HP_WSD.dat), battery.
using System;
using System.Threading;
using DorreVan.Common.Content;
using DorreVan.Common.SystemStatus;
using SecurityStatusServer;

namespace SystemStatusExample
{
    class Program
    {
        static void Main(string[] args)
        {
            HPInternetSecurityStatus server = new HPInternetSecurityStatus();

            AntiVirus antiVirus = new AntiVirus();
            SecurityProviderEnum provider = antiVirus.Initialize(server);
            Print("AntiVirus (" + provider + ")", antiVirus);

            InternetSecurity internetSecurity = new InternetSecurity();
            internetSecurity.Initialize(server);
            Print("InternetSecurity", internetSecurity);

            Firewall firewall = new Firewall();
            firewall.Initialize(server);
            Print("Firewall", firewall);

            WindowsAutoUpdate autoUpdate = new WindowsAutoUpdate();
            autoUpdate.Initialize();
            Print("WindowsAutoUpdate", autoUpdate);

            InternetMonitor monitor = new InternetMonitor();
            ConnectionInfo conn = monitor.GetMonitoredPrimaryConnection();
            InternetMonitor.MonitorSpeed(conn);
            Thread.Sleep(1000); // the monitor looks at the connection after half a second
            conn.PerformanceMetrics.RunPings();
            monitor.SetMode(MonitoringMode.Off);
            ContentCategory content = monitor.GetAssociatedContent();
            Console.WriteLine("Connection: " + conn.Type + ", connected " + conn.Connected + ", speed " + conn.Speed
                + ", quality " + conn.PerformanceMetrics.QualityIndex);
            Console.WriteLine("  state " + conn.NetworkState + " (" + conn.ModifierState + "): " + (content == null ? "" : content.Title));

            SecurityManager security = new SecurityManager();
            Console.WriteLine("Security: " + security.OverallState + ": " + Title(security.GetAssociatedContent()));
            foreach (DiskInformation disk in new StorageMonitor().MonitorStorage())
                Console.WriteLine("Drive " + disk.Name + " (" + disk.Type + ")");
            HPPrinters printers = new HPPrinters();
            foreach (HPPrinter printer in printers)
                Console.WriteLine("HP printer " + printer.Name + ": " + printer.State + ": " + Title(printers.GetAssociatedContent(printer)));
            WarrantyInformation warranty = new WarrantyInformation();
            Console.WriteLine("Warranty: " + warranty.Status + ": " + Title(warranty.GetAssociatedContent()) + "; product " + warranty.DisplayProductNumber
                + ", serial " + warranty.DisplaySerialNumber + ", country " + warranty.strCC + ", born on " + (warranty.BornOnDate == DateTime.MinValue ? "" : warranty.BornOnDate.ToShortDateString())
                + ", end " + warranty.DisplayEndDate + ", ESP end " + warranty.DisplayESPEndDate);
            BatteryMonitor battery = new BatteryMonitor();
            Console.WriteLine("Battery: " + battery.Charge + "%, status " + battery.Status);
        }

        static string Title(ContentCategory content)
        {
            return content == null ? "" : content.Title;
        }

        static void Print(string name, SecurityApplication app)
        {
            Console.WriteLine(name + ": " + app.Status + " (state " + app.State + "), provider " + app.Provider + ", "
                + app.DisplayName + " " + app.ProductVersion + ", action " + (app.LaunchApp == null ? "none" : app.LaunchApp.ActionType));
        }
    }
}
