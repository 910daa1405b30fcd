/*
 * Exposes typed application settings on top of a string-keyed settings source. Each getter
 * validates the stored value and, when it is missing, unparsable or out of range, logs an error
 * and falls back to a default. Setters write through the source and log the change; some validate
 * first and throw ArgumentException, and a few trigger side effects such as changing the log
 * directory, clearing the operating-system cache or recomputing the next automatic scan. Build
 * kind gates several values: production builds pin the source environment and disable the
 * detection override, and the data source directory exists only in dev builds.
 */
using DSAUtility;
using System;

namespace DSACore.Refactor.Controllers.Computer
{
	public class SettingsController : LoggingBaseClass, Interfaces.ISettings
	{
		/// <summary>
		/// Keys under which each value is stored in the settings source; renaming one orphans
		/// values already saved under the old key.
		/// </summary>
		const string LOGGING_DIRECTORY_SETTING_NAME = "LoggingDirectory";
		const string LANGUAGE_SETTING_NAME = "LanguageSetting";
		const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";
		const string OVERRIDE_INTEL_DETECTION_NAME = "OverrideIntelDetection";
		const string CONCURRENT_DOWNLOADS_SETTING_NAME = "ConcurrentDownloads";
		const string DOWNLOAD_DIRECTORY_SETTING_NAME = "DownloadDirectory";
		const string AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME = "AutoCheckScanFrequency";
		const string AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME = "AutoCheckScanLastScan";
		const string AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME = "AutoCheckScanNextScan";
		const string NUMBER_UPDATES_AVAILABLE_SETTING_NAME = "NumberUpdatesAvailable";
		const string USER_INITIATED_SCAN_SETTING_NAME = "UserInitiatedScan";
		const string DATA_SOURCE_DIRECTORY_SETTING_NAME = "DataSourceDirectory";

		/// <summary>
		/// Backing store for every read and write; its typed read methods throw when a value
		/// doesn't parse, and the getters here catch that to apply defaults.
		/// </summary>
		readonly Interfaces.ISettingsSource _settingsSourceController;
		FileHelper _fileHelper;

		public DSAUtility.Interfaces.ILogging Logging { private get; set; }
		/// <summary>
		/// Write-only; each assignment replaces the FileHelper with a new one using the given file
		/// system, and later directory checks go through it.
		/// </summary>
		public DSAUtility.Interfaces.IFileSystem FileSystem
		{
			set
			{
				this._fileHelper = new FileHelper();
				this._fileHelper.FileSystem = value;
			}
		}
		public DSAUtility.Interfaces.IBuildKind BuildKind { private get; set; }

		public SettingsController()
		{
			this._settingsSourceController = new SettingsSourceController();
			this.Logging = DsaUtility.Logging;
			this._fileHelper = new FileHelper();
			this.BuildKind = new DSAUtility.BuildKind();
		}
		/// <summary>
		/// Same setup as the default constructor, but reads and writes go through the supplied
		/// settings source instead of a SettingsSourceController.
		/// </summary>
		public SettingsController(Interfaces.ISettingsSource settingsOverride)
		{
			this._settingsSourceController = settingsOverride;
			this.Logging = DsaUtility.Logging;
			this._fileHelper = new FileHelper();
			this.BuildKind = new DSAUtility.BuildKind();
		}

