/*
 * Turns raw stored settings into typed values with fallbacks. Each getter asks the ISettingsSource
 * for the value and checks it against the allowed set or range. A missing or invalid value, and in
 * most getters an exception, is logged and replaced by a fixed default. Directory settings are
 * also checked through FileHelper, and BuildKind gates settings that apply only outside production
 * builds. The second constructor and the setters can replace the source, the file helper and the
 * build kind.
 */
using System;
using DSAUtility.Interfaces;

namespace DSAUtility
{
  public class SettingsReadController : ISettingsRead
  {
    /// <summary>
    /// The parameterless constructor uses the registry-backed SettingsSourceController here.
    /// </summary>
    private readonly ISettingsSource _settingsSourceController;
    /// <summary>
    /// Not readonly because the FileSystem setter replaces it.
    /// </summary>
    private FileHelper _fileHelper;
    private readonly ILogging _logging;
    private const string LOGGING_DIRECTORY_SETTING_NAME = "LoggingDirectory";
    private const string LANGUAGE_SETTING_NAME = "LanguageSetting";
    private const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";
    private const string OVERRIDE_INTEL_DETECTION_NAME = "OverrideIntelDetection";
    private const string CONCURRENT_DOWNLOADS_SETTING_NAME = "ConcurrentDownloads";
    private const string DOWNLOAD_DIRECTORY_SETTING_NAME = "DownloadDirectory";
    private const string AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME = "AutoCheckScanFrequency";
    private const string AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME = "AutoCheckScanLastScan";
    private const string AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME = "AutoCheckScanNextScan";
    private const string NUMBER_UPDATES_AVAILABLE_SETTING_NAME = "NumberUpdatesAvailable";
    private const string USER_INITIATED_SCAN_SETTING_NAME = "UserInitiatedScan";
    private const string DATA_SOURCE_DIRECTORY_SETTING_NAME = "DataSourceDirectory";

    /// <summary>
    /// Write-only: each assignment builds a new FileHelper on the given file system, and later
    /// directory checks use it.
    /// </summary>
    public virtual IFileSystem FileSystem
    {
      set
      {
        _fileHelper = new FileHelper();
        _fileHelper.FileSystem = value;
      }
    }

    /// <summary>
    /// The getting side is private; getters read it on every call, so replacing it changes later
    /// results.
    /// </summary>
    public IBuildKind BuildKind { private get; set; }

    public SettingsReadController()
    {
      _settingsSourceController = new SettingsSourceController();
      _logging = DsaUtility.Logging;
      _fileHelper = new FileHelper();
      BuildKind = new BuildKind();
    }

    /// <summary>
    /// Uses the same defaults as the parameterless constructor, except that settings come from the
    /// given source.
    /// </summary>
    public SettingsReadController(ISettingsSource settingsOverride)
    {
      _settingsSourceController = settingsOverride;
      _logging = DsaUtility.Logging;
      _fileHelper = new FileHelper();
      BuildKind = new BuildKind();
    }

    /// <summary>
    /// Unset or invalid directories fall back to the logging default; no try block surrounds the
    /// source or FileHelper, so their exceptions reach the caller.
    /// </summary>
    public string GetLogDirectory()
    {
      var directory = _settingsSourceController.ReadStringSetting(LOGGING_DIRECTORY_SETTING_NAME);
      if (directory == null)
        return _logging.GetDefaultLoggingDirectory();
      string invalidReason;
      if (!_fileHelper.IsValidDirectory(directory, out invalidReason))
      {
        DsaUtility.Logging.TraceError("LoggingDirectory " + directory + " is not valid: " + invalidReason, GetType());
        return _logging.GetDefaultLoggingDirectory();
      }
      return directory;
    }

    /// <summary>
    /// Example: a stored 999 that matches no LanguageSetting member is logged and becomes
    /// SystemDefault, as does unparseable text, which the source reports by throwing.
    /// </summary>
    public LanguageSetting GetLanguageSetting()
    {
      try
      {
        var intSetting = _settingsSourceController.ReadIntSetting(LANGUAGE_SETTING_NAME);
        if (!intSetting.HasValue)
          return LanguageSetting.SystemDefault;
        if (!Enum.IsDefined(typeof(LanguageSetting), intSetting.Value))
        {
          DsaUtility.Logging.TraceError($"{intSetting.Value} is not a valid {LANGUAGE_SETTING_NAME} setting", GetType());
          return LanguageSetting.SystemDefault;
        }
        return (LanguageSetting) intSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get LanguageSetting setting", ex, GetType());
        return LanguageSetting.SystemDefault;
      }
    }

    /// <summary>
    /// Production builds ignore the stored value; other builds return any defined member and fall
    /// back to Production when the value is unset, undefined or unreadable.
    /// </summary>
    public SourceEnvironment GetSourceEnvironment()
    {
      if (BuildKind.IsProdBuild())
        return SourceEnvironment.Production;
      try
      {
        var intSetting = _settingsSourceController.ReadIntSetting(SOURCE_ENVIRONMENT_SETTING_NAME);
        if (!intSetting.HasValue)
          return SourceEnvironment.Production;
        if (!Enum.IsDefined(typeof(SourceEnvironment), intSetting.Value))
        {
          DsaUtility.Logging.TraceError($"{intSetting.Value} is not a valid {SOURCE_ENVIRONMENT_SETTING_NAME} setting", GetType());
          return SourceEnvironment.Production;
        }
        if (BuildKind.IsBetaBuild() && intSetting.Value == (int) SourceEnvironment.Test)
          return SourceEnvironment.Test;
        return (SourceEnvironment) intSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get SourceEnvironment setting", ex, GetType());
        return SourceEnvironment.Production;
      }
    }

