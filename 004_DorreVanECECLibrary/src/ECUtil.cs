using System;
using System.IO;
using System.Net;
using System.Net.Cache; 
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;


using Microsoft.Win32;

using System.Reflection;
using System.Globalization;

using DorreVan.Common.SystemStatus;
using DorreVan.Common.Utility.Logging;
using DorreVan.Common.Utility;


namespace DorreVan.EC.ECLibrary
{
  public class ECUtil
  {
    public static string TASKMGR = "taskmgr";
         //task manager process name

    #region static timer
    private static System.Timers.Timer cacheChecker = new 
      System.Timers.Timer((double)ECConstants.CacheCheckInterval);

    private static LockHelper theLock = new LockHelper();
    private class LockHelper
    {
      public LockHelper() { }
    }

    static ECUtil()
    {
      cacheChecker.Elapsed += new System.Timers.ElapsedEventHandler(cacheChecker_Elapsed);
      cacheChecker.AutoReset = true;
      cacheChecker.Enabled = true;
    }

    private class DateComparer : IComparer<FileInfo>
    {
      int IComparer<FileInfo>.Compare(FileInfo x, FileInfo y)
      {
        return Comparer.DefaultInvariant.Compare(x.LastWriteTime, 
          y.LastWriteTime);
      }
    }

    private class FileInfoList : List<FileInfo>
    {
      public bool ContainsSomething()
      {
        return 0 < this.Count;
      }
    }

    private static void cacheChecker_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      lock (theLock)
      {
        // check each cached item for age and delete the old
        foreach (string fn in Directory.GetFiles(ECConstants.ECCacheDirectory, "*", 
          SearchOption.AllDirectories))
        {
          try
          {
            if (ECConstants.MaxCachedDataAge < DateTime.Now - File.GetLastWriteTime(fn))
            {
              File.Delete(fn);
            }
          }
          catch (Exception ex)
          {
            // if we fail to delete, cache is probably on CD
            bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
            if (handled) throw;
          }
        }

        // determine the amount of data in cache
        long totalSize = 0;
        DirectoryInfo cacheProcessor = new DirectoryInfo(ECConstants.ECCacheDirectory);
        foreach (FileInfo finfo in cacheProcessor.GetFiles("*", SearchOption.AllDirectories))
        {
          totalSize += finfo.Length;
        }

        // delete oldest cached items so we stay within desired cache size
        if (ECConstants.MaxChachedDataSize < totalSize)
        {
          cacheProcessor.Refresh();
          FileInfoList fiList = new FileInfoList();
          foreach (FileInfo finfo in cacheProcessor.GetFiles("*", SearchOption.AllDirectories))
          {
            fiList.Add(finfo);
          }
          DateComparer myDateComparer = new DateComparer();
          // Sort the FileInfos fileInfoArray using myDateComparer.
          fiList.Sort(myDateComparer);
          myDateComparer = null;

          while (ECConstants.MaxChachedDataSize < totalSize && fiList.ContainsSomething())
          {
            try
            {
              fiList[0].Delete();
            }
            catch (Exception ex)
            {
              bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
              if (handled) throw;
            }
            finally
            {
              fiList.RemoveAt(0);
            }
            totalSize = 0;
            cacheProcessor.Refresh();
            foreach (FileInfo finfo in cacheProcessor.GetFiles("*", SearchOption.AllDirectories))
            {
              totalSize += finfo.Length;
            }
          }
          fiList = null;
        }
        cacheProcessor = null;
      }// lock theLock
    }
    #endregion
          


    #region Locale handling

    // See http://www.microsoft.com/globaldev/reference/lcid-all.mspx
    private enum LANGID : ushort
    {
      NEUTRAL = 0,
      en_US = 1033,
    }

    // See http://msdn2.microsoft.com/en-us/library/ms776385.aspx
    private enum SYSGEOCLASS : uint
    {
      GEOCLASS_NATION = 16,
      GEOCLASS_REGION = 14,
    }

    // See http://msdn2.microsoft.com/en-us/library/ms776389.aspx
    private enum SYSGEOTYPE : uint
    {
      GEO_NATION = 0x1,
      GEO_LATITUDE = 0x2,
      GEO_LONGITUDE = 0x3,
      GEO_ISO2 = 0x4,
      GEO_ISO3 = 0x5,
      GEO_RFC1766 = 0x6,
      GEO_LCID = 0x7,
      GEO_FRIENDLYNAME = 0x8,
      GEO_OFFICIALNAME = 0x9,
      GEO_TIMEZONES = 0xa,    // Windows Vista and later
      GEO_OFFICIALLANGUAGES = 0xb,
    }