		/// <summary>
		/// A null or empty stored value falls back to the logging component's default directory; a
		/// stored path is not re-validated here.
		/// </summary>
		public string GetLogDirectory()
		{
			string foundDir = _settingsSourceController.ReadStringSetting(LOGGING_DIRECTORY_SETTING_NAME);
			if (string.IsNullOrEmpty(foundDir))
				return Logging.GetDefaultLoggingDirectory();
			return foundDir;
		}
		/// <summary>
		/// An invalid directory is logged and throws ArgumentException without saving; a valid one
		/// is saved and also becomes the active log directory.
		/// </summary>
		public void SetLogDirectory(string value)
		{
			string errorString;
			if (_fileHelper.IsValidDirectory(value, out errorString))
			{
				_settingsSourceController.SaveStringSetting(LOGGING_DIRECTORY_SETTING_NAME, value);
				Logging.ChangeLogDirectory(value);
				DsaUtility.Logging.TraceError("LoggingDirectory changed to " + value, GetType());
			}
			else
			{
				DsaUtility.Logging.TraceError(errorString, GetType());
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// A stored integer that isn't a defined LanguageSetting member yields SystemDefault, just
		/// like a read failure.
		/// </summary>
		public LanguageSetting GetLanguageSetting()
		{
			try
			{
				var result = _settingsSourceController.ReadIntSetting(LANGUAGE_SETTING_NAME);

				if (!Enum.IsDefined(typeof(LanguageSetting), result))
					throw new ArgumentException();

				return (LanguageSetting)result;
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get LanguageSetting setting", GetType());
				return LanguageSetting.SystemDefault;
			}
		}
		public void SetLanguageSetting(LanguageSetting value)
		{
			_settingsSourceController.SaveIntSetting(LANGUAGE_SETTING_NAME, (int)value);
			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", LANGUAGE_SETTING_NAME, value), GetType());
		}

		/// <summary>
		/// Production builds return Production without reading the store. Other builds return
		/// Production for an undefined or unreadable value. Beta builds map a stored Staging to
		/// Test, and all other values come back as stored.
		/// </summary>
		public SourceEnvironment GetSourceEnvironment()
		{
			if (BuildKind.IsProdBuild())
				return SourceEnvironment.Production;

			try
			{
				var result = _settingsSourceController.ReadIntSetting(SOURCE_ENVIRONMENT_SETTING_NAME);

				if (!Enum.IsDefined(typeof(SourceEnvironment), result))
					throw new ArgumentException();

				if (BuildKind.IsBetaBuild() && result == (int)SourceEnvironment.Staging)
					return SourceEnvironment.Test;
				else
					return (SourceEnvironment)result;
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get SourceEnvironment setting", GetType());
				return SourceEnvironment.Production;
			}
		}
		/// <summary>
		/// changeDetected starts true, so if the old value can't be read the cache is cleared
		/// anyway; when old and new values are equal the cache is left alone. The value is saved
		/// before the cache is cleared.
		/// </summary>
		public void SetSourceEnvironment(SourceEnvironment value)
		{
			bool changeDetected = true;
			try
			{
				changeDetected = _settingsSourceController.ReadIntSetting(SOURCE_ENVIRONMENT_SETTING_NAME) != ((int)value);
			}
			catch (Exception ex)
			{
				DsaUtility.Logging.TraceError(ex, GetType());
			}

			_settingsSourceController.SaveIntSetting(SOURCE_ENVIRONMENT_SETTING_NAME, (int)value);
			if (changeDetected)
				DsaApp.OperatingSystems.ClearOperatingSystemsCache();

			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", SOURCE_ENVIRONMENT_SETTING_NAME, value), GetType());
		}

		/// <summary>
		/// False in production builds and whenever the stored value is missing or not a bool.
		/// </summary>
		public bool GetOverrideIntelDetection()
		{
			if (BuildKind.IsProdBuild())
				return false;

			try
			{
				return _settingsSourceController.ReadBoolSetting(OVERRIDE_INTEL_DETECTION_NAME);
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get OverrideIntelDetection setting", GetType());
				return false;
			}
		}
		public void SetOverrideIntelDetection(bool value)
		{
			_settingsSourceController.SaveBoolSetting(OVERRIDE_INTEL_DETECTION_NAME, value);
			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", OVERRIDE_INTEL_DETECTION_NAME, value), GetType());
		}

		/// <summary>
		/// The valid range is 1 to 5; anything outside it or unreadable gives 3, so a stored 7
		/// reads as 3.
		/// </summary>
		public int GetConcurrentDownloads()
		{
			int result;
			try
			{
				result = _settingsSourceController.ReadIntSetting(CONCURRENT_DOWNLOADS_SETTING_NAME);
				if (result < 1 || result > 5)
					result = 3;
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get ConcurrentDownloads setting", GetType());
				result = 3;
			}

			return result;
		}
		/// <summary>
		/// Rejects values outside 1 to 5 with ArgumentException, the same range the getter accepts.
		/// </summary>
		public void SetConcurrentDownloads(int value)
		{
			if (value < 1 || value > 5)
				throw new ArgumentException();

			_settingsSourceController.SaveIntSetting(CONCURRENT_DOWNLOADS_SETTING_NAME, value);
			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", CONCURRENT_DOWNLOADS_SETTING_NAME, value), GetType());
		}

		/// <summary>
		/// Returns null both when nothing is stored and when the stored directory fails validation,
		/// so callers must handle null.
		/// </summary>
		public string GetDownloadDirectory()
		{
			string foundDir = _settingsSourceController.ReadStringSetting(DOWNLOAD_DIRECTORY_SETTING_NAME);
			if (string.IsNullOrEmpty(foundDir))
				return null;

			string errorString;
			if (!_fileHelper.IsValidDirectory(foundDir, out errorString))
			{
				DsaUtility.Logging.TraceError("User configured DownloadDirectory " + foundDir + " cannot be accessed: " + errorString, GetType());
				return null;
			}

			return foundDir;
		}
		public void SetDownloadDirectory(string value)
		{
			string errorString;
			if (_fileHelper.IsValidDirectory(value, out errorString))
			{
				_settingsSourceController.SaveStringSetting(DOWNLOAD_DIRECTORY_SETTING_NAME, value);
				DsaUtility.Logging.TraceInformation("DownloadDirectory changed to " + value, GetType());
			}
			else
			{
				DsaUtility.Logging.TraceError(errorString, GetType());
				throw new ArgumentException();
			}
		}

		public AutoCheckScanFrequency GetAutoCheckScanFrequency()
		{
			try
			{
				var result = _settingsSourceController.ReadIntSetting(AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME);

				if (!(Enum.IsDefined(typeof(AutoCheckScanFrequency), result)))
					throw new ArgumentException();

				return (AutoCheckScanFrequency)result;
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get AutoCheckScanFrequency setting", GetType());
				return AutoCheckScanFrequency.Weekly;
			}
		}
		/// <summary>
		/// Saves the frequency first, then recomputes and saves the next scan time from it and the
		/// last scan time, which is DateTime.MinValue when none was recorded.
		/// </summary>
		public void SetAutoCheckScanFrequency(AutoCheckScanFrequency value)
		{
			_settingsSourceController.SaveIntSetting(AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME, (int)value);
			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME, value), GetType());

			SetAutoCheckScanNextScan(DsaApp.AutoCheckScan.CalculateNextScanTime(value, GetAutoCheckScanLastScan()));
		}

