/*
 * Holds the library's shared static defaults: file names, directory paths built from the
 * PROGRAMDATA environment variable, XML element and attribute names, default query values,
 * timeouts, size limits and registry paths. Static field initializers run top to bottom, so every
 * derived path depends on the fields above it already being set. Two values, the remote feed
 * listing and its timeout, come from application settings when present. A flags enum for registry
 * change filters sits alongside.
 */
using System;
using Microsoft.Win32;

using System.Configuration;
using DorreVan.Common.Utility;

namespace DorreVan.EC.ECLibrary
{
    public class ECConstants
    {
        public static string default_ECInternalDataFileName = "_HPECinfo.xml";
        public static string default_ECInternalLogFileName = "_HPEC.log";
        public static string default_ForYouFileName = "DorreVan.MainFrame.Controls.DockPopup.ForYou.xml";

        /// <summary>
        /// GetEnvironmentVariable returns null when the variable is missing, and C# string
        /// concatenation treats null as empty, so the derived paths would then begin with a bare
        /// backslash.
        /// </summary>
        public static string PROGRAMDATA = System.Environment.GetEnvironmentVariable("PROGRAMDATA");
        public static string PROGRAMFILES = System.Environment.GetEnvironmentVariable("ProgramFiles");
        public static string HP_ADVISOR_PILLAR_LOCATION = @"MellaDor\IXVEVO Advisor\Pillars";
        public static string HP_ADVISOR_PILLAR_ECENTER_LOCATION = @"ECenter";
        /// <summary>
        /// Must stay below PROGRAMDATA and the two location fields; moved above them, it would read
        /// them while still null and build a path without those parts.
        /// </summary>
        public static string default_ECInternalDataDirectory = PROGRAMDATA + @"\" + HP_ADVISOR_PILLAR_LOCATION + @"\" + HP_ADVISOR_PILLAR_ECENTER_LOCATION;
        public static string default_ECInternalDataURL = default_ECInternalDataDirectory + @"\" + default_ECInternalDataFileName;
        public static string default_ECInternalLogDirectory = PROGRAMDATA + @"\" + HP_ADVISOR_PILLAR_LOCATION + @"\" + HP_ADVISOR_PILLAR_ECENTER_LOCATION;
        /// <summary>
        /// Unlike the other directory fields, this one ends with a backslash, so a file name can be
        /// appended directly.
        /// </summary>
        public static string ECCacheDirectory = PROGRAMDATA + @"\" + HP_ADVISOR_PILLAR_LOCATION + @"\" + HP_ADVISOR_PILLAR_ECENTER_LOCATION + @"\Cache\";
        public static string default_ECInternalLogFile = default_ECInternalLogDirectory + @"\" + default_ECInternalLogFileName;
        public static string ECForYouFile = HPCultureInfo.appDataFolder + @"\" + default_ForYouFileName;

        /// <summary>
        /// Falls back to an empty string when the setting is missing or empty, so callers never get
        /// null here.
        /// </summary>
        public static string default_RemoteRSSFeedListing = 
            string.IsNullOrEmpty(ConfigurationManager.AppSettings["RemoteFeedListing"])?
            "" :
            ConfigurationManager.AppSettings["RemoteFeedListing"];
        public static string ECAlternateFeedSuffix = "-alternate";

        /// <summary>
        /// 1024*1024 is 1,048,576 bytes.
        /// </summary>
        public static int default_MaximumLogFileSize = 1024*1024; //1M

        /// <summary>
        /// Used when joining values. Splitting with DelimeterSplit accepts either character, so
        /// "a,b c" yields "a", "b" and "c".
        /// </summary>
        public static string DelimeterString = " "; //originaly ',', but now space and comma can both serve as delimiter, space goes first for the new URL to work
        public static char[] DelimeterSplit = new char[] { ' ', ',' };
        public static char[] CommaSplit = new char[] { ',' };

