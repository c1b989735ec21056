/*
 * Gives registry access to callers that pass full paths beginning with a root name such as
 * HKEY_LOCAL_MACHINE. MetOpenKey maps the root name to the matching Registry base key and opens
 * the rest as a subkey. The read, write, enumerate, create and exists helpers build on it.
 * GetRegKey opens a key in a chosen 64-bit or 32-bit registry view: it calls RegOpenKeyEx on the
 * parent key's handle, which it reads through reflection into RegistryKey. It then wraps the
 * returned raw handle in a new RegistryKey through non-public constructors. Keys handed back stay
 * open until the caller closes them, for example with MetCloseKey.
 */
using System;
using System.Data;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using DorreVan.Common.Utility;
using DorreVan.Common.Utility.Logging;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace nsRegistry
{
  /// <summary>
  /// This class deals with all the required registry transactions
  /// </summary>
  public class ClsRegistry : IRegistry
  {
    #region - Methods and Variable Declaration Area -

    #region - Member Variables -

    /// <summary>
    /// Root names are matched exactly and case-sensitively in the switches, so an abbreviation or a
    /// lowercase root matches nothing and gives null.
    /// </summary>
    const string strHKEY_CR = "HKEY_CLASSES_ROOT";
    const string strHKEY_CU = "HKEY_CURRENT_USER";
    const string strHKEY_LM = "HKEY_LOCAL_MACHINE";
    const string strHKEY_U = "HKEY_USERS";
    const string strHKEY_CC = "HKEY_CURRENT_CONFIG";

    /// <summary>
    /// Win32 access-mask bits; KEY_WOW64_64KEY and KEY_WOW64_32KEY select the registry view.
    /// KEY_ALL_ACCESS works out to 0x001F0000 | 0x3F = 0x001F003F.
    /// </summary>
    public const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;
    public const int READ_CONTROL = 0x00020000;
    public const int SYNCHRONIZE = 0x00100000;
    public const int STANDARD_RIGHTS_READ = READ_CONTROL;
    public const int STANDARD_RIGHTS_WRITE = READ_CONTROL;
    public const int STANDARD_RIGHTS_EXECUTE = READ_CONTROL;
    public const int STANDARD_RIGHTS_ALL = 0x001F0000;
    public const int KEY_QUERY_VALUE = 0x0001;
    public const int KEY_SET_VALUE = 0x0002;
    public const int KEY_CREATE_SUB_KEY = 0x0004;
    public const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
    public const int KEY_NOTIFY = 0x0010;
    public const int KEY_CREATE_LINK = 0x0020;
    public const int KEY_WOW64_32KEY = 0x0200;
    public const int KEY_WOW64_64KEY = 0x0100;
    public const int KEY_ALL_ACCESS = (STANDARD_RIGHTS_ALL | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_LINK);

    #endregion - Member Variables -

    /// <summary>
    /// Returns 0 on success and a Win32 error code otherwise; on success the opened handle comes
    /// back through targethandle.
    /// </summary>
    [DllImport("AdvApi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
    private static extern int RegOpenKeyEx(IntPtr originalhandle, string subkey, uint options, int sam, out IntPtr targethandle);

    public Microsoft.Win32.RegistryKey GetRegKey(string RegPath_p, bool blnAccess64Registry)
    {
      try
      {
        // Example: HKEY_LOCAL_MACHINE\SOFTWARE\Foo splits into the parent
        // HKEY_LOCAL_MACHINE\SOFTWARE and the last segment Foo. The parent is opened through the
        // managed API in the process's default view, and only Foo is opened natively in the
        // requested view.
        string[] stringArray = SpiltRegPath(RegPath_p);
        string path = stringArray[0];
        string subkey = stringArray[1];

        // This overload requests write access. If the parent cannot be opened, mainkey is null and
        // reading its handle throws, which ends in the catch.
        RegistryKey mainkey = MetOpenKey(path);

        // Reads the private hkey field, so this depends on RegistryKey keeping a field with that
        // name.
        FieldInfo fi = MetFieldInfo();
        SafeHandle sh = (SafeHandle)fi.GetValue(mainkey);
        IntPtr hkmain = sh.DangerousGetHandle();
        IntPtr th;
        int intResult;
        if (blnAccess64Registry)
        {
          // The requested mask is 0x0100 | 0x1 | 0x2 | 0x4 = 0x0107, or 0x0207 in the 32-bit
          // branch below, which grants query, set and create-subkey rights.
          intResult = RegOpenKeyEx(hkmain, subkey, 0, KEY_WOW64_64KEY | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY, out th);
        }
        else
        {
          intResult = RegOpenKeyEx(hkmain, subkey, 0, KEY_WOW64_32KEY | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY, out th);
        }
        // The parent can be closed before the result is checked, because th is a separate handle
        // opened by RegOpenKeyEx.
        mainkey.Close();
        // A nonzero code, such as for a missing key, gives null rather than an exception.
        if (intResult != 0)
        {
          return null;
        }


        // The raw handle is wrapped with ownership set to true, so closing the returned key also
        // releases the native handle.
        SafeHandle shNew = CreateSafeHandleFromCOMRegKey(th);
        RegistryKey rkNew = (RegistryKey)Activator.CreateInstance(typeof(RegistryKey), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { shNew, true }, null);

        return rkNew;
      }
      catch (Exception exc)
      {
        if (Log.HandleException(exc, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType))
        {
          throw;
        }
        return null;
      }
    }

    /// <summary>
    /// Splits at the last separator into the parent path and the final segment. A path with no
    /// backslash makes LastIndexOf return -1 and Substring throw. A trailing backslash gives an
    /// empty final segment.
    /// </summary>
    public string[] SpiltRegPath(string RegPath_p)
    {
      string keypath;
      string keyvalue;
      keypath = RegPath_p.Substring(0, RegPath_p.LastIndexOf(@"\"));
      keyvalue = RegPath_p.Substring((RegPath_p.LastIndexOf(@"\") + 1), (RegPath_p.Length - RegPath_p.LastIndexOf(@"\") - 1));
      string[] str = { keypath, keyvalue };
      return str;
    }

    private static FieldInfo MetFieldInfo()
    {
      Type t = typeof(RegistryKey);
      FieldInfo fi = t.GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);
      return fi;
    }
    /// <summary>
    /// Builds SafeRegistryHandle through its non-public (IntPtr, bool) constructor, found by name
    /// in the assembly that defines SafeHandle.
    /// </summary>
    private static SafeHandle CreateSafeHandleFromCOMRegKey(IntPtr handle)
    {
      Assembly mscorlib = typeof(SafeHandle).Assembly;
      Type registrySafeHandleType = mscorlib.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle", true);
      SafeHandle shNew = (SafeHandle)Activator.CreateInstance(registrySafeHandleType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { handle, true }, null);
      return shNew;
    }

    /// <summary>
    /// With a separator, the text before the first one picks the root, and the remainder, starting
    /// patBSLength characters past the separator, is opened with the requested access. Without a
    /// separator, the whole path must be a bare root name, and that shared base key is returned. An
    /// unknown root or a missing subkey returns null. Example, taking the separator as a backslash:
    /// HKEY_CURRENT_USER\Software\X opens Software\X under Registry.CurrentUser.
    /// </summary>
    public RegistryKey MetOpenKey(string p_REGPATH, bool WithWriteAccess)
    {
      RegistryKey objRegKey = null;
      //Length of the constant defining the patterns in terms of number of characters.
      int patBSLength = 1;

      if (p_REGPATH.Contains(ClsStrings.strPatBS))
      {
        //The moment Read Key fails, it returns null value but does not throw any error.
        switch (p_REGPATH.Substring(0, p_REGPATH.IndexOf(ClsStrings.strPatBS)))
        {
          case strHKEY_CR:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.ClassesRoot.OpenSubKey(p_REGPATH, WithWriteAccess);
            break;
          case strHKEY_CU:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.CurrentUser.OpenSubKey(p_REGPATH, WithWriteAccess);
            break;
          case strHKEY_LM:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.LocalMachine.OpenSubKey(p_REGPATH, WithWriteAccess);
            break;
          case strHKEY_U:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.Users.OpenSubKey(p_REGPATH, WithWriteAccess);
            break;
          case strHKEY_CC:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.CurrentConfig.OpenSubKey(p_REGPATH, WithWriteAccess);
            break;
        }
      }
      else
      {
        switch (p_REGPATH)
        {
          case strHKEY_CR:
            objRegKey = Registry.ClassesRoot;
            break;
          case strHKEY_CU:
            objRegKey = Registry.CurrentUser;
            break;
          case strHKEY_LM:
            objRegKey = Registry.LocalMachine;
            break;
          case strHKEY_U:
            objRegKey = Registry.Users;
            break;
          case strHKEY_CC:
            objRegKey = Registry.CurrentConfig;
            break;
        }
      }
      return objRegKey;
    }

    /// <summary>
    /// Same mapping as the overload above, but it always asks for write access. It can therefore
    /// throw where only read access is allowed, while a missing key still returns null.
    /// </summary>
    public RegistryKey MetOpenKey(string p_REGPATH)
    {
      RegistryKey objRegKey = null;
      //Length of the constant defining the patterns in terms of number of characters.
      int patBSLength = 1;

      if (p_REGPATH.Contains(ClsStrings.strPatBS))
      {
        //The moment Read Key fails, it returns null value but does not throw any error.
        switch (p_REGPATH.Substring(0, p_REGPATH.IndexOf(ClsStrings.strPatBS)))
        {
          case strHKEY_CR:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.ClassesRoot.OpenSubKey(p_REGPATH, true);
            break;
          case strHKEY_CU:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.CurrentUser.OpenSubKey(p_REGPATH, true);
            break;
          case strHKEY_LM:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.LocalMachine.OpenSubKey(p_REGPATH, true);
            break;
          case strHKEY_U:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.Users.OpenSubKey(p_REGPATH, true);
            break;
          case strHKEY_CC:
            p_REGPATH = p_REGPATH.Substring(p_REGPATH.IndexOf(ClsStrings.strPatBS) + patBSLength, p_REGPATH.Length - p_REGPATH.IndexOf(ClsStrings.strPatBS) - patBSLength);
            objRegKey = Registry.CurrentConfig.OpenSubKey(p_REGPATH, true);
            break;
        }
      }
      else
      {
        switch (p_REGPATH)
        {
          case strHKEY_CR:
            objRegKey = Registry.ClassesRoot;
            break;
          case strHKEY_CU:
            objRegKey = Registry.CurrentUser;
            break;
          case strHKEY_LM:
            objRegKey = Registry.LocalMachine;
            break;
          case strHKEY_U:
            objRegKey = Registry.Users;
            break;
          case strHKEY_CC:
            objRegKey = Registry.CurrentConfig;
            break;
        }
      }
      return objRegKey;
    }

    /// <summary>
    /// Builds one row per value name, holding the name and its data's ToString. Each row is added
    /// first and then filled through the index of the last row. The key's default value, if
    /// present, appears with an empty name.
    /// </summary>
    public DataTable MetGetKeyNameValues(RegistryKey regKey)
    {
      string[] strTmp = regKey.GetValueNames();

      DataTable dtbTmp = new DataTable();

      dtbTmp.Columns.Add("RegKey");
      dtbTmp.Columns.Add("RegValue");

      foreach (string item in strTmp)
      {
        var dtrTmp = dtbTmp.NewRow();
        dtbTmp.Rows.Add(dtrTmp);
        dtbTmp.Rows[dtbTmp.Rows.Count - 1][0] = item;
        dtbTmp.Rows[dtbTmp.Rows.Count - 1][1] = regKey.GetValue(item).ToString();
      }
      return dtbTmp;
    }

    public string MetGetValue(string p_name, RegistryKey regKey)
    {
      // Convert.ToString turns the null returned for a missing value into an empty string, so an
      // absent value and an empty one read the same.
      return Convert.ToString(regKey.GetValue(p_name));
    }

    /// <summary>
    /// Passing a string stores a REG_SZ value. Any failure, such as writing to a key opened
    /// read-only, returns false when the logging policy does not rethrow.
    /// </summary>
    public bool MetSetValue(string p_Key, string p_Value, RegistryKey regKey)
    {
      try
      {
        regKey.SetValue(p_Key, p_Value);
        return true;
      }
      catch (Exception exc)
      {
        if (Log.HandleException(exc, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType))
        {
          throw;
        }
        return false;
      }
    }

    /// <summary>
    /// This method is used to close the registry key. If it returns false, log the error being returned to find out why.
    /// </summary>
    public bool MetCloseKey(RegistryKey regKey)
    {
      // A null key returns false without logging.
      if (regKey == null)
      {
        return false;
      }
      else
      {
        try
        {
          regKey.Close();
          return true;
        }
        catch (Exception exc)
        {
          Log.Error("Failed close Registry Key:" + exc);
          if (Log.HandleException(exc, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType))
          {
            throw;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// The parent is opened with write access. CreateSubKey opens the subkey if it exists, creates
    /// it otherwise, and returns it writable. An unknown parent path leaves objParentKey null and
    /// throws.
    /// </summary>
    public RegistryKey MetCreateSubKey(string strParentKeyPath_p, string strSubKeyName_p)
    {
      RegistryKey objParentKey = MetOpenKey(strParentKeyPath_p);
      RegistryKey objCurrentKey = objParentKey.CreateSubKey(strSubKeyName_p);
      return objCurrentKey;
    }

    /// <summary>
    /// Opens read-only so that a key the caller cannot write still counts as present. The key is
    /// closed at once. An unknown root, a missing key, or a bare root name that is not recognised
    /// all give false.
    /// </summary>
    public bool MetKeyExists(string strKeyPath_p)
    {
      RegistryKey rKey = MetOpenKey(strKeyPath_p, false);
      bool retVal = false;

      if (rKey != null)
      {
        retVal = true;
        rKey.Close();
      }
      else
      {
        retVal = false;
      }

      return retVal;
    }

    #endregion - Methods and Variable Declaration Area -
  }
}
