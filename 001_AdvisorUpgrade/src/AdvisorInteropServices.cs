/*
 * Declares two kernel32 geographic-location functions for P/Invoke, together with the enum values
 * they take. GetUserGeoID with GEOCLASS_NATION returns the user's nation GEOID. GetGeoInfo with
 * GEO_ISO2 turns that GEOID into the country's two-letter ISO code, written into the StringBuilder
 * whose capacity is passed as cchData.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace AdvisorUpgrade
{
    static class AdvisorInteropServices
    {
        // See http://msdn2.microsoft.com/en-us/library/ms776385.aspx
        public enum SYSGEOCLASS : uint
        {
            /// <summary>
            /// The value must match the Win32 constant, since it is passed to kernel32 unchanged.
            /// </summary>
            GEOCLASS_NATION = 16,
        }

        // See http://msdn2.microsoft.com/en-us/library/ms776389.aspx
        public enum SYSGEOTYPE : uint
        {
            /// <summary>
            /// The value must match the Win32 constant, since it is passed to kernel32 unchanged.
            /// </summary>
            GEO_ISO2 = 0x4,
        }

        // See http://msdn2.microsoft.com/en-us/library/ms776392.aspx
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetGeoInfo(
              int GeoId,                                 // location identifier
              SYSGEOTYPE GeoType,                        // information type
              [MarshalAs(UnmanagedType.LPTStr)]
              StringBuilder lpGeoData,                   // information buffer
              int cchData,                               // size of buffer
              int language);                             // language identifier

        // See http://msdn2.microsoft.com/en-us/library/ms776402.aspx
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetUserGeoID(
              SYSGEOCLASS GeoClass);                     // geographical location entries
    }
}
