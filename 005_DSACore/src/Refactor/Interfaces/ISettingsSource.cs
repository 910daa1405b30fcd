/*
 * Declares typed storage of named settings: int, string, bool and DateTime each have one read and
 * one save method, addressed by a setting name string.
 */
using System;

namespace DSACore.Refactor.Interfaces
{
    public interface ISettingsSource
    {
        int ReadIntSetting(string settingName);
        string ReadStringSetting(string settingName);
        bool ReadBoolSetting(string settingName);
        DateTime ReadDateTimeSetting(string settingName);
        void SaveIntSetting(string settingName, int value);
        void SaveStringSetting(string settingName, string value);
        void SaveBoolSetting(string settingName, bool value);
        void SaveDateTimeSetting(string settingName, DateTime value);
    }
}
