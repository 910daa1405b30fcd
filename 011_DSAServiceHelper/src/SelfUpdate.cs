/*
 * Replaces the installed program with its newest release and then restores its background service
 * and tray process. Update runs one fixed sequence. It asks DsaClient whether an update is needed
 * and for the release details and download folder, then downloads the installer into a Temp
 * subfolder. Next it kills every tray process and stops the service, runs the installer silently
 * and waits for it. Last, it starts the service and launches the tray if none is running. Each
 * step reports failure as false, and Update returns at the first one without undoing earlier
 * steps.
 */
namespace DSAServiceHelper
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using DSACore.WcfModels;
    using DSAUtility;
    using Resources;

    internal class SelfUpdate
    {
        /// <summary>
        /// Folder name appended to the download directory; the installer is saved there and later
        /// run from there.
        /// </summary>
        private const string SELF_UPDATE_SUBDIRECTORY = "Temp";
        /// <summary>
        /// Seconds that each WaitForStatus call waits for a stop, start or resume before it throws
        /// a timeout.
        /// </summary>
        private const int SERVICE_STATE_CHANGE_WAIT_TIME = 5;

        /// <summary>
        /// Returns true when nothing needs updating or every step succeeded, and false at the first
        /// failed step; a false after the stop step can leave the service and tray down.
        /// </summary>
        internal bool Update()
        {
            DsaVersionDetails latestDsa;
            string downloadDirectory;
            Process[] dsaTray;

            using (DsaClient oDsaClient = new DsaClient())
            {
                // Being up to date counts as success, so the caller gets true without any download
                // or restart.
                if (oDsaClient.IsLatestDsa())
                {
                    DsaUtility.Logging.TraceWarning("Program is not out-of-date", GetType(), string.Empty, nameof(Update));
                    return true;
                }

                latestDsa = oDsaClient.GetVersionDetails();

                // Without version details there is no download URL, so the update ends here.
                if (latestDsa == null)
                {
                    DsaUtility.Logging.TraceError("Failed to get version details", GetType(), string.Empty, nameof(Update));
                    return false;
                }

                downloadDirectory = oDsaClient.GetDownloadDirectorySetting();

                // A blank configured folder falls back to the one Resolve supplies; the client is
                // disposed before the download begins.
                if (string.IsNullOrWhiteSpace(downloadDirectory))
                {
                    downloadDirectory = Resolve.GetDownloadDirectory();
                }
            }
            
            // Example: a folder of C:\Downloads gives C:\Downloads\Temp, and this same path goes
            // to both the download and the install step.
            downloadDirectory = Path.Combine(downloadDirectory, SELF_UPDATE_SUBDIRECTORY);

            // The download happens before anything is stopped, so a failed download leaves the
            // running service and tray untouched.
            if (!this.DownloadLatestDsa(latestDsa, downloadDirectory))
            {
                return false;
            }

            try
            {
                // Every tray process is killed before installing; an empty array skips the loop.
                dsaTray = Process.GetProcessesByName("DSATray");

                if (dsaTray.Length > 0)
                {
                    foreach (Process process in dsaTray)
                    {
                        process.Kill();
                        DsaUtility.Logging.TraceInformation("Tray stopped", GetType(), string.Empty, nameof(Update));
                    }
                }

                // The outer catch turns any other error here, such as a service that does not
                // exist, into false.
                ServiceController oController = new ServiceController("DSAService");

                try
                {
                    // Running and Paused services are both stopped and awaited; any other state,
                    // such as Stopped or StopPending, passes through without waiting.
                    if (oController.Status == ServiceControllerStatus.Running)
                    {
                        oController.Stop();
                        oController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                    }
                    else if (oController.Status == ServiceControllerStatus.Paused)
                    {
                        oController.Stop();
                        oController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                    }
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    // A stop that does not reach Stopped within the wait time aborts the update
                    // before the installer runs.
                    DsaUtility.Logging.TraceError("SelfUpdate: Failed to stop service", GetType(), string.Empty, nameof(Update));
                    return false;
                }

                DsaUtility.Logging.TraceInformation("SelfUpdate: Service stopped", GetType(), string.Empty, nameof(Update));
            }
            catch (Exception oException)
            {
                DsaUtility.Logging.TraceError(oException, GetType(), string.Empty, nameof(Update));
                return false;
            }

            // The same version details and folder used for the download locate the installer file
            // here.
            if (!this.InstallNewDsa(latestDsa, downloadDirectory))
            {
                return false;
            }

            // StartService also resumes a paused service and treats an already running one as
            // success.
            if (!this.StartService())
            {
                return false;
            }

            DsaUtility.Logging.TraceInformation("Service started", GetType(), string.Empty, nameof(Update));

            try
            {
                // The tray is looked up again and launched only if no instance exists; its path
                // comes from the Program Files folder chosen by whether the OS is 64-bit, not from
                // the download folder.
                dsaTray = Process.GetProcessesByName("DSATray");

                if (dsaTray.Length == 0)
                {
                    Process.Start(Path.Combine(Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles), "Intel Driver and Support Assistant", "DSATray.exe"));
                    DsaUtility.Logging.TraceInformation("Tray started", GetType(), string.Empty, nameof(Update));
                }
                else
                {
                    DsaUtility.Logging.TraceInformation("Tray already started", GetType(), string.Empty, nameof(Update));
                }
            }
            catch (Exception oException)
            {
                DsaUtility.Logging.TraceError($"Error starting Tray: {oException}", GetType(), string.Empty, nameof(Update));
                // By now the install and service start have succeeded, yet a tray launch error
                // still makes Update return false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Brings the service to Running: a stopped service is started and a paused one continued,
        /// each awaited for up to the wait time; other states fall through and still return true.
        /// </summary>
        internal bool StartService()
        {
            ServiceController oController = new ServiceController("DSAService");

            if (oController.Status != ServiceControllerStatus.Running)
            {
                try
                {
                    if (oController.Status == ServiceControllerStatus.Stopped)
                    {
                        oController.Start();
                        oController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                    }
                    else if (oController.Status == ServiceControllerStatus.Paused)
                    {
                        oController.Continue();
                        oController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                    }
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    // A timeout from WaitForStatus is the only exception caught here; any other
                    // error propagates out to the caller.
                    DsaUtility.Logging.TraceError("SelfUpdate: Failed to start service", GetType(), string.Empty, nameof(this.StartService));
                    return false;
                }
            }
            else
            {
                DsaUtility.Logging.TraceInformation("SelfUpdate: service already started", GetType(), string.Empty, nameof(this.StartService));
            }

            return true;
        }

        /// <summary>
        /// Creates the folder if needed and downloads the file at the version's URL into it; any
        /// error, including a malformed URL rejected by the Uri constructor, is logged and yields
        /// false.
        /// </summary>
        private bool DownloadLatestDsa(DsaVersionDetails versionDetails, string downloadDirectory)
        {
            string downloadUrl = versionDetails.DownloadUrl;

            try
            {
                if (!Directory.Exists(downloadDirectory))
                {
                    DsaUtility.Logging.TraceInformation("SelfUpdate: Creating a new folder to download latest DSA. Folder: " + downloadDirectory, GetType(), string.Empty, nameof(this.DownloadLatestDsa));
                    Directory.CreateDirectory(downloadDirectory);
                }

                DsaUtility.Download.DownloadFile(new Uri(downloadUrl), downloadDirectory);
                DsaUtility.Logging.TraceInformation("Downloaded latest installer from " + downloadUrl, GetType(), string.Empty, nameof(this.DownloadLatestDsa));
                return true;
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(string.Format("SelfUpdate: Error while downloading latest DSA installer for upgrade from {0} to {1}: {2}", downloadUrl, downloadDirectory, exception), GetType(), string.Empty, nameof(this.DownloadLatestDsa));
                return false;
            }
        }

        private bool InstallNewDsa(DsaVersionDetails versionDetails, string downloadDirectory)
        {
            string downloadedLatestDsaFile;
            string downloadUrl = versionDetails.DownloadUrl;
            // The file name is the text after the URL's last slash, so a URL ending in
            // /files/Setup.exe gives downloadDirectory\Setup.exe; with no slash, LastIndexOf
            // returns -1 and the whole URL is used. This must match the name the download saved
            // the file under.
            downloadedLatestDsaFile = Path.Combine(
                downloadDirectory,
                downloadUrl.Substring(downloadUrl.LastIndexOf("/", StringComparison.OrdinalIgnoreCase) + 1));

            try
            {
                DsaUtility.Logging.TraceInformation(string.Format("Starting installation process for version {0}", versionDetails.VersionNumber), GetType(), string.Empty, nameof(this.InstallNewDsa));

                Process installProcess = new Process();
                // Silent, no-restart switches passed to the installer, which also gets no window.
                installProcess.StartInfo.Arguments = "/norestart /s /v /qn /min ";
                installProcess.StartInfo.CreateNoWindow = true;
                installProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                installProcess.StartInfo.FileName = downloadedLatestDsaFile;
                installProcess.StartInfo.UseShellExecute = false;
                installProcess.StartInfo.Verb = "runas";
                installProcess.Start();
                // WaitForExit has no timeout, so Update blocks for as long as the installer runs.
                installProcess.WaitForExit();
                // The exit code is only logged; any exit counts as success and true is returned.
                DsaUtility.Logging.TraceInformation($"SelfUpdate: Installation process exited without any exceptions with exit code {installProcess.ExitCode}", GetType(), string.Empty, nameof(this.InstallNewDsa));
                return true;
            }
            catch (Exception oException)
            {
                DsaUtility.Logging.TraceError(oException, GetType(), string.Empty, nameof(this.InstallNewDsa));
                return false;
            }
        }
    }
}
