/*
 * Stores every setting as a string value under the registry settings key and converts values on
 * read and write. A missing value reads as null, while text that fails to parse throws;
 * SettingsReadController catches that and substitutes a default.
 */
using DSAUtility.Interfaces;

namespace DSAUtility
{
  public class SettingsSourceController : ISettingsSource
  {
    public int? ReadIntSetting(string key)
    {
      var settingValue = DsaUtility.Registry.GetSettingValue(key);
      if (settingValue == null)
        return null;
      int result;
      if (int.TryParse(settingValue, out result))
        return result;
      throw new System.Exception("Failed to parse an int from " + settingValue);
    }

    public string ReadStringSetting(string key)
    {
      return DsaUtility.Registry.GetSettingValue(key);
    }

    public bool? ReadBoolSetting(string key)
    {
      var settingValue = DsaUtility.Registry.GetSettingValue(key);
      if (settingValue == null)
        return null;
      bool result;
      if (bool.TryParse(settingValue, out result))
        return result;
      throw new System.Exception("Failed to parse a bool from " + settingValue);
    }

    /// <summary>
    /// Values are stored as a Ticks count, so DateTimeKind is not kept and values come back as
    /// Unspecified. Example: a saved 10000000 reads back as one second after DateTime.MinValue.
    /// </summary>
    public System.DateTime? ReadDateTimeSetting(string key)
    {
      var settingValue = DsaUtility.Registry.GetSettingValue(key);
      if (settingValue == null)
        return null;
      long result;
      if (long.TryParse(settingValue, out result))
        return new System.DateTime(result);
      throw new System.Exception("Failed to parse a DateTime from " + settingValue);
    }

    public void SaveIntSetting(string key, int value)
    {
      DsaUtility.Registry.SetSettingValue(key, value.ToString());
    }

    public void SaveStringSetting(string key, string value)
    {
      DsaUtility.Registry.SetSettingValue(key, value);
    }

    /// <summary>
    /// bool.ToString writes True or False, which bool.TryParse reads back regardless of case.
    /// </summary>
    public void SaveBoolSetting(string key, bool value)
    {
      DsaUtility.Registry.SetSettingValue(key, value.ToString());
    }

    public void SaveDateTimeSetting(string key, System.DateTime value)
    {
      DsaUtility.Registry.SetSettingValue(key, value.Ticks.ToString());
    }
  }
}
