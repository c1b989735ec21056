// Example of 005 ESQuery: asks the entitlement service (appSetting ESQueryUrl) about one unit.
// Usage: ESQueryExample <serial number> [product number] [country code]
using System;
using BRIVAZA;

namespace ESQueryExample
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: ESQueryExample <serial number> [product number] [country code]");
                return;
            }
            // Missing optional arguments take defaults, so "ESQueryExample X1 P2" queries serial
            // X1 with product P2 and country "US", and a serial alone sends an empty product
            // number; the last two arguments are passed as null.
            ESQuery es = new ESQuery(args[0], args.Length > 1 ? args[1] : "", args.Length > 2 ? args[2] : "US", null, null);
            // A non-empty error code ends the run here, so none of the result fields below is
            // printed after a failed query.
            if (es.ErrorCode.Length > 0)
            {
                Console.WriteLine("Error " + es.ErrorCode + ": " + es.ErrorDesc);
                return;
            }
            Console.WriteLine("Product:  " + es.ProductNo + " " + es.ProductDesc + " (unique: " + es.IsUnique + ")");
            Console.WriteLine("Warranty: " + es.WarrantyCd + " " + es.WarrantyDesc);
            Console.WriteLine("Start:    " + es.WarrantyStartDate);
            Console.WriteLine("End:      " + es.WarrantyEndDate);
            Console.WriteLine("Active:   warranty " + es.WarrantyActiveFlag + ", contract " + es.ContractActiveFlag);
        }
    }
}
