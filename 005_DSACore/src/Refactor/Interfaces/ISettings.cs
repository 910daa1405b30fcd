/*
 * Declares get/set pairs for stored settings. They cover log, download and data-source folders,
 * the language, the source environment, the Intel detection override, the number of concurrent
 * downloads, automatic scan frequency with last and next scan times, the number of available
 * updates, and whether the last scan was user-initiated. Setters take values as given, and any
 * range checks belong to implementations. LogSettings takes no arguments.
 */
using System;
using DSAUtility;

namespace DSACore.Interfaces
{
    public interface ISettings
    {
        string GetLogDirectory();
        void SetLogDirectory(string logDirectory);
        LanguageSetting GetLanguageSetting();

        void SetLanguageSetting(LanguageSetting value);

        SourceEnvironment GetSourceEnvironment();

        void SetSourceEnvironment(SourceEnvironment value);
        bool GetOverrideIntelDetection();
        void SetOverrideIntelDetection(bool value);
        int GetConcurrentDownloads();
        void SetConcurrentDownloads(int value);
        string GetDownloadDirectory();
        void SetDownloadDirectory(string value);
        AutoCheckScanFrequency GetAutoCheckScanFrequency();

        void SetAutoCheckScanFrequency(AutoCheckScanFrequency value);

        DateTime GetAutoCheckScanLastScan();
        void SetAutoCheckScanLastScan(DateTime value);
        DateTime GetAutoCheckScanNextScan();
        void SetAutoCheckScanNextScan(DateTime value);
        int GetNumberUpdatesAvailable();
        void SetNumberUpdatesAvailable(int value);
        bool GetUserInitiatedScan();
        void SetUserInitiatedScan(bool value);
        string GetDataSourceDirectory();
        void SetDataSourceDirectory(string value);
        void LogSettings();
    }
}