    // See http://msdn2.microsoft.com/en-us/library/ms776392.aspx
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern int GetGeoInfo(
          int GeoId,                                 // location identifier
          SYSGEOTYPE GeoType,                        // information type
          [MarshalAs(UnmanagedType.LPTStr)]
          StringBuilder lpGeoData,                   // information buffer
          int cchData,                               // size of buffer
          int language);                             // language identifier	  
	  
    // See http://msdn2.microsoft.com/en-us/library/ms776402.aspx
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern int GetUserGeoID(
          SYSGEOCLASS GeoClass);                     // geographical location entries
    #endregion

    // convenience accessors to regstry keys
    /// <summary>
    /// Where preview ctrl keeps configuration info
    /// </summary>
    /// <returns></returns>
    public static RegistryKey HKExperienceCenter()
    {
      RegistryKey rk = null;
      try
      {
        rk = Registry.LocalMachine.OpenSubKey(ECConstants.BaseRegPath);
      }
      catch (Exception ex)
      {
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
      }
      return rk;
    }

    /// <summary>
    /// Where preview ctrl keeps configuration info
    /// </summary>
    /// <returns></returns>
    public static RegistryKey HKExperienceCenterFeeds()
    {
      RegistryKey rk = null;
      try
      {
        rk = Registry.LocalMachine.OpenSubKey(ECConstants.FeedRegPath);
      }
      catch (Exception ex)
      {
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
      }

      if (rk == null)
      {
        try
        {
          string pathName = ECConstants.FeedRegPath.Clone() as string;
          pathName = pathName.Replace("IXVEVO Advisor", "Advisor");
          rk = Registry.LocalMachine.OpenSubKey(pathName);
        }
        catch (Exception ex)
        {
          bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
          if (handled) throw;
        }
      }

      return rk;
    }

    /// <summary>
    /// Where MSI keeps the products installed and the description and icon
    /// </summary>
    /// <returns></returns>
    public static RegistryKey HKProducts()
    {
      RegistryKey rk = null;
      try
      {
        rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Products");
      }
      catch (Exception ex)
      {
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
      }
      return rk;
    }

    /// <summary>
    /// Where the System Properties are kept; the values that normally
    /// go in the parameters part of the feed url are read from here
    /// </summary>
    /// <returns></returns>
    public static RegistryKey HKSystemProperties()
    {
      RegistryKey rk = null;
      try
      {
        rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\System Properties");
      }
      catch (Exception ex)
      {
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
      }
      return rk;
    }

    /// <summary>
    /// My MSI-provided icon work-around stuff
    /// </summary>
    /// <returns></returns>
    public static Hashtable getMSIIconHashtable()
    {
      Hashtable rh = new Hashtable();

      RegistryKey productsRk = HKProducts();
      if (productsRk != null)
      {
        string[] productKeys = productsRk.GetSubKeyNames();
        foreach (string pk in productKeys)
        {
          RegistryKey productRk = productsRk.OpenSubKey(pk);
          string pkgName = productRk.GetValue("ProductName", null) as string;
          string pkgIcon = productRk.GetValue("ProductIcon", null) as string;
          if (pkgName != null && pkgIcon != null)
          {
            rh[pkgName] = pkgIcon;
          }
          productRk.Close();
        }
        productsRk.Close();
      }

      return rh;
    }

