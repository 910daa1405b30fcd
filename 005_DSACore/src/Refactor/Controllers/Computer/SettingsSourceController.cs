/*
 * Stores every setting as a string through the RegistryController singleton, converting ints and
 * bools with ToString and DateTimes to their tick count. Typed reads parse that string and throw a
 * plain Exception when parsing fails, while string reads return the raw value.
 */
using DSAUtility;
using System;

namespace DSACore.Refactor.Controllers.Computer
{
	public class SettingsSourceController : Interfaces.ISettingsSource
	{
		public int ReadIntSetting(string key)
		{
			int result;
			if (int.TryParse(RegistryController.GetInstance().GetSettingValue(key), out result))
				return result;

			throw new Exception();
		}
		public string ReadStringSetting(string key)
		{
			return RegistryController.GetInstance().GetSettingValue(key);
		}
		public bool ReadBoolSetting(string key)
		{
			bool result;
			if (bool.TryParse(RegistryController.GetInstance().GetSettingValue(key), out result))
				return result;

			throw new Exception();
		}
		/// <summary>
		/// Only ticks are stored, so the DateTimeKind is lost and values read back as Unspecified.
		/// </summary>
		public DateTime ReadDateTimeSetting(string key)
		{
			long ticks;
			if (long.TryParse(RegistryController.GetInstance().GetSettingValue(key), out ticks))
				return new DateTime(ticks);

			throw new Exception();
		}

		public void SaveIntSetting(string key, int value)
		{
			RegistryController.GetInstance().SetSettingValue(key, value.ToString());
		}
		public void SaveStringSetting(string key, string value)
		{
			RegistryController.GetInstance().SetSettingValue(key, value);
		}
		public void SaveBoolSetting(string key, bool value)
		{
			RegistryController.GetInstance().SetSettingValue(key, value.ToString());
		}
		public void SaveDateTimeSetting(string key, DateTime value)
		{
			RegistryController.GetInstance().SetSettingValue(key, value.Ticks.ToString());
		}
	} 
}
