/*
 * Writes user and application settings through an ISettingsSource, validating or clamping values
 * first and logging each change; reads come from the SettingsReadController base. Both
 * constructors set the source used for writes. Some setters do more than store a value: changing
 * the log directory redirects logging, and changing the scan frequency recomputes the next scan
 * time from the stored last scan.
 */
using System;
using DSACore.Interfaces;
using DSAUtility;
using DSAUtility.Interfaces;

namespace DSACore.Controllers.Computer
{
    public class SettingsController : SettingsReadController, ISettings
    {
        /// <summary>
        /// Receives every Save call in this class and is set once by the constructor.
        /// </summary>
        private readonly ISettingsSource _settingsSourceController;

        /// <summary>
        /// Validates directory paths. It is replaced whenever FileSystem is assigned, which is why
        /// it is not readonly.
        /// </summary>
        private FileHelper _fileHelper;

        private readonly ILogging _logging;

        #region setting names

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

        #endregion

        /// <summary>
        /// Setting the file system also rebuilds _fileHelper around it, so the directory checks in
        /// the setters use the same file system as the base class.
        /// </summary>
        public override IFileSystem FileSystem
        {
            set
            {
                base.FileSystem = value;
                this._fileHelper = new FileHelper
                {
                    FileSystem = value
                };
            }
        }

        public SettingsController()
        {
            this._settingsSourceController = new SettingsSourceController();
            this._logging = DsaUtility.Logging;
            this._fileHelper = new FileHelper();
        }

        /// <summary>
        /// The given source serves both the writes here and the reads in the base class, so both go
        /// to one store.
        /// </summary>
        public SettingsController(ISettingsSource settingsOverride) : base(settingsOverride)
        {
            this._settingsSourceController = settingsOverride;
            this._logging = DsaUtility.Logging;
            this._fileHelper = new FileHelper();
        }

        #region set methods

        /// <summary>
        /// Saves the path first and then redirects the logger. An invalid path logs the helper's
        /// reason and throws an ArgumentException with no message, leaving the stored setting and
        /// the log directory unchanged.
        /// </summary>
        public void SetLogDirectory(string value)
        {
            string reason;
            // validate path
            if (this._fileHelper.IsValidDirectory(value, out reason))
            {
                this._settingsSourceController.SaveStringSetting(LOGGING_DIRECTORY_SETTING_NAME, value);
                this._logging.ChangeLogDirectory(value);
                DsaUtility.Logging.TraceInformation($"LoggingDirectory changed to {value}", GetType());
            }
            else
            {
                DsaUtility.Logging.TraceError(reason, GetType());
                throw new ArgumentException();
            }
        }

        public void SetLanguageSetting(LanguageSetting value)
        {
            // Enum settings are stored as their underlying integer value, so renumbering an enum
            // would change what stored values mean.
            this._settingsSourceController.SaveIntSetting(LANGUAGE_SETTING_NAME, (int)value);
            DsaUtility.Logging.TraceInformation($"{LANGUAGE_SETTING_NAME} changed to {value}", GetType());
        }

        public void SetSourceEnvironment(SourceEnvironment value)
        {
            this._settingsSourceController.SaveIntSetting(SOURCE_ENVIRONMENT_SETTING_NAME, (int)value);
            DsaUtility.Logging.TraceInformation($"{SOURCE_ENVIRONMENT_SETTING_NAME} changed to {value}", GetType());
        }

        public void SetOverrideIntelDetection(bool value)
        {
            this._settingsSourceController.SaveBoolSetting(OVERRIDE_INTEL_DETECTION_NAME, value);
            DsaUtility.Logging.TraceInformation($"{OVERRIDE_INTEL_DETECTION_NAME} changed to {value}", GetType());
        }

        public void SetConcurrentDownloads(int value)
        {
            // Accepts 1 through 5 inclusive; 0 or 6 throws ArgumentException and nothing is saved.
            if (value < 1 || value > 5)
                throw new ArgumentException();
            this._settingsSourceController.SaveIntSetting(CONCURRENT_DOWNLOADS_SETTING_NAME, value);
            DsaUtility.Logging.TraceInformation($"{CONCURRENT_DOWNLOADS_SETTING_NAME} changed to {value}", GetType());
        }