		/// <summary>
		/// DateTime.MinValue signals that no last scan time could be read.
		/// </summary>
		public DateTime GetAutoCheckScanLastScan()
		{
			try
			{
				return _settingsSourceController.ReadDateTimeSetting(AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME);
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get AutoCheckScanLastScan setting", GetType());
				return DateTime.MinValue;
			}
		}
		public void SetAutoCheckScanLastScan(DateTime value)
		{
			_settingsSourceController.SaveDateTimeSetting(AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME, value);
			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME, value), GetType());
		}

		public DateTime GetAutoCheckScanNextScan()
		{
			try
			{
				return _settingsSourceController.ReadDateTimeSetting(AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME);
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get AutoCheckScanNextScan setting", GetType());
				return DateTime.MinValue;
			}
		}
		public void SetAutoCheckScanNextScan(DateTime value)
		{
			_settingsSourceController.SaveDateTimeSetting(AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME, value);
			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME, value), GetType());
		}

		/// <summary>
		/// A missing or unparsable count reads as 0.
		/// </summary>
		public int GetNumberUpdatesAvailable()
		{
			try
			{
				return _settingsSourceController.ReadIntSetting(NUMBER_UPDATES_AVAILABLE_SETTING_NAME);
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get NumberUpdatesAvailable setting", GetType());
				return 0;
			}
		}
		/// <summary>
		/// Negative counts are stored as 0.
		/// </summary>
		public void SetNumberUpdatesAvailable(int value)
		{
			if (value < 0)
				_settingsSourceController.SaveIntSetting(NUMBER_UPDATES_AVAILABLE_SETTING_NAME, 0);
			else
				_settingsSourceController.SaveIntSetting(NUMBER_UPDATES_AVAILABLE_SETTING_NAME, value);

			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", NUMBER_UPDATES_AVAILABLE_SETTING_NAME, value), GetType());
		}

		public bool GetUserInitiatedScan()
		{
			try
			{
				return _settingsSourceController.ReadBoolSetting(USER_INITIATED_SCAN_SETTING_NAME);
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get UserInitiatedScan setting", GetType());
				return false;
			}
		}
		public void SetUserInitiatedScan(bool value)
		{
			_settingsSourceController.SaveBoolSetting(USER_INITIATED_SCAN_SETTING_NAME, value);
			DsaUtility.Logging.TraceInformation(String.Format("{0} changed to {1}", USER_INITIATED_SCAN_SETTING_NAME, value), GetType());
		}

		/// <summary>
		/// Non-dev builds always get null. In dev builds, a stored path that fails validation, or
		/// any error while reading, also gives null; DriverController treats null as having no data
		/// file.
		/// </summary>
		public string GetDataSourceDirectory()
		{
			if (!BuildKind.IsDevBuild())
				return null;

			try
			{
				string foundDir = _settingsSourceController.ReadStringSetting(DATA_SOURCE_DIRECTORY_SETTING_NAME);
				string errorString;
				if (!_fileHelper.IsValidDirectory(foundDir, out errorString))
				{
					DsaUtility.Logging.TraceError("User configured DataSourceDirectory " + foundDir + " cannot be accessed: " + errorString, GetType());
					return null;
				}

				return foundDir;
			}
			catch
			{
				DsaUtility.Logging.TraceError("Unable to get DataSourceDirectory setting", GetType());
				return null;
			}
		}
		/// <summary>
		/// Saved without validation; GetDataSourceDirectory checks the path when it is read back.
		/// </summary>
		public void SetDataSourceDirectory(string value)
		{
			_settingsSourceController.SaveStringSetting(DATA_SOURCE_DIRECTORY_SETTING_NAME, value);
			DsaUtility.Logging.TraceInformation("DataSourceDirectory changed to " + value, GetType());
		}
	}
}