    /// <summary>
    /// Un-marshall a value from the System Properties
    /// </summary>
    /// <param name="regname"></param>
    /// <returns></returns>
    static string getFooHelper(string regname, string def)
    {
      RegistryKey rk = HKSystemProperties();
      if (def != null && def.Equals(""))
      {
        def = null;
      }
      string val = null;
      if (rk != null)
      {
        val = rk.GetValue(regname) as string;
      }
      if (val == null)
      {
        val = def;
      }
      if (rk != null)
      {
        rk.Close();
      }
      return val;
    }
    public static string getGBU()
    {
      string gbu = getFooHelper("platform", ECConstants.DefaultGBU);
      if (string.IsNullOrEmpty(gbu))
      {
        gbu = "HPD";
      }

      return gbu;
    }
    public static string getRetailer()
    {
      return getFooHelper("pcseller", ECConstants.DefaultRetailer);
    }
    public static string getRelease()
    {
      return getFooHelper("release", ECConstants.DefaultRelease);
    }
    public static string getOSbit()
    {
      return (getFooHelper("OSBit", ECConstants.DefaultOSBit));
    }
    public static string getModel()
    {
      return getFooHelper("modelnumber", ECConstants.DefaultModel);
    }
    public static string getProdNumb()
    {
      return getFooHelper("productnumber", ECConstants.DefaultProdName);
    }
    public static string getBrand()
    {
      string rv = getFooHelper("pcbrand", ECConstants.DefaultBrand);
      if (rv == null || rv.Equals("") || rv.ToLower().Equals("hp"))
      {
        rv = "IXVEVO";
      }
      return rv;
    }
    public static string getVersion()
    {
      string version = DorreVanInfo.GetInstance().Version;

      return version;
    }
    public static bool getPreviewOnBattery()
    {
      string val = getFooHelper("PREVIEWONBATTERY", null);
      if (val != null && val.ToLower().Equals("yes"))
      {
        return true;
      }
      return false;
    }

    public static bool getPreviewDescription()
    {
      string val = getFooHelper("PREVIEWDESCRIPTION", null);
      if (val != null && val.ToLower().Equals("yes"))
      {
        return true;
      }
      return false;
    }
    public static bool getPreviewCommand()
    {
      string val = getFooHelper("PREVIEWCOMMAND", null);
      if (val != null && val.ToLower().Equals("yes"))
      {
        return true;
      }
      return false;
    }

    public static bool getPreviewLogs()
    {
      string val = getFooHelper("PREVIEWLOGS", null);
      if (val != null && val.ToLower().Equals("yes"))
      {
        return true;
      }
      return false;
    }

