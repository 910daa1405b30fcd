/*
 * Contract for watching and controlling driver downloads and installs. Download progress and stop
 * notices are raised as events, and a pair of calls switches progress polling on and off. Each
 * download can be cancelled, paused, resumed or retried by its driver id. Installs are driven by
 * lists of driver ids, and their start and completion are reported through events.
 */
using System.Collections.Generic;
using DSACore;
using DSACore.Models;
using DSACore.Util;
using DSADataAccess.Manager;
using Localization;
using Intel.DSADownloadInstallAdapter.Interface;
using System.Windows;

namespace BelviTec.repository
{
    public interface IDriverDownloadInstallService
    {
        event DriverDownloadInstallService.DriverDownloadProgressHandler DriverDownloadServiceProgress;
        event DriverDownloadInstallService.DriverDownloadStopHandler DownloadServiceStopped;
        event DriverDownloadInstallService.AllDownloadsStoppedHandler AllDownloadServiceStopped;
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
        /// Takes a motherboard id, the current OS id and the available updates, and returns a list
        /// of AvailableUpdate for the install queue.
        /// </summary>
        List<AvailableUpdate> LoadInstallQueueDrivers(int motherboardId, List<AvailableUpdate> availableUpdates, int currentOsId);
        void InstallDrivers(List<string> driverIds);
        void CancelDriverInstall(string driverId);
    }
}
