// Example of 009 PririVio: reads the HP Support Framework's configuration through ConfigHelper and
// ContactHelper (stubs/Configurator: the file of DORREVAN_CONFIGURATOR_FILE, else the shipped sample).
// Usage: PririVioExample [warranty]   (warranty: ConfigHelper(true) also runs the warranty tool with /a)
using System;
using System.Collections;
using Configurator;
using PririVio;

namespace PririVioExample
{
    /// <summary>
    /// Prints the warranty settings, the warranty tool's command line, a French title and the
    /// contact and warranty-box service lists that ConfigHelper and ContactHelper return. The first
    /// argument "warranty" selects the ConfigHelper(bool) constructor. Join turns each list into
    /// one comma-separated line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Length is tested before args[0] is read, so running with no arguments takes the
            // parameterless constructor and does not throw.
            ConfigHelper config = args.Length > 0 && args[0] == "warranty" ? new ConfigHelper(true) : new ConfigHelper();
            Warranty warranty = config.getWarrantyProperties();
            Console.WriteLine("Location:      " + config.getCurrentLocation());
            Console.WriteLine("Warranty:      Button " + warranty.Button + ", SNMfgDate " + warranty.SNMfgDate + ", WSDInitial " + warranty.WSDInitial);
            Console.WriteLine("Check rule:    LastCheck " + warranty.CheckRule.LastCheck + ", SystemAge " + warranty.CheckRule.SystemAge
                + ", UserChecks " + warranty.CheckRule.UserChecks + ", MinExpiration " + warranty.CheckRule.MinExpiration);
            Console.WriteLine("Backups:       " + Join(warranty.WSDBackup));
            // The path is joined straight onto the name with no separator, so the output reads as
            // one path only when the path is empty or ends in a separator.
            Console.WriteLine("Warranty tool: " + config.getExecutablePath("Warranty") + config.getExecutableName("Warranty") + " " + config.getExecutableArguments("Warranty"));
            // A null title prints as nothing, because string concatenation treats null as empty.
            Console.WriteLine("Title fr-FR:   " + config.getLocalization("Warranty", "fr-FR"));

            ContactHelper contact = new ContactHelper();
            Console.WriteLine("Contact:       " + Join(contact.getContactServices()));
            Console.WriteLine("Warranty box:  " + Join(contact.getWarrantyBoxServices()));
        }

        static string Join(ArrayList list)
        {
            // ToArray(typeof(string)) throws InvalidCastException if any element is not a string.
            // An empty list gives an empty line.
            return String.Join(", ", (string[])list.ToArray(typeof(string)));
        }
    }
}
