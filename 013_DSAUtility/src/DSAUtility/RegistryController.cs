/*
 * Wraps Microsoft.Win32 registry access behind one shared instance. Helpers taking a hive open a
 * subkey from a cached base key, read, write or delete a value, and dispose the subkey; helpers
 * taking a RegistryKey leave ownership with the caller. Base keys use the 64-bit view on a 64-bit
 * OS and the 32-bit view otherwise, but GetRegistryKey searches both views. Product settings,
 * install states and the reboot flag live under fixed LocalMachine subkeys, and each write there
 * creates the subkey first because SetStringValue quietly skips a missing key.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DSAUtility.Models;

namespace DSAUtility
{
  public class RegistryController : LoggingBaseClass
  {
    public const string DotNetFrameworkVersionsSubKey = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\";
    public const string InternetBrowsersSubKey = "SOFTWARE\\Clients\\StartMenuInternet\\";
    public const string InternetExplorerSubKeyValue = "Internet Explorer";
    public const string InternetExplorerVersionSubKey = "SOFTWARE\\Microsoft\\Internet Explorer";
    /// <summary>
    /// Maps the first segment of a textual path to its hive for SplitRegistryPath; the default
    /// comparer is case-sensitive, so lowercase hive names are rejected.
    /// </summary>
    private static readonly Dictionary<string, RegistryHive> _registryHiveDictionary = new Dictionary<string, RegistryHive>
    {
      {
        "HKEY_CLASSES_ROOT",
        RegistryHive.ClassesRoot
      },
      {
        "HKEY_CURRENT_USER",
        RegistryHive.CurrentUser
      },
      {
        "HKEY_LOCAL_MACHINE",
        RegistryHive.LocalMachine
      },
      {
        "HKEY_USERS",
        RegistryHive.Users
      },
      {
        "HKEY_CURRENT_CONFIG",
        RegistryHive.CurrentConfig
      }
    };
    private static readonly RegistryController _instance = new RegistryController();
    /// <summary>
    /// Filled lazily by OpenBaseKey, one entry per hive; entries are never removed or disposed, so
    /// the using blocks elsewhere dispose only subkeys.
    /// </summary>
    private readonly Dictionary<RegistryHive, RegistryKey> _baseKeys;
    // Mono's file-backed registry loses values when threads open one key at the same time, so the
    // settings (read by parallel scan tasks and service calls) are read and written one at a time.
    private static readonly object _settingsLock = new object();

    public static RegistryController GetInstance()
    {
      return _instance;
    }

    /// <summary>
    /// Opens the subkey writable; when the hive or subkey is missing, nothing is written and no
    /// error is raised.
    /// </summary>
    public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
    {
      using (var registryKey = OpenBaseKey(hive)?.OpenSubKey(subkey, true))
      {
        if (registryKey == null) return;
        registryKey.SetValue(valueName, valueData);
      }
    }

    /// <summary>
    /// Returns null when the subkey or value is missing; a stored value of another type makes the
    /// string cast throw InvalidCastException.
    /// </summary>
    public string GetStringValue(RegistryHive hive, string subkey, string valueName)
    {
      using (var registryKey = OpenBaseKey(hive).OpenSubKey(subkey))
      {
        return (string) registryKey?.GetValue(valueName);
      }
    }

    /// <summary>
    /// The caller opened key and keeps ownership of it, including disposal.
    /// </summary>
    public string GetStringValue(RegistryKey key, string valueName)
    {
      return (string) key.GetValue(valueName);
    }

    public string[] GetMultiStringValue(RegistryKey key, string valueName)
    {
      return (string[]) key.GetValue(valueName);
    }

    /// <summary>
    /// Checks the stored kind first, so a QWORD or string value yields null with a warning instead
    /// of a cast exception; GetValueKind throws IOException for a missing value, which also becomes
    /// null.
    /// </summary>
    public int? GetIntValue(RegistryKey key, string valueName)
    {
      if (key == null)
        return null;
      try
      {
        var kind = key.GetValueKind(valueName);
        if (kind != RegistryValueKind.DWord)
        {
          DsaUtility.Logging.TraceWarning($"{key}\\{valueName} is {kind}, not DWORD", GetType());
          return null;
        }
        return (int) key.GetValue(valueName);
      }
      catch (IOException e)
      {
        DsaUtility.Logging.TraceWarning($"Failed to get value for {key}\\{valueName}", e, GetType());
        return null;
      }
    }

    /// <summary>
    /// Uses the same view as OpenBaseKey and returns the opened subkey, or null when absent, for
    /// the caller to dispose.
    /// </summary>
    public RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
    {
      return OpenBaseKey(hive).OpenSubKey(subkey);
    }

    /// <summary>
    /// Unless force32Bit is set, a 64-bit OS tries the 64-bit view first and then the 32-bit view,
    /// returning the first match. Example: a key present only in the 32-bit view is still found on
    /// the second pass.
    /// </summary>
    public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
    {
      var baseKeyList = OpenBaseKeyList(hive, force32Bit);
      foreach (var baseKey in baseKeyList)
      {
        var registryKey = baseKey.OpenSubKey(key, writeAccess);
        if (registryKey != null)
        {
          return registryKey;
        }
      }
      return null;
    }

    /// <summary>
    /// A missing subkey and a missing value both give false; the looked-up value is logged either
    /// way.
    /// </summary>
    public bool DoesValueExist(RegistryHive hive, string subkey, string valueName)
    {
      TraceMethodStart();
      bool exists;
      using (var registryKey = OpenBaseKey(hive).OpenSubKey(subkey))
      {
        var value = registryKey?.GetValue(valueName);
        DsaUtility.Logging.TraceInformation($"{hive}\\{subkey}\\{valueName} = {value}", GetType());
        exists = value != null;
      }
      TraceMethodEnd($"{exists}");
      return exists;
    }

    /// <summary>
    /// A missing subkey is ignored, but RegistryKey.DeleteValue throws for a missing value;
    /// DeleteInstallStates catches that per value.
    /// </summary>
    public void DeleteValue(RegistryHive hive, string subkey, string valueName)
    {
      using (var registryKey = OpenBaseKey(hive).OpenSubKey(subkey, true))
      {
        if (registryKey == null) return;
        registryKey.DeleteValue(valueName);
      }
    }

    /// <summary>
    /// Example: HKEY_LOCAL_MACHINE\SOFTWARE\A\B\Name splits into LocalMachine, SOFTWARE\A\B and
    /// Name. Fewer than three segments or an unknown hive gives null, and other failures, such as a
    /// null path, are logged and also give null.
    /// </summary>
    public RegistryQuery SplitRegistryPath(string registryPath)
    {
      TraceMethodStart($"query: {registryPath}");
      try
      {
        var strArray = registryPath.Split('\\');
        if (strArray.Length < 3 || !_registryHiveDictionary.ContainsKey(strArray[0]))
        {
          DsaUtility.Logging.TraceError(registryPath + " not well formatted.", GetType());
          TraceMethodEnd("null");
          return null;
        }
        var hive = _registryHiveDictionary[strArray[0]];
        string valueName = strArray.Last();
        string subKeyWithSlash = "";
        // Rejoins the middle segments, each followed by a separator; with at least three segments
        // at least one is added, so Remove always has a trailing character to drop.
        for (int index = 1; index < strArray.Length - 1; ++index)
          subKeyWithSlash = subKeyWithSlash + strArray[index] + "\\";
        string subKey = subKeyWithSlash.Remove(subKeyWithSlash.Length - 1);
        TraceMethodEnd($"{hive}, {subKey}, {valueName}");
        return new RegistryQuery(hive, subKey, valueName);
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Failed to split registry path", ex, GetType());
      }
      TraceMethodEnd("null");
      return null;
    }

    public void SetInstallState(int recordId, string fileHash)
    {
      if (string.IsNullOrWhiteSpace(fileHash))
        return;
      // The value name is the record id in decimal and its data is the file hash; a later call
      // with the same id overwrites it.
      CreateKeyIfNotExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Available Updates");
      SetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Available Updates", recordId.ToString(), fileHash);
    }

    public void DeleteInstallStates()
    {
      // Null means the key is absent and there is nothing to delete; a failed deletion is logged
      // and the remaining values are still tried.
      var valueNames = GetRegistryKey(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Available Updates")?.GetValueNames();
      if (valueNames == null)
        return;
      foreach (var str in valueNames)
      {
        try
        {
          DeleteValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Available Updates", str);
        }
        catch (Exception ex)
        {
          DsaUtility.Logging.TraceError("Failed to delete " + Path.Combine(RegistryHive.LocalMachine.ToString(), "Software\\Intel\\Driver and Support Assistant\\Available Updates", str), ex, GetType());
        }
      }
    }

    public void SetStartOnRebootFlag(bool value)
    {
      CreateKeyIfNotExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant");
      // Stored as the text True or False produced by bool.ToString.
      SetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "startOnReboot", value.ToString());
    }

    public void SetSettingValue(string key, string value)
    {
      lock (_settingsLock)
      {
        // Created first because SetStringValue drops the write when the settings key is missing,
        // which would lose the first setting saved.
        CreateKeyIfNotExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Settings");
        SetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Settings", key, value);
      }
    }

    public string GetSettingValue(string key)
    {
      lock (_settingsLock)
      {
        // Null means the settings key or value is absent, which SettingsSourceController treats as
        // unset.
        return GetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Settings", key);
      }
    }

    private RegistryController()
    {
      _baseKeys = new Dictionary<RegistryHive, RegistryKey>();
    }

    /// <summary>
    /// Opens and caches the base key on first use for each hive; later calls return the cached key.
    /// </summary>
    private RegistryKey OpenBaseKey(RegistryHive hive)
    {
      if (_baseKeys.ContainsKey(hive))
        return _baseKeys[hive];
      var registryKey = Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(hive, RegistryView.Registry64) : RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
      _baseKeys.Add(hive, registryKey);
      return registryKey;
    }

    /// <summary>
    /// Returns newly opened base keys with the 64-bit view first when it applies, so list order
    /// sets GetRegistryKey's search order.
    /// </summary>
    private List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
    {
      var registryKeyList = new List<RegistryKey>();
      if (Environment.Is64BitOperatingSystem && !force32Bit)
      {
        var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        registryKeyList.Add(baseKey);
      }
      var registryKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
      registryKeyList.Add(registryKey);
      return registryKeyList;
    }

    /// <summary>
    /// Opens its own base key with the same view rule as OpenBaseKey and disposes it; CreateSubKey
    /// also creates any missing intermediate keys.
    /// </summary>
    private void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey)
    {
      using (var registryKey = RegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
      {
        if (registryKey.OpenSubKey(registrySubKey) != null)
          return;
        registryKey.CreateSubKey(registrySubKey);
      }
    }
  }
}
