/*
 * Declares the registry operations the pillars use: opening a key with or without write access,
 * setting a string value, closing a key, creating a subkey and testing whether a key exists.
 */
using Microsoft.Win32;

namespace nsRegistry
{
  /// <summary>
  /// Registry access as the pillars use it
  /// </summary>
  public interface IRegistry
  {
    RegistryKey MetOpenKey(string p_REGPATH, bool WithWriteAccess);
    RegistryKey MetOpenKey(string p_REGPATH);
    bool MetSetValue(string p_Key, string p_Value, RegistryKey regKey);
    bool MetCloseKey(RegistryKey regKey);
    RegistryKey MetCreateSubKey(string strParentKeyPath_p, string strSubKeyName_p);
    bool MetKeyExists(string strKeyPath_p);
  }
}