    /// <summary>
    /// Always false in production builds; elsewhere an unset or unreadable value also gives false.
    /// </summary>
    public bool GetOverrideIntelDetection()
    {
      if (BuildKind.IsProdBuild())
        return false;
      try
      {
        var boolSetting = _settingsSourceController.ReadBoolSetting(OVERRIDE_INTEL_DETECTION_NAME);
        if (!boolSetting.HasValue)
          return false;
        return boolSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get OverrideIntelDetection setting", ex, GetType());
        return false;
      }
    }

    /// <summary>
    /// Accepts 1 through 5. Example: a stored 0 or 6 is logged and replaced by the default 3, as
    /// are unset and unreadable values.
    /// </summary>
    public int GetConcurrentDownloads()
    {
      try
      {
        var intSetting = _settingsSourceController.ReadIntSetting(CONCURRENT_DOWNLOADS_SETTING_NAME);
        if (!intSetting.HasValue)
          return 3;
        if (intSetting.Value < 1 || intSetting.Value > 5)
        {
          DsaUtility.Logging.TraceError($"{intSetting.Value} is not a valid {CONCURRENT_DOWNLOADS_SETTING_NAME} setting", GetType());
          return 3;
        }
        return intSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get ConcurrentDownloads setting", ex, GetType());
        return 3;
      }
    }

    /// <summary>
    /// Unlike the log directory there is no default path: null means the setting is unset or its
    /// directory is inaccessible. No try block is used here either.
    /// </summary>
    public string GetDownloadDirectory()
    {
      var directory = _settingsSourceController.ReadStringSetting(DOWNLOAD_DIRECTORY_SETTING_NAME);
      if (directory == null)
        return null;
      string invalidReason;
      if (!_fileHelper.IsValidDirectory(directory, out invalidReason))
      {
        DsaUtility.Logging.TraceError("DownloadDirectory " + directory + " cannot be accessed: " + invalidReason, GetType());
        return null;
      }
      return directory;
    }

    /// <summary>
    /// Weekly replaces unset, undefined and unreadable values.
    /// </summary>
    public AutoCheckScanFrequency GetAutoCheckScanFrequency()
    {
      try
      {
        var intSetting = _settingsSourceController.ReadIntSetting(AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME);
        if (!intSetting.HasValue)
          return AutoCheckScanFrequency.Weekly;
        if (!Enum.IsDefined(typeof(AutoCheckScanFrequency), intSetting.Value))
        {
          DsaUtility.Logging.TraceError($"{intSetting.Value} is not a valid {AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME} setting", GetType());
          return AutoCheckScanFrequency.Weekly;
        }
        return (AutoCheckScanFrequency) intSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get AutoCheckScanFrequency setting", ex, GetType());
        return AutoCheckScanFrequency.Weekly;
      }
    }

    /// <summary>
    /// DateTime.MinValue is returned when the value is unset or unreadable, so it also means no
    /// recorded time.
    /// </summary>
    public DateTime GetAutoCheckScanLastScan()
    {
      try
      {
        var dateTimeSetting = _settingsSourceController.ReadDateTimeSetting(AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME);
        if (!dateTimeSetting.HasValue)
          return DateTime.MinValue;
        return dateTimeSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get AutoCheckScanLastScan setting", ex, GetType());
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Uses the same MinValue fallback as the last-scan time.
    /// </summary>
    public DateTime GetAutoCheckScanNextScan()
    {
      try
      {
        var dateTimeSetting = _settingsSourceController.ReadDateTimeSetting(AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME);
        if (!dateTimeSetting.HasValue)
          return DateTime.MinValue;
        return dateTimeSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get AutoCheckScanNextScan setting", ex, GetType());
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Negative counts are logged and reported as 0, as are unset and unreadable values.
    /// </summary>
    public int GetNumberUpdatesAvailable()
    {
      try
      {
        var intSetting = _settingsSourceController.ReadIntSetting(NUMBER_UPDATES_AVAILABLE_SETTING_NAME);
        if (!intSetting.HasValue)
          return 0;
        if (intSetting.Value < 0)
        {
          DsaUtility.Logging.TraceError($"{intSetting.Value} is not a valid {NUMBER_UPDATES_AVAILABLE_SETTING_NAME} setting", GetType());
          return 0;
        }
        return intSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get NumberUpdatesAvailable setting", ex, GetType());
        return 0;
      }
    }

    /// <summary>
    /// Unset and unreadable values both read as false.
    /// </summary>
    public bool GetUserInitiatedScan()
    {
      try
      {
        var boolSetting = _settingsSourceController.ReadBoolSetting(USER_INITIATED_SCAN_SETTING_NAME);
        if (!boolSetting.HasValue)
          return false;
        return boolSetting.Value;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get UserInitiatedScan setting", ex, GetType());
        return false;
      }
    }

    /// <summary>
    /// Only dev builds honour this setting; other builds get null without reading the source.
    /// </summary>
    public string GetDataSourceDirectory()
    {
      if (!BuildKind.IsDevBuild())
        return null;
      try
      {
        var directory = _settingsSourceController.ReadStringSetting(DATA_SOURCE_DIRECTORY_SETTING_NAME);
        if (directory == null)
          return null;
        string invalidReason;
        if (!_fileHelper.IsValidDirectory(directory, out invalidReason))
        {
          DsaUtility.Logging.TraceError("DataSourceDirectory " + directory + " cannot be accessed: " + invalidReason, GetType());
          return null;
        }
        return directory;
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Unable to get DataSourceDirectory setting", ex, GetType());
        return null;
      }
    }
  }
}
