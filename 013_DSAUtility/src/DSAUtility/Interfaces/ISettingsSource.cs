/*
 * Stores and reads named int, string, bool and DateTime settings; the int, bool and DateTime
 * readers return nullable types, so they can report that no value was found.
 */
using System;

namespace DSAUtility.Interfaces
{
    public interface ISettingsSource
    {
        int? ReadIntSetting(string settingName);
        string ReadStringSetting(string settingName);
        bool? ReadBoolSetting(string settingName);
        DateTime? ReadDateTimeSetting(string settingName);
        void SaveIntSetting(string settingName, int value);
        void SaveStringSetting(string settingName, string value);
        void SaveBoolSetting(string settingName, bool value);
        void SaveDateTimeSetting(string settingName, DateTime value);
    }
}