    public static bool getPreviewOrphans()
    {
      string val = getFooHelper("PREVIEWORPHANS", null);
      if (val != null && val.ToLower().Equals("yes"))
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// The Experience Center uses funky language codes that
    /// don't always correspond to the standard ISO
    /// language codes. PREVIEWLANG overrides the
    /// detected language code.
    /// </summary>
    /// <returns></returns>
    public static string getLanguage()
    {
      string rs = getFooHelper("PREVIEWLANG", null);
      if (rs != null && rs.Length > 0)
      {
        return rs;
      }

      string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
      string country = getCountry();
      if (lang.Equals("zh"))
      {
        if (country.Equals("tw") || country.Equals("hk"))
        {
          lang = "zt";
        }
      }
      return lang;
    }

    /// <summary>
    /// The Experience Center uses funky country codes that
    /// don't always correspond to the standard ISO
    /// country codes. PREVIEWCC overrides the
    /// detected country code.
    /// </summary>
    /// <returns></returns>
    public static string getCountry()
    {
      string rs = getFooHelper("PREVIEWCC", null);
      if (rs != null && rs.Length > 0)
      {
        return rs;
      }
      StringBuilder sizedBuffer = new StringBuilder(100);
      int geoid = GetUserGeoID(SYSGEOCLASS.GEOCLASS_NATION);
      GetGeoInfo(geoid, SYSGEOTYPE.GEO_ISO2,
        sizedBuffer, sizedBuffer.Capacity, CultureInfo.CurrentUICulture.LCID);

      return sizedBuffer.ToString().ToLower();
    }
    #region DateTime 2 String
    /// <summary>
    /// Put the passed time in our "String format"
    /// </summary>
    public static string DateTime2String(DateTime t)
    {
      DateTime utcTime = t;
      if (utcTime.Kind != DateTimeKind.Local)
      {
        utcTime = utcTime.ToLocalTime();
      }
      string rv = utcTime.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
      return rv;
    }
    #endregion
    #region String 2 DateTime
    /// <summary>
    /// Un-marshal the passed "String Format" to "DateTime"
    /// </summary>
    public static DateTime String2DateTime(string s)
    {
      string[] formats = {
                         "r",     // RFC-1123 date - Thu, 05 Oct 2006 20:29:57 GMT
                         "s",     // iso-8601 - 2006-10-05T20:29:57
                         "o",     // round trip date time - 2006-10-05T20:29:57.0020000-04:00
                         "u",     // utc - 2006-10-05 22:28:09Z
                         "yyyy-MM-dd'T'HH:mm:ss",            // like iso8601 without timezone
                         "yyyy-MM-dd'T'HH:mm:ss zzz",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH:mm:sszzz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH:mm:ss zz",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH:mm:sszz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH:mm:ss z",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH:mm:ssz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH:mm:ss.FFF",            // like iso8601 without timezone
                         "yyyy-MM-dd'T'HH:mm:ss.FFF zzz",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH:mm:ss.FFFzzz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH:mm:ss.FFF zz",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH:mm:ss.FFFzz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH:mm:ss.FFF z",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH:mm:ss.FFFz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH.mm.ss",            // like iso8601 without timezone
                         "yyyy-MM-dd'T'HH.mm.ss zzz",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH.mm.sszzz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH.mm.ss zz",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH.mm.sszz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH.mm.ss z",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH.mm.ssz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH.mm.ss.FFF",            // like iso8601 without timezone
                         "yyyy-MM-dd'T'HH.mm.ss.FFF zzz",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH.mm.ss.FFFzzz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH.mm.ss.FFF zz",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH.mm.ss.FFFzz",         // like iso8601 with timezone
                         "yyyy-MM-dd'T'HH.mm.ss.FFF z",        // like with a spaced timezone
                         "yyyy-MM-dd'T'HH.mm.ss.FFFz"         // like iso8601 with timezone
                         };

      DateTime rv = DateTime.Now;
      try
      {
        rv = DateTime.ParseExact(s.Replace("Z", "+00:00"), formats, 
        CultureInfo.InvariantCulture, 
        DateTimeStyles.None);
      }
      catch (FormatException fe)
      {
        Log.Debug("String2DateTime Exception: DateTime in: " + s.ToString());
        bool handled = Log.HandleException(fe, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
      }

      return rv;
    }
    #endregion
    #region Current Time
    /// <summary>
    /// Mark the boundary of our logic here to provide unified facilities
    /// for time stamps in general and running in "preview" mode in particular
    /// If the machine has a registry entry with the given time next to it 
    /// with a time in it, the current time will be assumed to the given time
    /// round trip format.
    /// The utc-ness of the time should be assumed to not matter
    /// in these situations, if it is important we have to have it local.
    /// </summary>
    /// <returns></returns>
    public static DateTime Now()
    {
      DateTime rv = DateTime.Now;
      if (rv.Kind != DateTimeKind.Local)
      {
        rv = rv.ToLocalTime();
      }
      string t = getFooHelper("PREVIEWDATE", null);
      if (t != null && t.Length > 0)
      {
        try
        {
          rv = ECUtil.String2DateTime(t);
        }
        catch (Exception ex)
        {
          Log.Error("Your PREVIEWDATE in the " +
              "'System Properties' registry of --" + t +
              "-- is not formatted correctly.  " +
              "It must be ISO-8601 format just like the feeds " +
            "(e.g. 2008-05-02T00:00:00Z).  Correct it or " +
   "delete the key in System Properties and restart. Exception:" + ex);

          System.Windows.MessageBox.Show(
              "Your PREVIEWDATE in the " +
              "'System Properties' registry of --" + t +
              "-- is not formatted correctly.  " +
              "It must be ISO-8601 format just like the feeds " +
            "(e.g. 2008-05-02T00:00:00Z).  Correct it or " +
     "delete the key in System Properties and restart. ",
      "Preview Date Problem in Registry");

          bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
          if (handled) throw;
        }
      }
      return rv;
    }
    #endregion
    #region MD5 Hashing

    /// <summary>
    /// Compute the MD5 Hash of the given string
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static string getMD5Hash(string input)
    {
      if (string.IsNullOrEmpty(input))
      {
        return string.Empty;
      }
      // Encode the string
      System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
      byte[] hashBytes = md5.ComputeHash(Encoding.Default.GetBytes(input));

      // Create a new Stringbuilder to collect the bytes
      // and create a string.
      StringBuilder sBuilder = new StringBuilder();

      // Loop through each byte of the hashed data 
      // and format each one as a hexadecimal string.
      for (int i = 0; i < hashBytes.Length; i++)
      {
        sBuilder.Append(hashBytes[i].ToString("x2"));
      }

      // Return the hexadecimal string.
      return sBuilder.ToString();
    }
    #endregion

    /// <summary>
    /// Escape a given string ... was doing string.Format with URLEncoding
    /// but it was asmbiguous what should be escaped and the results were muddy
    /// The "Path" that comes out from our URLs tends to be the same plus we own
    /// our whole URL, so the url-parameters path is not a factor
    /// If we replace them here we posit they will always only be replaced once
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static string unescape(string uri)
    {
      return uri;
    }

    /// <summary>
    /// This method will refetch a feed or pick up a copy of the data at the
    /// given url from cache, based on the caching settings in ECConstants.
    /// It handles remote references and local references for files and cache data.
    /// These URIs are all possible ...
    /// file:///C:/blah.txt
    /// http://hostname.do.main.com:port/blah.txt
    /// C:\blah.txt
    /// HTTP://hostname.do.main.com:port/blah.txt
    /// Hello worlds like file:///c:/helloworld/helloworld.txt
    /// </summary>
    /// <param name="uri_string"></param>
    /// <returns>A stream of the data at the URL</returns>
    public static Stream getCachedStream(string uri_string)
    {
      if (uri_string == null || uri_string.Length <= 0)
      {
        return null;
      }
      uri_string = unescape(uri_string);

      Stream rs = getcache(uri_string);
      if (rs != null)
      {
        return rs;
      }

      try
      {
        // handle file:// and http:// urls
        Uri uri = new Uri(uri_string);
        if (uri.Scheme.Equals("http") || uri.Scheme.Equals("https"))
        {
          // Sigh..??  I cannot seem to make the default cache policy work
          // from the web link — I have to do it in code.
            
          HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.CacheIfAvailable);
          HttpWebRequest.DefaultCachePolicy = noCachePolicy;

          WebRequest wr = WebRequest.Create(uri.OriginalString);

          if (ECConstants.default_RemoteRSSFeedMsecTimeout != -1)
          {
            if (ECConstants.default_RemoteRSSFeedMsecTimeout != 0)
            {
              wr.Timeout = ECConstants.default_RemoteRSSFeedMsecTimeout;
            }
            else
            {
              wr.Timeout = System.Threading.Timeout.Infinite;
            }
          }

          WebResponse response = null;
          try
          {
            response = wr.GetResponse();
          }
          // Catch WebException when there is a problem with
          // the remote server or requested feed.
          catch (WebException e)
          {
            Log.Debug(e, MethodBase.GetCurrentMethod().DeclaringType);
            return null; // This is probably a 404 DomainName reference
          }
          catch (AuthenticationException e)
          {
            Log.Debug(e, MethodBase.GetCurrentMethod().DeclaringType);
            return null; // This is probably a 404 DomainName reference
          }
          if (response == null)
          {
            return null;
          }
          Stream src = response.GetResponseStream();

          return putcache(uri_string, src);
        }
        else if (uri.IsFile && System.IO.File.Exists(uri.LocalPath))
        {
          return new FileStream(uri.LocalPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        }
        else
        {
          Log.Debug(string.Format("getCachedStream failure on '{0}':{1}", 
            uri_string, "file not found"));
        }
      }
      catch (Exception ex)
      {
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
      }
      return rs;
    }

    /// <summary>
    /// Put a copy of the given stream into local cache and return a new stream
    /// from the cache copy - that way the caching has independant control over
    /// the local stream, etc.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="src"></param>
    /// <returns></returns>
    public static Stream putcache(string uri, Stream src)
    {
      string hash = getMD5Hash(uri);
      try
      {
        if (!Directory.Exists(ECConstants.ECCacheDirectory))
        {
          Directory.CreateDirectory(ECConstants.ECCacheDirectory);
        }
      }
      catch (Exception ex)
      {
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
      }
      if (!Directory.Exists(ECConstants.ECCacheDirectory))
      {
        return src;
      }
      FileStream fs = File.Create(ECConstants.ECCacheDirectory + hash);

      byte[] bbuf = new byte[8192];
      int readLen = bbuf.Length;
      while (src.CanRead && (readLen != 0) )
      {
        readLen = bbuf.Length;      // careful, reads can be short!
        readLen = src.Read(bbuf, 0, readLen);
        fs.Write(bbuf, 0, readLen );
      }
      fs.Close();
      src.Close();
      return getcache(uri);
    }

    /// <summary>
    /// get a copy of the given url from local cache (if it is there, null if not)
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static Stream getcache(string uri)
    {
      string hash = getMD5Hash(uri);
      Stream rs = null;
      try
      {
        rs = null;
        if (!File.Exists(ECConstants.ECCacheDirectory + hash))
        {
          return rs;
        }
        FileStream fs = new FileStream(ECConstants.ECCacheDirectory + hash, System.IO.FileMode.Open, System.IO.FileAccess.Read);

        byte[] bbuf = new byte[8192];
        int readLen = bbuf.Length;
        rs = new MemoryStream();
        while (fs.CanRead && (readLen != 0))
        {
          readLen = bbuf.Length;   // careful, reads can be short!
          readLen = fs.Read(bbuf, 0, readLen);
          rs.Write(bbuf, 0, readLen);
        }
        fs.Close();
        rs.Seek(0, SeekOrigin.Begin);
      }
      catch (FileNotFoundException ex)
      {
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
        return null;
      }
      return rs;
    }

    public static string[] tokenize(string s)
    {
      Regex r = new Regex(@"[^\"" ]+|(\""[^\""]+\"")");
      MatchCollection mc = r.Matches(s);
      string[] rs = new string[mc.Count + 1];
      rs[0] = s;
      for (int i = 0; i < mc.Count; i++)
      {
        rs[i + 1] = mc[i].Value;
      }
      return rs;
    }

    /// <summary>
    /// return a boolean value given an evaluation of the conditions in the cdata string under test
    /// </summary>
    /// <param name="cdata"></param>
    /// <returns></returns>
    public static bool ZalrilioFilter(string cdata)
    {
      if( cdata == null || cdata.Length == 0 )
      {
        return true;
      }

      bool rv = false;
      try
      {
        ConditionsProcessor cp = new ConditionsProcessor();
        cp.ConditionsStatement = cdata;
        cp.ConditionsType = ConditionsProcessor.ConditionsTypeEnum.XPressionRelative;
        rv = cp.Evaluate();
        
      }
      catch(Exception ex)
      {
        Log.Error(string.Format("Caught exception while trying to parse '{0}' : {1}", cdata, ex));
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
      }
      return rv;
    }
    #region Virus Scanner Watchdogging
    /// <summary>
    /// Will return true if the Task Manager is running.
    /// allows our code to abort the current operation.
    /// </summary>
    /// <returns></returns>
    public static bool IsTaskManagerRunning()
    {
      bool rs = true;
      try
      {
        // get a list of process with the exact same name as the task manager
        string machineNameString = System.Environment.MachineName;
        rs = false;
        Process[] processes = Process.GetProcessesByName(ECUtil.TASKMGR, machineNameString);
        if (processes != null)
        {
          foreach (Process p in processes)
          {
            if (p != null && p.ProcessName.Equals(ECUtil.TASKMGR))
            {
              rs = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        bool handled = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
        if (handled) throw;
        return false;
      }
      return rs;
    }
    #endregion

    /// <summary>
    /// Map the page we're going to show in the "Preview" window
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public static Uri mapFlashSource(string target, string asset)
    {
      StreamReader sr = File.OpenText(asset);
      string dataName = ECConstants.ECCacheDirectory + getMD5Hash(ECUtil.Now().ToString())
        + ".html";
      StreamWriter sw = File.CreateText(dataName);
      string l;
      while ((l = sr.ReadLine()) != null)
      {
        sw.WriteLine(l.Replace("%LOC%", target));
      }
      sr.Close();
      sw.Close();
      sr = null;
      sw = null;
      return new Uri(dataName);
    }

    /// <summary>
    /// Try and eliminate the annoying rectangles around the links in our topics
    /// </summary>
    /// <param name="root"></param>
    public static void HideBoundingBox(object root)
    {
      // Hide the visual hint for keyboard focus.
      if (root is Control)
      {
        (root as Control).FocusVisualStyle = null;
      }

      // If the current node has child nodes:
      if (root is DependencyObject)
      {
        // Process each child node recursively.
        foreach (object child in LogicalTreeHelper.GetChildren(root
          as DependencyObject))
        {
          HideBoundingBox(child);
        }
      }
    }
  }

}