        public void SetDownloadDirectory(string value)
        {
            string reason;
            // Validated in the same way as the log directory, but the value is only stored and
            // nothing is redirected.
            if (this._fileHelper.IsValidDirectory(value, out reason))
            {
                this._settingsSourceController.SaveStringSetting(DOWNLOAD_DIRECTORY_SETTING_NAME, value);
                DsaUtility.Logging.TraceInformation($"DownloadDirectory changed to {value}", GetType());
            }
            else
            {
                DsaUtility.Logging.TraceError(reason, GetType());
                throw new ArgumentException();
            }
        }

        public void SetAutoCheckScanFrequency(AutoCheckScanFrequency value)
        {
            this._settingsSourceController.SaveIntSetting(AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME, (int)value);
            DsaUtility.Logging.TraceInformation($"{AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME} changed to {value}", GetType());

            // Recomputes the next scan from the stored last scan. Weekly with a last scan on the
            // 10th at 09:00 gives the 17th at 09:00, and a last scan of DateTime.MinValue makes
            // the count start from now.
            this.SetAutoCheckScanNextScan(DsaApp.AutoCheckScan.CalculateNextScanTime(value, this.GetAutoCheckScanLastScan()));
        }

        public void SetAutoCheckScanLastScan(DateTime value)
        {
            this._settingsSourceController.SaveDateTimeSetting(AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME, value);
            DsaUtility.Logging.TraceInformation($"{AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME} changed to {value}", GetType());
        }

        public void SetAutoCheckScanNextScan(DateTime value)
        {
            this._settingsSourceController.SaveDateTimeSetting(AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME, value);
            DsaUtility.Logging.TraceInformation($"{AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME} changed to {value}", GetType());
        }

        public void SetNumberUpdatesAvailable(int value)
        {
            // Negative counts are clamped rather than rejected: -3 is logged as an error and
            // stored as 0.
            if (value < 0)
            {
                DsaUtility.Logging.TraceError($"Attempted to set {NUMBER_UPDATES_AVAILABLE_SETTING_NAME} to {value}", GetType());
                value = 0;
            }

            this._settingsSourceController.SaveIntSetting(NUMBER_UPDATES_AVAILABLE_SETTING_NAME, value);
            DsaUtility.Logging.TraceInformation($"{NUMBER_UPDATES_AVAILABLE_SETTING_NAME} changed to {value}", GetType());
        }

        public void SetUserInitiatedScan(bool value)
        {
            this._settingsSourceController.SaveBoolSetting(USER_INITIATED_SCAN_SETTING_NAME, value);
            DsaUtility.Logging.TraceInformation($"{USER_INITIATED_SCAN_SETTING_NAME} changed to {value}", GetType());
        }

        public void SetDataSourceDirectory(string value)
        {
            // Unlike the other directory setters, this one stores the value without any path
            // validation.
            this._settingsSourceController.SaveStringSetting(DATA_SOURCE_DIRECTORY_SETTING_NAME, value);
            DsaUtility.Logging.TraceInformation($"{DATA_SOURCE_DIRECTORY_SETTING_NAME} changed to {value}", GetType());
        }

        /// <summary>
        /// Production builds skip the build flags, the source environment and the Intel-detection
        /// override. The data source directory is logged only in dev builds.
        /// </summary>
        public void LogSettings()
        {
            if (!Common.IsProdBuild())
            {
                DsaUtility.Logging.TraceInformation($"IsDevBuild: {Common.IsDevBuild()}", GetType());
                DsaUtility.Logging.TraceInformation($"IsBetaBuild: {Common.IsBetaBuild()}", GetType());
            }
            DsaUtility.Logging.TraceInformation($"LanguageSetting: {GetLanguageSetting()}", GetType());
            if (!Common.IsProdBuild())
            {
                DsaUtility.Logging.TraceInformation($"SourceEnvironment: {GetSourceEnvironment()}", GetType());
                DsaUtility.Logging.TraceInformation($"OverrideIntelDetection: {GetOverrideIntelDetection()}", GetType());
            }
            DsaUtility.Logging.TraceInformation($"LogDirectory: {GetLogDirectory()}", GetType());
            DsaUtility.Logging.TraceInformation($"DownloadDirectory: {GetDownloadDirectory()}", GetType());
            DsaUtility.Logging.TraceInformation($"ConcurrentDownloads: {GetConcurrentDownloads()}", GetType());
            DsaUtility.Logging.TraceInformation($"AutoCheckScanFrequency: {GetAutoCheckScanFrequency()}", GetType());
            if (Common.IsDevBuild())
            {
                DsaUtility.Logging.TraceInformation($"DataSourceDirectory: {GetDataSourceDirectory()}", GetType());
            }
        }

        #endregion
    }
}
