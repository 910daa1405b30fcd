/*
 * Contract combining download control and installation for drivers. Download progress and stop
 * notices arrive through events while progress polling runs, and per-driver actions are keyed by
 * driver id strings. Installation reports its start and completion through its own events.
 */
using System.Collections.Generic;
using DSACore.Models;

namespace BelviTec.repository
{
    public interface IDriverDownloadInstallService
    {
        event DriverDownloadInstallService.DriverDownloadProgressHandler DriverDownloadServiceProgress;
        event DriverDownloadInstallService.DriverDownloadStopHandler DownloadServiceStopped;
        event DriverDownloadInstallService.AllDownloadsStoppedHandler AllDownloadServiceStopped;
        /// <summary>
        /// Progress events depend on polling, so start it before expecting
        /// DriverDownloadServiceProgress and stop it with StopDownloadProgressPoll.
        /// </summary>
        void StartDownloadProgressPoll();
        void StopDownloadProgressPoll();
        void CancelDriverDownload(string driverId);
        void PauseDriverDownload(string driverId);
        void ResumeDownDownload(string driverId);
        void RetryDriverDownload(string driverId);

        event DriverDownloadInstallService.InstallStartedEventHandler InstallStartedEvent;
        event DriverDownloadInstallService.InstallCompletedEventHandler InstallCompletedEvent;
        void SetDriversToInstall(List<string> driverIds);
        /// <summary>
        /// Takes the motherboard id, the full update list and the current OS id, and returns an
        /// update list for the install queue.
        /// </summary>
        List<AvailableUpdate> LoadInstallQueueDrivers(int motherboardId, List<AvailableUpdate> availableUpdates, int currentOsId);
        void InstallDrivers(List<string> driverIds);
        void CancelDriverInstall(string driverId);
    }
}
