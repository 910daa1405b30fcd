/*
 * Read-only access to stored settings: the log, download and data-source directories, language,
 * source environment, concurrent download count, auto-scan schedule and timestamps, update count
 * and scan flags.
 */
using System;

namespace DSAUtility.Interfaces
{
    public interface ISettingsRead
    {
        string GetLogDirectory();
        LanguageSetting GetLanguageSetting();
        SourceEnvironment GetSourceEnvironment();
        bool GetOverrideIntelDetection();
        int GetConcurrentDownloads();
        string GetDownloadDirectory();
        AutoCheckScanFrequency GetAutoCheckScanFrequency();
        DateTime GetAutoCheckScanLastScan();
        DateTime GetAutoCheckScanNextScan();
        int GetNumberUpdatesAvailable();
        bool GetUserInitiatedScan();
        string GetDataSourceDirectory();
    }
}
