using System;

namespace nsRegistry
{
    /// <summary>
    /// Class with general String used in DorreVan
    /// </summary>
    public class ClsStrings
    {
        #region Constructor
        public ClsStrings()
        {
        }
        #endregion Constructor
        public static String strHPSP = @"HKEY_LOCAL_MACHINE\SOFTWARE\Hewlett-Packard\System Properties";
        public static String strPatBS = @"\";
    }
}
