/*
 * Runs a batch of installs on a thread-pool thread while callers read InstallProgressById and may
 * cancel entries that have not begun. InstallDrivers marks every update Unstarted and queues
 * InstallQueued. InstallQueued walks the list in order and claims each entry under the lock. It
 * installs the entry through InstallationController, derives a final status from the manifest's
 * reboot type and the result, and reports it through DcaIntegrationController. The lock guards the
 * moves out of Unstarted, so an entry is either installed or canceled, not both.
 */
using DSACore.Controllers.Computer;
using DSACore.Models;
using DSADownloadCenter;
using DSAUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DSACore.Controllers.Flow
{
    /// <summary>
    /// Installs the downloaded updates of a session one after the other in the background, through
    /// the service helper of the session's user, and keeps each one's progress. A reboot that an
    /// update needs starts a scan after the reboot when asked to.
    /// </summary>
    public class InstallFlowController : LoggingBaseClass
    {
        /// <summary>
        /// Passed to CancelInstall to cancel every pending entry instead of one record id.
        /// </summary>
        public const int ALL_INSTALLS = -1;

        private readonly ulong _sessionId;
        private readonly object _installLock = new object();

        public string DownloadDirectory { get; set; }

        /// <summary>
        /// Keyed by record id; a later batch containing the same id replaces that entry.
        /// </summary>
        public Dictionary<int, InstallProgress> InstallProgressById { get; } = new Dictionary<int, InstallProgress>();

        public InstallFlowController(ulong sessionId)
        {
            _sessionId = sessionId;
        }

        public void InstallDrivers(List<AvailableSoftware> updatesToInstall, bool startScanIfRebootNeeded, DownloadCenterOperatingSystem os)
        {
            TraceMethodStart($"updatesToInstall: {updatesToInstall.Count}, startScanIfRebootNeeded: {startScanIfRebootNeeded}");
            // Checked before anything is queued, so the call fails at once instead of each install
            // failing on the worker.
            if (string.IsNullOrWhiteSpace(DownloadDirectory))
            {
                throw new ArgumentException("No download directory for the install");
            }

            lock (_installLock)
            {
                foreach (var update in updatesToInstall)
                {
                    update.InstallationStatus = InstallationStatus.Unstarted;
                    // Entries exist before the work item is queued, so a cancel that arrives
                    // before the worker runs still finds them.
                    InstallProgressById[update.RecordId] = new InstallProgress { Status = InstallationStatus.Unstarted };
                }
            }

            // Copied so the worker uses this call's directory even if the property changes before
            // it runs.
            var downloadDirectory = DownloadDirectory;
            ThreadPool.QueueUserWorkItem(_ => InstallQueued(updatesToInstall, startScanIfRebootNeeded, os, downloadDirectory));
            TraceMethodEnd();
        }

        /// <summary>
        /// Cancels the installs that have not started yet (-1: all of them); a running install goes on.
        /// </summary>
        public void CancelInstall(int downloadCenterRecordId)
        {
            TraceMethodStart($"downloadCenterRecordId: {downloadCenterRecordId}");
            lock (_installLock)
            {
                foreach (var progress in InstallProgressById.Where(p => downloadCenterRecordId == ALL_INSTALLS || p.Key == downloadCenterRecordId))
                {
                    // Only Unstarted entries change; Installing or finished entries keep their
                    // status, and an unknown id matches nothing.
                    if (progress.Value.Status == InstallationStatus.Unstarted)
                    {
                        progress.Value.Status = InstallationStatus.Canceled;
                    }
                }
            }

            TraceMethodEnd();
        }

        private void InstallQueued(List<AvailableSoftware> updatesToInstall, bool startScanIfRebootNeeded, DownloadCenterOperatingSystem os, string downloadDirectory)
        {
            var rebootNeeded = false;
            foreach (var update in updatesToInstall)
            {
                var progress = InstallProgressById[update.RecordId];
                lock (_installLock)
                {
                    // An entry canceled since InstallDrivers is skipped, and its Canceled status
                    // is copied to the update so both agree.
                    if (progress.Status != InstallationStatus.Unstarted)
                    {
                        update.InstallationStatus = progress.Status;
                        continue;
                    }

                    progress.Status = update.InstallationStatus = InstallationStatus.Installing;
                }

                var isInstallSuccess = false;
                // Starts as the known version, which is what LogForDca receives if InstallDriver
                // throws before writing its out value.
                string versionBeforeInstall = update.InstalledVersion;
                string installResult;
                try
                {
                    isInstallSuccess = new InstallationController().InstallDriver(update, _sessionId, downloadDirectory, out versionBeforeInstall);
                    var reboot = update.DownloadCenterRecord.Manifest?.Reboot ?? ManifestTypes.RebootType.None;
                    // If the update was marked Canceled while installing, that status is kept
                    // rather than overwritten.
                    if (update.InstallationStatus != InstallationStatus.Canceled)
                    {
                        // The reboot type wins over the result. Immediate gives ImmediateReboot,
                        // and any other type except None gives AwaitingReboot even when the
                        // install failed. Only with None does isInstallSuccess choose Success or
                        // Failed.
                        update.InstallationStatus = reboot == ManifestTypes.RebootType.Immediate ? InstallationStatus.ImmediateReboot
                            : reboot != ManifestTypes.RebootType.None ? InstallationStatus.AwaitingReboot
                            : isInstallSuccess ? InstallationStatus.Success : InstallationStatus.Failed;
                    }

                    // One update that needs a reboot is enough to request the scan at the end of
                    // the batch.
                    rebootNeeded |= update.InstallationStatus == InstallationStatus.ImmediateReboot || update.InstallationStatus == InstallationStatus.AwaitingReboot;
                    installResult = update.InstallationStatus.ToString();
                }
                catch (Exception ex)
                {
                    // A thrown install counts as Failed, and the exception message becomes the
                    // result text passed to LogForDca.
                    update.InstallationStatus = InstallationStatus.Failed;
                    installResult = ex.Message;
                }

                // Written outside the lock; the entry is Installing by now, a state CancelInstall
                // leaves alone.
                progress.Status = update.InstallationStatus;
                try
                {
                    // A reporting failure is only logged as a warning, so the remaining updates
                    // are still installed.
                    new DcaIntegrationController().LogForDca(update, isInstallSuccess, installResult, versionBeforeInstall, os);
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceWarning("LogForDca failed", ex, GetType());
                }
            }

            // Checked once after the whole batch, so the scan is requested at most once per call.
            if (rebootNeeded && startScanIfRebootNeeded)
            {
                try
                {
                    DsaApp.ServiceHelper.StartScanOnReboot();
                }
                catch (Exception ex)
                {
                    // A failed request is logged; the statuses of the finished installs stay as
                    // they are.
                    DsaUtility.Logging.TraceError(ex, GetType());
                }
            }
        }
    }
}
