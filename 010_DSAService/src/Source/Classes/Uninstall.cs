using System;
using System.IO;
using DSACore;
using DSAUtility;

namespace DSAService.Source.Classes
{
    /// <summary>
    /// Removes what an update of the program leaves behind: the installer of the latest version,
    /// which the service helper's self-update downloads into the "Temp" folder of the download
    /// directory and runs; that install restarts this service.
    /// </summary>
    public class Uninstall : LoggingBaseClass
    {
        private const string SELF_UPDATE_SUBDIRECTORY = "Temp";

        /// <summary>
        /// Errors are only logged.
        /// </summary>
        public void InstallCleanup()
        {
            TraceMethodStart();

            try
            {
                var downloadDirectory = DsaApp.Settings.GetDownloadDirectory();
                var latestDsa = DsaApp.DsaVersion.GetLatestDsaDetails();

                if (string.IsNullOrWhiteSpace(downloadDirectory) || latestDsa?.DownloadUrl == null)
                {
                    TraceMethodEnd("Nothing to clean up");
                    return;
                }

                // Named as the self-update names the downloaded file
                var downloadUrl = latestDsa.DownloadUrl;
                var installer = Path.Combine(downloadDirectory, SELF_UPDATE_SUBDIRECTORY,
                    downloadUrl.Substring(downloadUrl.LastIndexOf("/", StringComparison.OrdinalIgnoreCase) + 1));

                if (File.Exists(installer))
                {
                    File.Delete(installer);

                    DsaUtility.Logging.TraceInformation("Deleted " + installer, GetType());
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Install cleanup failed", ex, GetType());
            }

            TraceMethodEnd();
        }
    }
}
