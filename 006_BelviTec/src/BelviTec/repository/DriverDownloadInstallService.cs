/*
 * Polls a DsaClient for download progress on background tasks and relays install events from an
 * InstallFlowController. StartDownloadProgressPoll resets downloads, increments a generation
 * number and starts a chain in which each DownloadProgressPoll call schedules the next one 250 ms
 * later. Each tick raises DriverDownloadServiceProgress or DownloadServiceStopped for every entry
 * and records which downloads have completed. Once all recorded downloads are complete,
 * AllDownloadServiceStopped fires and the chain ends. Install calls pass straight to the flow
 * controller, whose started and completed events are re-raised here. Download events are raised on
 * thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DSACore;
using DSACore.Models;
using BelviTec.Installation;

namespace BelviTec.repository
{
    public class InstallStartedEventArgs: EventArgs
    {
        public InstallStartedEventArgs(string driverId)
        {
            DriverId = driverId;
        }
        public string DriverId { get; set; }
    }

    public class InstallCompletedEventArgs : EventArgs
    {
        public InstallCompletedEventArgs(string driverId, InstallationStatus status)
        {
            DriverId = driverId;
            InstallState = status;
        }
        public string DriverId { get; set; }

        public InstallationStatus InstallState { get; set; }
    }

    public class DriverDownloadInstallService : IDriverDownloadInstallService
    {
        private readonly InstallFlowController _flowController;
        /// <summary>
        /// Maps each download key to whether it has completed. It is null until the first non-null
        /// snapshot of a chain arrives.
        /// </summary>
        private Dictionary<string, bool> _completeDownloads;

        public DriverDownloadInstallService() : this(new InstallFlowController())
        {
        }

        public DriverDownloadInstallService(InstallFlowController flowController)
        {
            _flowController = flowController;
            // Subscribed once, in the constructor, for the life of this service.
            _flowController.InstallStarted += InstallStarted;
            _flowController.InstallCompleted += InstallCompleted;
         }

        public event DriverDownloadProgressHandler DriverDownloadServiceProgress;

        public event DriverDownloadStopHandler DownloadServiceStopped;

        public event AllDownloadsStoppedHandler AllDownloadServiceStopped;

        /// <summary>
        /// Set by StopDownloadProgressPoll, and cleared either by the tick that acts on it or by
        /// the next start.
        /// </summary>
        bool _stopPoll;

        /// <summary>
        /// Each start increments this value. A chain carries the value it was started with, so an
        /// older chain stops at its next tick.
        /// </summary>
        private volatile int _pollGeneration;

        public void StartDownloadProgressPoll()
        {
            using (var client = new DsaClient())
            {
                // The reset happens before the generation changes, while an older chain may still
                // run until its next check.
                client.ResetDownload();
            }

            _completeDownloads = null;
            _stopPoll = false;
            // For example, two starts in a row give generations 1 and 2; the chain holding 1 sees
            // 2 at its next tick and returns.
            var generation = ++_pollGeneration;

            Task.Run(async () =>
            {
                await Task.Delay(100);
                DownloadProgressPoll(generation);
            });
        }

        /// <summary>
        /// Takes effect at the next tick, up to 250 ms later, and that tick clears the flag. If no
        /// chain is running, the flag stays set until the next start clears it.
        /// </summary>
        public void StopDownloadProgressPoll()
        {
            _stopPoll = true;
        }

        public void CancelDriverDownload(string driverId)
        {
            using (var client = new DsaClient())
            {
                client.StopDownload(driverId);
            }
        }

        public void PauseDriverDownload(string driverId)
        {
            using (var client = new DsaClient())
            {
                client.PauseDownload(driverId);
            }
        }

        public void ResumeDownDownload(string driverId)
        {
            using (var client = new DsaClient())
            {
                client.ResumeDownload(driverId);
            }
        }

        public void RetryDriverDownload(string driverId)
        {
            using (var client = new DsaClient())
            {
                client.RetryDownloadDriver(driverId);
            }
        }

        private void DownloadProgressPoll(int generation)
        {
            // A chain superseded by a later StartDownloadProgressPoll call ends here.
            if (generation != _pollGeneration)
            {
                return;
            }

            if (_stopPoll)
            {
                _stopPoll = false;
                return;
            }

            Dictionary<string, DownloadProgress> progressData;
            using (var client = new DsaClient())
            {
                progressData = client.GetDownloadProgress();
            }

            // A null snapshot does not end polling; the chain tries again after 250 ms.
            if (progressData == null)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(250);
                    DownloadProgressPoll(generation);
                });
                return;
            }

            // The map is built from the first non-null snapshot, and keys first seen in a later
            // snapshot are added as they appear. If the first snapshot is empty, All() is true, so
            // AllDownloadServiceStopped fires at once and polling ends.
            var completeDownloads = _completeDownloads;
            if (completeDownloads == null)
            {
                completeDownloads = new Dictionary<string, bool>();
                foreach (var key in progressData.Keys)
                {
                    completeDownloads[key] = false;
                }
                _completeDownloads = completeDownloads;
            }

            foreach (var key in progressData.Keys)
            {
                var progress = progressData[key];
                // A key that first appears in this snapshot enters as not complete, which keeps
                // the chain alive until it finishes.
                if (!completeDownloads.ContainsKey(key))
                {
                    completeDownloads[key] = false;
                }
                // Check Data Received
                if (progress.DataReceived != null)
                {
                    // When an entry carries both received data and a stop, only the data event is
                    // raised on this tick.
                    DriverDownloadServiceProgress?.Invoke(this, progress.DataReceived);
                }

                // Check Download Stopped
                else if ((progress.DownloadStopped != null) && (!completeDownloads[key]))
                {
                    // A stop is raised on every tick that reports it until its key is marked
                    // complete. A stop in any other state leaves the key open, so it can be raised
                    // again and keeps polling going.
                    DownloadServiceStopped?.Invoke(this, progress.DownloadStopped);

                    // For example, with key A complete at tick 3 and key B at tick 5, A's stop
                    // event is raised once at tick 3 and AllDownloadServiceStopped fires at tick
                    // 5.
                    if (progress.DownloadStopped.StoppedState == DownloadStoppedState.Complete)
                    {
                        completeDownloads[key] = true;
                    }
                }
            }

            // Exit poll when all complete
            if (completeDownloads.Values.All(complete => complete == true))
            {
                // No further tick is scheduled after this, so polling resumes only with another
                // start.
                AllDownloadServiceStopped?.Invoke(this);
            }

            // Continue Poll
            else
            {
                Task.Run(async () =>
                {
                    await Task.Delay(250);
                    DownloadProgressPoll(generation);
                });
            }
        }

        public event InstallStartedEventHandler InstallStartedEvent;
        public event InstallCompletedEventHandler InstallCompletedEvent;

        /// <summary>
        /// This and the install methods below pass straight through to the flow controller.
        /// </summary>
        public void SetDriversToInstall(List<string> driverIds)
        {
            _flowController.SetDriversToInstall(driverIds);
        }

        public List<AvailableUpdate> LoadInstallQueueDrivers(int motherboardId,
            List<AvailableUpdate> availableUpdates, int currentOsId)
        {
            return _flowController.LoadInstallQueueFromDownloadHistory(motherboardId, availableUpdates, currentOsId);
        }

        public void InstallDrivers(List<string> driverIds)
        {
            _flowController.InstallDrivers(driverIds);
        }

        public void CancelDriverInstall(string driverId)
        {
            _flowController.CancelInstall(driverId);
        }

        /// <summary>
        /// Re-raises the event with the flow controller's sender unchanged.
        /// </summary>
        private void InstallCompleted(object sender, InstallCompletedEventArgs e)
        {
            InstallCompletedEvent?.Invoke(sender, e);
        }

        // These functions respond to events raised by the install flow controller - they in turn raise events for the viewmodel
        private void InstallStarted(object sender, InstallStartedEventArgs e)
        {
            InstallStartedEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// The delegate types are nested, so code outside this class names them through
        /// DriverDownloadInstallService.
        /// </summary>
        public delegate void DriverDownloadProgressHandler(object sender, DataReceivedEventArgs e);

        public delegate void DriverDownloadStopHandler(object sender, DownloadStoppedEventArgs e);

        public delegate void AllDownloadsStoppedHandler(object sender);

        public delegate void InstallCompletedEventHandler(object sender, InstallCompletedEventArgs e);

        public delegate void InstallStartedEventHandler(object sender, InstallStartedEventArgs e);
    }
}