        public static int WebRequestTimeout = 9000; //nine seconds
        /// <summary>
        /// A non-numeric setting makes int.Parse throw a FormatException inside the static
        /// initializer. That surfaces as a TypeInitializationException the first time the class is
        /// used.
        /// </summary>
        public static int default_RemoteRSSFeedMsecTimeout =
         string.IsNullOrEmpty(ConfigurationManager.AppSettings["RemoteFeedMsecTimeout"]) ?
         WebRequestTimeout :
         int.Parse(ConfigurationManager.AppSettings["RemoteFeedMsecTimeout"]);




        /// <summary>
        /// Element and attribute names for the internal data XML file whose path is
        /// default_ECInternalDataURL.
        /// </summary>
        public static string EC_INTERNAL_DATA_ELEMENT_NAME = "ECInternalData";
        public static string EC_INTERNAL_DATA_MODIFY_DATE_ATTRIBUTE_NAME = "ModifyDate";
        public static string EC_INTERNAL_DATA_CREATE_DATE_ATTRIBUTE_NAME = "CreateDate";
        public static string EC_INTERNAL_DATA_LANGUAGE_ATTRIBUTE_NAME = "Language";
        public static string EC_INTERNAL_DATA_HIDDEN_CAT_ELEMENT_NAME = "HiddenECCategories";
        public static string EC_INTERNAL_DATA_EXCLUDED_EXP_ELEMENT_NAME = "ExcludedECExperiences";
        public static string EC_INTERNAL_DATA_RELOAD_TIME_ELEMENT_NAME = "URLReloadTimes";
        public static string EC_INTERNAL_DATA_OTHER_CONFIG_ELEMENT_NAME = "OtherConfig";
        public static string ECCATEGORY_ELEMENT_NAME = "ECCategory";
        public static string ECEXPERIENCE_ELEMENT_NAME = "ECExperience";
        public static string ECRELOAD_ELEMENT_NAME = "ECReload";
        public static string EC_INTERNAL_DATA_ID_ATTRIBUTE_NAME = "id";
        public static string EC_INTERNAL_DATA_URL_ATTRIBUTE_NAME = "url";
        public static string EC_INTERNAL_DATA_TIME_ATTRIBUTE_NAME = "time";

        public static string DefaultLanguage = "en-us";
        public static string DefaultBrand = "IXVEVO";
        public static string DefaultGBU = "HPD";
        public static string DefaultOSBit = "32";
        public static string DefaultModel = "-1";
        public static string DefaultProdName = "-1";
        public static string DefaultRelease = null;
        public static string DefaultRetailer = "-1";
        public static string DefaultTouchpoint = "EC";
        public static string NewCategoryID = "_new";
        public static string OrphanCategoryID = "_orphans";
        public static int WhatsNewWindow = 30; //in days
        public static int MinimumTTL = 180;//three minutes - minimum allowed cached content validity

        public static string GadgetRegPath = @"Software\MellaDor\IXVEVO Advisor\ExperienceCenter\Gadget";

        public static String BaseRegPath = @"SOFTWARE\MellaDor\IXVEVO Advisor\ExperienceCenter";
        public static String FeedRegPath = BaseRegPath + @"\Feeds";

        /// <summary>
        /// The four-argument TimeSpan constructor takes days, hours, minutes and seconds, so this
        /// is 90 days.
        /// </summary>
        public static TimeSpan MaxCachedDataAge = (new TimeSpan(90, 0, 0, 0)); // 90 days
        public static DateTime DefaultEffectiveDate = new DateTime(1900, 1, 1);
        public static DateTime DefaultExpireDate = new DateTime(2100, 1, 1);

        /// <summary>
        /// 104857600 is 100 * 1024 * 1024 bytes.
        /// </summary>
        public static long MaxChachedDataSize = 104857600; // 100M

        /// <summary>
        /// 24 * 3600 * 1000 = 86,400,000 milliseconds, which still fits in an int.
        /// </summary>
        public static int CacheCheckInterval = 24 * 3600 * 1000 ; //checking once a day as a default

        public static string HPRedirectHostURL = "http://redirect.example/ers/redirect?targetUrl=";
    }

    /// <summary>
    /// Members are distinct powers of two, so they combine with bitwise OR; for example, Key |
    /// Value is 5.
    /// </summary>
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }

}
