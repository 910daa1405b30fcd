/*
 * Exposes the service's WCF operations by forwarding each call into core objects. Install and
 * download calls build a new Install or Download per request and pass the session and record
 * identifiers straight through. Scan and settings calls go to static members of DsaApp. The class
 * keeps no fields, so any state that lasts between calls lives in DsaApp or in those core types.
 */
namespace DSACommunicationService
{
    using DSAUtility;
    using DSACore;
    using System;
    using System.ServiceModel;
    using DSACore.WcfModels;
    using DSARestService;

    public class Dsa : IDsa, ISettings, IDownload, IInstall, INotification
    {
        /// <summary>
        /// A fresh Install per call means nothing carries over through this object; exceptions are
        /// not caught here and go back to the WCF caller.
        /// </summary>
        public DSACore.WcfModels.InstallDetail GetInstallDetail(ulong sessionId, int recordId)
        {
            Install install = new Install();
            return install.GetInstallDetail(sessionId, recordId);
        }

        public void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath)
        {
            Install install = new Install();
            install.SetArchiveExtractPath(sessionId, recordId, extractPath);
        }

        public void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory)
        {
            Download download = new Download();
            download.SetSessionDownloadDirectory(sessionId, downloadDirectory);
        }

        /// <summary>
        /// Reads from the shared DsaApp.AutoCheckScan object, with no exception handling.
        /// </summary>
        public AutoDetectDetails GetLastScanDetails()
        {
            return DsaApp.AutoCheckScan.GetAutoDetectDetails();
        }

        public void SetLogDirectorySetting(string value)
        {
            // Every setter below wraps one call in a catch-all: a failure is logged under the
            // operation's name and then dropped, so the client sees a normal return either way.
            try
            {
                DsaApp.Settings.SetLogDirectory(value);
            }
            catch (Exception ex)
            {
                // base.GetType() gives the runtime type of this instance, so the log names Dsa or
                // a derived class.
                DsaUtility.Logging.TraceError(ex, base.GetType(), "", "SetLogDirectorySetting");
            }
        }

        public void SetDownloadDirectorySetting(string value)
        {
            try
            {
                DsaApp.Settings.SetDownloadDirectory(value);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, base.GetType(), "", "SetDownloadDirectorySetting");
            }
        }

        public void SetConcurrentDownloadsSetting(int value)
        {
            try
            {
                // No range check here, so a value such as 0 or -1 reaches SetConcurrentDownloads
                // unchanged.
                DsaApp.Settings.SetConcurrentDownloads(value);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, base.GetType(), "", "SetConcurrentDownloadsSetting");
            }
        }

        public void SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency value)
        {
            try
            {
                DsaApp.Settings.SetAutoCheckScanFrequency(value);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, base.GetType(), "", "SetAutoCheckScanFrequencySetting");
            }
        }

        public void SetLanguageSetting(LanguageSetting value)
        {
            try
            {
                DsaApp.Settings.SetLanguageSetting(value);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, base.GetType(), "", "SetLanguageSetting");
            }
        }

        public void SetSourceEnvironmentSetting(SourceEnvironment value)
        {
            try
            {
                DsaApp.Settings.SetSourceEnvironment(value);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, base.GetType(), "", "SetSourceEnvironmentSetting");
            }
        }

        public void SetOverrideIntelDetectionSetting(bool value)
        {
            try
            {
                DsaApp.Settings.SetOverrideIntelDetection(value);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, base.GetType(), "", "SetOverrideIntelDetectionSetting");
            }
        }
    }
}
