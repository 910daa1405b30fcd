/*
 * Installs downloaded driver updates one by one and reports each one through InstallStarted and
 * InstallCompleted, identifying drivers by their File.Url. LoadInstallQueueFromDownloadHistory has
 * the owned InstallationController rebuild its queue, optionally narrowed by SetDriversToInstall,
 * and InstallDrivers then installs the requested entries ordered by manifest reboot type.
 * CancelInstall, called while that loop runs, marks entries Cancelled and resets a shared
 * ManualResetEvent, so the loop pauses between drivers until the marking ends. The id of the
 * driver being installed prevents its own cancellation, and an immediate-reboot manifest ends the
 * loop by throwing ImmediateRebootException.
 */
using Intel.DSADownloadCenter;
using DSACore;
using DSACore.Models;
using BelviTec.repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelviTec.Installation
{
    public class InstallFlowController : IDisposable
    {
        public event InstallStartedEvent InstallStarted;
        public event InstallCompletedEvent InstallCompleted;

        /// <summary>
        /// Releases the pause event's wait handle; call it only after InstallDrivers and
        /// CancelInstall have returned, since both of them use it.
        /// </summary>
        public void Dispose()
        {
            _pauseInstallEvent.Dispose();
        }

        /// <summary>
        /// Takes effect only if it is set before LoadInstallQueueFromDownloadHistory; a null list
        /// leaves the queue unfiltered, so every matching history record is queued.
        /// </summary>
        public void SetDriversToInstall(List<string> driverIds)
        {
            _installationController.DriversToInstallList = driverIds;
        }

        /// <summary>
        /// Clears and refills the controller's queue, then returns that same live list instance
        /// rather than a copy, so later state changes made during install show through it.
        /// </summary>
        public List<AvailableUpdate> LoadInstallQueueFromDownloadHistory(int motherboardId,
                                                                         List<AvailableUpdate> availableUpdates, int currentOsId)
        {
            // use SetDriversToInstall to set which drivers the installation controller should load into the install queue
            _installationController.LoadInstallQueueDrivers(motherboardId, availableUpdates, currentOsId);
            return _installationController.InstallQueue;
        }

        /// <summary>
        /// Entries whose File.Url is not in driverList are skipped, and ids that are not in the
        /// queue are ignored. OrderBy is stable, so entries sharing a reboot type keep their queue
        /// order, and ToList snapshots the selection before any install runs. Entries that are
        /// already Cancelled still pass through InstallDriver, which only reports them as
        /// cancelled.
        /// </summary>
        public void InstallDrivers(List<string> driverList)
        {
            foreach (var update in _installationController.InstallQueue
                                                          .Where(( update ) => driverList.Exists(driverId => driverId == update.File.Url))
                                                          .OrderBy(( update ) => update.DownloadCenterRecord.Manifest.Reboot)
                                                          .ToList())
            {
                try
                {
                    // InstallDriver absorbs ordinary failures by marking the entry Failed, so only
                    // the reboot exception leaves this loop.
                    InstallDriver(update);

                    // pause installation until we're done processing or cancelled.
                    _pauseInstallEvent.WaitOne();
                }
                catch (ImmediateRebootException)
                {
                    // Drivers after the immediate-reboot one are not installed and keep their
                    // current state.
                    return;
                }
            }
        }

        /// <summary>
        /// An empty driverId cancels every entry that has not finished; any other id cancels only
        /// that entry. Resetting first makes the install loop's WaitOne block until Set at the end,
        /// so the next driver does not start while states are being changed.
        /// </summary>
        public void CancelInstall( string driverId )
        {
            _pauseInstallEvent.Reset();
            if ("" == driverId)
            {
                foreach (var update in _installationController.InstallQueue)
                {
                    // The running driver and entries already in Success, AwaitingReboot or Failed
                    // are left alone; every other entry, including pending ones, becomes
                    // Cancelled.
                    if (_currentlyInstallingDriverId != update.File.Url
                        && update.InstallationInfo.InstallationState != InstallationState.Success
                        && update.InstallationInfo.InstallationState != InstallationState.AwaitingReboot
                        && update.InstallationInfo.InstallationState != InstallationState.Failed)
                    {
                        update.InstallationInfo.InstallationState = InstallationState.Cancelled;
                        NotifyInstallCompleted( driverId , InstallationStatus.Canceled);
                    }
                }
                using (DsaClient client = new DsaClient())
                {
                    client.TraceInformation("Install Flow Controller: User cancelled all remaining drivers.");
                }
            }
            else if (_currentlyInstallingDriverId != driverId)
            {
                var update = _installationController.InstallQueue.Find(( dr ) => dr.File.Url == driverId);

                if (update != null)
                {
                    update.InstallationInfo.InstallationState = InstallationState.Cancelled;
                    NotifyInstallCompleted( driverId , InstallationStatus.Canceled);
                    using (DsaClient client = new DsaClient())
                    {
                        client.TraceInformation(string.Format("Install Flow Controller: User cancelled driverId {0}", driverId));
                    }
                }
            }
            _pauseInstallEvent.Set();
        }

        /// <summary>
        /// Installs one queue entry, then combines the controller's IsInstallSuccessful flag and
        /// the manifest reboot type into a final state and an InstallCompleted event. Ordinary
        /// exceptions become a Failed state and are not rethrown; only ImmediateRebootException
        /// escapes.
        /// </summary>
        private void InstallDriver(AvailableUpdate availableUpdate)
        {
            if (InstallationState.Cancelled == availableUpdate.InstallationInfo.InstallationState)
            {
                using (DsaClient client = new DsaClient())
                {
                    client.TraceError(string.Format("Install Flow Controller: Install has been canceled for driverId {0}", availableUpdate.File.Url), false);
                }
                NotifyInstallCompleted(availableUpdate.File.Url, InstallationStatus.Canceled);
                return;
            }

            // set so user can't cancel while installing.
            _currentlyInstallingDriverId = availableUpdate.File.Url;

            try
            {
                InstallStarted?.Invoke(this, new InstallStartedEventArgs(availableUpdate.File.Url));

                // Blocks until the installer and its tracked child processes exit, then sets
                // IsInstallSuccessful from a before/after WMI version comparison.
                _installationController.InstallDriver(availableUpdate);

                // Update the Driver_Idstalled_History with the Install Success date

                if (availableUpdate.InstallationInfo.IsInstallSuccessful)
                {
                    // Stamps the install date on the driver's history record and persists it, for
                    // successful installs only.
                    using (DsaClient client = new DsaClient())
                    {
                        client.UpdateDriverInstallHistoryInstallDate(availableUpdate.File.Url, System.DateTime.Now);
                        client.SaveDriverInstallHistory();
                    }

                    List<LogMessage> logMessages = new List<LogMessage>();
                    logMessages.Add(new LogMessage
                    {
                        Message = string.Format("Install Flow Controller: Install driver returned true for driverId {0}", availableUpdate.File.Url),
                        Timestamp = System.DateTime.Now,
                    });

                    availableUpdate.InstallationInfo.InstallResult = "Success";

                    using (DsaClient client = new DsaClient())
                    {
                        client.LogForDca(availableUpdate, true);
                    }

                    // Deferred and Immediate both end in AwaitingReboot, and any other value ends
                    // in Success. Deferred and default clear the current id; Immediate leaves it
                    // set because the method exits by throwing.
                    switch( availableUpdate.DownloadCenterRecord.Manifest.Reboot )
                    {
                        case ManifestTypesRebootType.Deferred:
                            logMessages.Add(new LogMessage
                            {
                                Message = $"Install Flow Controller: Install has completed and a deferred reboot is required.",
                                Timestamp = System.DateTime.Now,
                            });
                            using (DsaClient client = new DsaClient())
                            {
                                client.TraceInformationMessages(logMessages.ToArray());
                            }
                            availableUpdate.InstallationInfo.InstallationState = InstallationState.AwaitingReboot;
                            NotifyInstallCompleted(availableUpdate.File.Url, InstallationStatus.AwaitingReboot);
                            _currentlyInstallingDriverId = "";
                            break;
                        case ManifestTypesRebootType.Immediate:
                            logMessages.Add(new LogMessage
                            {
                                Message = $"Install Flow Controller: Install has completed but an immediate reboot is required.",
                                Timestamp = System.DateTime.Now
                            });
                            using (DsaClient client = new DsaClient())
                            {
                                client.TraceInformationMessages(logMessages.ToArray());
                            }
                            availableUpdate.InstallationInfo.InstallationState = InstallationState.AwaitingReboot;
                            NotifyInstallCompleted(availableUpdate.File.Url, InstallationStatus.AwaitingReboot);
                            throw new ImmediateRebootException();
                        default:
                            logMessages.Add(new LogMessage
                            {
                                Message = $"Install Flow Controller: Install has completed and no reboot is required.",
                                Timestamp = System.DateTime.Now
                            });
                            using (DsaClient client = new DsaClient())
                            {
                                client.TraceInformationMessages(logMessages.ToArray());
                            }
                            availableUpdate.InstallationInfo.InstallationState = InstallationState.Success;
                            NotifyInstallCompleted(availableUpdate.File.Url, InstallationStatus.Success);
                            _currentlyInstallingDriverId = "";
                            break;
                    }
                }
                else
                {
                    // A false flag covers missing WMI version data as well as a version that went
                    // down after install.
                    availableUpdate.InstallationInfo.InstallationState = InstallationState.Failed;
                    NotifyInstallCompleted(availableUpdate.File.Url, InstallationStatus.Failed);
                    availableUpdate.InstallationInfo.InstallResult = "Failure";
                    using( DsaClient client = new DsaClient() )
                    {
                        client.LogForDca( availableUpdate , false );
                        client.TraceError(string.Format("Install Flow Controller: Failed to install for driverId {0}", availableUpdate.File.Url), false);
                        client.TraceError(string.Format("Install Flow Controller: Installer result was {0}", availableUpdate.InstallationInfo.InstallResult), false);
                    }
                    _currentlyInstallingDriverId = "";
                }
            }
            catch (ImmediateRebootException)
            {
                // Rethrown ahead of the general handler, so an install that needs a reboot and is
                // already marked AwaitingReboot is not relabelled Failed, and it still stops
                // InstallDrivers.
                throw;
            }
            catch (Exception ex)
            {
                // Catches failures raised from the controller, such as an installer that cannot
                // start, a zip error or an unparsable version string; InstallDrivers then moves on
                // to the next driver.
                availableUpdate.InstallationInfo.InstallationState = InstallationState.Failed;
                NotifyInstallCompleted(availableUpdate.File.Url, InstallationStatus.Failed);
                availableUpdate.InstallationInfo.InstallResult = "Exception: " + ex.Message;
                using( DsaClient client = new DsaClient() )
                {
                    client.LogForDca( availableUpdate , false );
                    client.TraceError(string.Format("Install Flow Controller: Failed to install for driverId {0}", availableUpdate.File.Url), false);
                    client.TraceError(string.Format("Install Flow Controller: Installer result was {0}", availableUpdate.InstallationInfo.InstallResult), false);
                }
                _currentlyInstallingDriverId = "";
            }
        }

        /// <summary>
        /// Handlers run synchronously on the install thread, or on the caller's thread when raised
        /// from CancelInstall.
        /// </summary>
        private void NotifyInstallCompleted( string driverId , InstallationStatus status )
        {
            InstallCompleted?.Invoke(this, new InstallCompletedEventArgs(driverId, status));
        }

        /// <summary>
        /// Starts signalled, so the loop's WaitOne passes at once unless CancelInstall is between
        /// its Reset and Set.
        /// </summary>
        private readonly ManualResetEvent _pauseInstallEvent = new ManualResetEvent(true);
        /// <summary>
        /// Empty means no install is running; CancelInstall compares ids against this value.
        /// </summary>
        private string _currentlyInstallingDriverId = "";
        private readonly InstallationController _installationController = new InstallationController();
    }
}
