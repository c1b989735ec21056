/*
 * Holds compile-time string constants: four status labels, two result levels and one application
 * name.
 */
namespace DorreVan.Common.Messaging.Clients
{
    static class ASL_C
    {
        public const string OK = "Good";
        public const string WARN = "Fair";
        public const string CRITICAL = "Poor";
        public const string NA = "Invalid";

        /// <summary>
        /// Result levels, kept separate from the status labels above.
        /// </summary>
        public const string RESULT_CRIT = "Critical";
        public const string RESULT_REC = "Recommended";
        public const string APP_NAME = "HPHC";
    }
}
