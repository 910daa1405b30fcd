/*
 * Runs a batch of driver downloads. DownloadDrivers creates one ThreadedDownloadRestController per
 * update, checks each URL, adds a status entry per record id, then queues StartDownloadThread on
 * the thread pool. That pass starts each Unstarted download in list order. It blocks on
 * _threadMaxNumLimitEvent whenever the number of running downloads reaches the configured
 * concurrency limit, and the DownloadStopped handler frees a slot and reopens the gate. Pause,
 * resume, cancel and retry all act on the list that DownloadDrivers stores, so DownloadDrivers
 * must run before them. DownloadProgressByRecordId is written from download threads through the
 * two event handlers, and callers read it to follow progress.
 */
using DSACore.Controllers.Network;
using DSACore.Models;
using DSAUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace DSACore.Controllers.Flow
{
    public class DownloadFlowController : LoggingBaseClass
    {
        /// <summary>
        /// Passing this value to PauseDownload, ResumeDownload or CancelDownload applies the action
        /// to every update in the current batch instead of one record id.
        /// </summary>
        public const int ALL_DOWNLOADS = -1;
        /// <summary>
        /// Number of downloads started by StartDownloadThread that have not yet reported a stop;
        /// changed only under _currentNumberOfThreadsLock and clamped at zero when a slot is
        /// released.
        /// </summary>
        private int _currentNumberOfThreads;
        /// <summary>
        /// Set by RetryDownload when the concurrency limit is full, so the running pass starts
        /// another pass over the list and picks up the retried update.
        /// </summary>
        private bool _doesDownloadLoopRestart;
        private List<AvailableSoftware> _updatesToDownload;
        private readonly object _currentNumberOfThreadsLock = new object();
        /// <summary>
        /// Gate for the scheduling pass: it starts open, is reset when the running count reaches
        /// the concurrency limit, and is set again when a stopped download brings the count below
        /// it.
        /// </summary>
        private readonly ManualResetEvent _threadMaxNumLimitEvent = new ManualResetEvent(true);
        private string _downloadDirectory;

        public static string DownloadDirectorySubfolder => "Intel Driver and Support Assistant";

        public Dictionary<int, DownloadStatus> DownloadProgressByRecordId { get; private set; }

        public DownloadFlowController()
        {
            // Process-wide HttpWebRequest setting that allows five simultaneous connections to one
            // host, so several downloads from the same server are not held to the framework's
            // lower default.
            ServicePointManager.DefaultConnectionLimit = 5;
        }

        public void DownloadDrivers(List<AvailableSoftware> updatesToDownload, string downloadDirectory)
        {
            TraceMethodStart($"updatesToDownload: {updatesToDownload}, downloadDirectory: {downloadDirectory}");
            DsaUtility.Logging.TraceInformation($"ServicePointManager.DefaultConnectionLimit={ServicePointManager.DefaultConnectionLimit}", GetType());
            try
            {
                // The list and directory are kept for later pause, resume, cancel and retry calls
                // and for the background pass; a second call replaces them.
                _updatesToDownload = updatesToDownload;
                _downloadDirectory = downloadDirectory;

                // The progress map is created once and kept across calls, so statuses from earlier
                // batches stay visible.
                if (DownloadProgressByRecordId == null)
                {
                    DownloadProgressByRecordId = new Dictionary<int, DownloadStatus>();
                }

                foreach (var update in _updatesToDownload)
                {
                    // First time downloading this update.
                    if (null == update.ThreadedDownload)
                    {
                        // Handlers are attached only when the controller is created, so an update
                        // passed again in a later batch is not subscribed twice.
                        update.ThreadedDownload = new ThreadedDownloadRestController(update);
                        update.ThreadedDownload.PauseDownloadEvent.Set();
                        update.ThreadedDownload.DownloadStopped += DownloadRecordStoppedDownloadingHandler;
                        update.ThreadedDownload.DownloadProgress += DownloadProgressHandler;
                    }
                    else
                    {
                        // Retrying a failed download, reset the download state so it can be retried.
                        var state = update.ThreadedDownload.DownloadState;
                        // An update that ended or was held back goes back to Unstarted, the only
                        // state StartDownloadThread will start; other states are left as they are.
                        if (state == DownloadState.Failed || state == DownloadState.Cancelled || state == DownloadState.Paused || state == DownloadState.Queued || state == DownloadState.Cancelled)
                        {
                            update.ThreadedDownload.DownloadState = DownloadState.Unstarted;
                            update.ThreadedDownload.IsCanceled = false;
                        }
                    }

                    // The URL check runs on every call. A rejected URL marks the update
                    // Unavailable, and StartDownloadThread filters those out.
                    if (!SecurityController.VerifyDownloadUrl(update.File.Url))
                    {
                        update.ThreadedDownload.DownloadState = DownloadState.Unavailable;
                        DsaUtility.Logging.TraceError("Skipping download from " + update.File.Url + " as it is not from a trusted source.", GetType());
                    }

                    // Only a new record id gets an entry; an existing entry keeps its earlier
                    // status object until a handler or the pass updates it.
                    if (!DownloadProgressByRecordId.ContainsKey(update.RecordId))
                    {
                        DownloadProgressByRecordId.Add(update.RecordId, new DownloadStatus()
                        {
                            Status = update.ThreadedDownload.DownloadState
                        });
                    }
                }

                // If all are marked as Unavailable then don't start the threaded download.
                if (_updatesToDownload.Count(dr => dr.ThreadedDownload.DownloadState == DownloadState.Unavailable) !=
                    _updatesToDownload.Count)
                {
                    // No pass is queued when every update is Unavailable, and that also covers an
                    // empty list, where both counts are zero. The pass runs on a pool thread, so
                    // this method returns without waiting for any download.
                    ThreadPool.QueueUserWorkItem(StartDownloadThread, null);
                }
            }
            catch (Exception)
            {
                // On failure, any entry still pending or running is marked Failed and missing
                // entries are added as Failed, so anyone reading progress sees an end state before
                // the exception is rethrown to the caller.
                foreach (var update in updatesToDownload)
                {
                    if (DownloadProgressByRecordId.ContainsKey(update.RecordId))
                    {
                        DownloadStatus data = DownloadProgressByRecordId[update.RecordId];
                        if (data.Status == DownloadState.Downloading || data.Status == DownloadState.Queued || data.Status == DownloadState.Unstarted)
                            data.Status = DownloadState.Failed;
                    }
                    else
                    {
                        DownloadProgressByRecordId.Add(update.RecordId, new DownloadStatus()
                        {
                            Status = DownloadState.Failed
                        });
                    }
                }

                throw; // Capture
            }
            TraceMethodEnd();
        }

        /// <summary>
        /// Requires DownloadDrivers to have stored the list first. With a single id, only the first
        /// matching update is paused and an unknown id is ignored.
        /// </summary>
        public void PauseDownload(int downloadCenterRecordId)
        {
            TraceMethodStart($"downloadCenterRecordId: {downloadCenterRecordId}");
            if (downloadCenterRecordId == ALL_DOWNLOADS)
            {
                foreach (var au in _updatesToDownload)
                {
                    au.ThreadedDownload.PauseDownload();
                }
            }
            else
            {
                var au = _updatesToDownload.Find(software => software.DownloadCenterRecord.RecordId == downloadCenterRecordId);
                if (au != null)
                {
                    au.ThreadedDownload.PauseDownload();
                }
            }
            TraceMethodEnd();
        }

        public void ResumeDownload(int downloadCenterRecordId)
        {
            TraceMethodStart($"downloadCenterRecordId: {downloadCenterRecordId}");
            // Before resuming, the pause gate is reopened for every update that was paused while
            // still waiting to start, whichever id was requested.
            foreach (var au in _updatesToDownload)
            {
                if (au.ThreadedDownload.WasQueued)
                {
                    au.ThreadedDownload.PauseDownloadEvent.Set();
                }
            }
            // ThreadedDownload.ResumeDownload acts only on a Paused download; an update paused
            // before it started returns to Unstarted rather than Downloading.
            if (downloadCenterRecordId == ALL_DOWNLOADS)
            {
                foreach (var au in _updatesToDownload)
                {
                    au.ThreadedDownload.ResumeDownload();
                }
            }
            else
            {
                var au = _updatesToDownload.Find(software => software.DownloadCenterRecord.RecordId == downloadCenterRecordId);
                // The gate is opened before ResumeDownload, so a thread blocked in its read loop
                // continues as soon as the state changes.
                au?.ThreadedDownload.PauseDownloadEvent.Set();
                au?.ThreadedDownload.ResumeDownload();
            }
            TraceMethodEnd();
        }

        public void CancelDownload(int downloadCenterRecordId)
        {
            TraceMethodStart($"downloadCenterRecordId: {downloadCenterRecordId}");
            if (downloadCenterRecordId == ALL_DOWNLOADS)
            {
                foreach (var au in _updatesToDownload)
                {
                    // Opening the pause gate first lets a paused download thread wake up and see
                    // the cancel flag that StopDownload sets; with a single id, the
                    // null-conditional calls make an unknown id a no-op.
                    au.ThreadedDownload.PauseDownloadEvent.Set();
                    au.ThreadedDownload.StopDownload();
                }
            }
            else
            {
                var au = _updatesToDownload.Find(software => software.DownloadCenterRecord.RecordId == downloadCenterRecordId);
                au?.ThreadedDownload.PauseDownloadEvent.Set();
                au?.ThreadedDownload.StopDownload();
            }
            TraceMethodEnd();
        }

        /// <summary>
        /// Re-checks the URL, then resets the update to Unstarted and replaces its status entry.
        /// Example with a limit of 3: with 1 running, a new pass is queued at once; with 3 running,
        /// the restart flag is set instead, and the blocked pass loops again after a slot frees.
        /// </summary>
        public void RetryDownload(int downloadCenterRecordId)
        {
            TraceMethodStart($"downloadCenterRecordId: {downloadCenterRecordId}");
            AvailableSoftware update = _updatesToDownload.Find(au => au.DownloadCenterRecord.RecordId == downloadCenterRecordId);
            if (update != null)
            {
                if (!SecurityController.VerifyDownloadUrl(update.File.Url))
                {
                    update.ThreadedDownload.DownloadState = DownloadState.Unavailable;
                    DownloadProgressByRecordId[update.DownloadCenterRecord.RecordId] = new DownloadStatus()
                    {
                        Status = update.ThreadedDownload.DownloadState
                    };
                    DsaUtility.Logging.TraceError("Skipping download from " + update.File.Url + " as it is not from a trusted source.", GetType());
                }
                else
                {
                    update.ThreadedDownload.IsCanceled = false;
                    update.ThreadedDownload.PauseDownloadEvent.Set();
                    update.ThreadedDownload.DownloadState = DownloadState.Unstarted;
                    DownloadProgressByRecordId[update.DownloadCenterRecord.RecordId] = new DownloadStatus()
                    {
                        Status = update.ThreadedDownload.DownloadState
                    };
                    if (_currentNumberOfThreads < DsaApp.Settings.GetConcurrentDownloads())
                    {
                        ThreadPool.QueueUserWorkItem(StartDownloadThread, null);
                    }
                    else
                    {
                        _doesDownloadLoopRestart = true;
                    }
                }
            }
            TraceMethodEnd();
        }

        /// <summary>
        /// An update counts as already present when a file with the expected name exists in the
        /// directory, has exactly the expected size and, if a hash is given, has the same hash from
        /// SecurityController.CalculateFileHash. Example: expected 1024 bytes and 1000 bytes on
        /// disk gives false without hashing; with an empty hash, a size match alone gives true.
        /// </summary>
        public bool IsUpdateAlreadyDownloaded(AvailableSoftware update, string downloadDirectory)
        {
            string filePath = System.IO.Path.Combine(downloadDirectory, update.File.Name);
            if (!System.IO.File.Exists(filePath))
            {
                return false;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
            if (fi.Length != update.File.Size)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(update.File.Hash))
            {
                return true;
            }

            string fileHash = SecurityController.CalculateFileHash(filePath);
            return fileHash == update.File.Hash;
        }

        /// <summary>
        /// One scheduling pass over the batch, run on a pool thread. It skips Unavailable and
        /// non-Unstarted updates, cancels ones flagged before they started, marks files already on
        /// disk as Downloaded, and starts the rest one by one, counting each as a running slot.
        /// </summary>
        private void StartDownloadThread(object unused)
        {
            TraceMethodStart();

            // A nonzero count means downloads from an earlier pass are still running; this pass
            // continues and shares the same limit with them.
            if (_currentNumberOfThreads != 0)
            {
                DsaUtility.Logging.TraceWarning($"currentNumberOfThreads is not 0 - {_currentNumberOfThreads}", GetType());
            }

            foreach (AvailableSoftware update in _updatesToDownload.Where(dr => dr.ThreadedDownload.DownloadState != DownloadState.Unavailable))
            {
                // A retry requested while the limit was full is handled by running a fresh pass on
                // this thread before the current one continues.
                if (_doesDownloadLoopRestart)
                {
                    DsaUtility.Logging.TraceInformation("Restarting loop.", GetType());
                    _doesDownloadLoopRestart = false;
                    StartDownloadThread(null);
                }

                // Downloads that are queued, running, paused, finished or failed are left alone,
                // so repeated passes do not start the same download twice.
                if (update.ThreadedDownload.DownloadState != DownloadState.Unstarted)
                {
                    DsaUtility.Logging.TraceInformation($"{update.DownloadCenterRecord.RecordId} is not in Unstarted state ({update.ThreadedDownload.DownloadState}), skipping.", GetType());
                    continue;
                }

                if (update.ThreadedDownload.IsCanceled)
                {
                    DsaUtility.Logging.TraceInformation($"{update.DownloadCenterRecord.RecordId} is cancelled. Cancelling download.", GetType());
                    // The update is still Unstarted here, so CancelDownload flags it as queued and
                    // the stop handler does not release a slot that was never taken.
                    update.ThreadedDownload.CancelDownload();
                    continue;
                }

                // Let's check if the file was already downloaded, and if the MD5 is the same
                if (IsUpdateAlreadyDownloaded(update, _downloadDirectory))
                {
                    DsaUtility.Logging.TraceInformation($"Marking {update.DownloadCenterRecord.RecordId} downloaded.", GetType());
                    // No slot is taken for a file already on disk; its progress entry shows the
                    // full size as received.
                    update.ThreadedDownload.DownloadState = DownloadState.Downloaded;
                    DownloadStatus data = DownloadProgressByRecordId[update.DownloadCenterRecord.RecordId];
                    data.Status = update.ThreadedDownload.DownloadState;
                    data.Size = update.FileSize;
                    data.BytesDownloaded = update.FileSize;
                    continue;
                }

                update.ThreadedDownload.DownloadState = DownloadState.Downloading;
                DownloadProgressByRecordId[update.DownloadCenterRecord.RecordId].Status = update.ThreadedDownload.DownloadState;
                if (!update.ThreadedDownload.IsDownloaded)
                {
                    lock (_currentNumberOfThreadsLock)
                    {
                        // Example with a limit of 2: the first start makes the count 1 and the
                        // gate stays open. The second makes it 2, so 2 <= 2 resets the gate and
                        // the WaitOne below blocks until a download stops.
                        _currentNumberOfThreads++;
                        if (DsaApp.Settings.GetConcurrentDownloads() <= _currentNumberOfThreads)
                        {
                            _threadMaxNumLimitEvent.Reset();
                        }
                    }
                    // StartDownload switches the state to Queued and hands the transfer to another
                    // pool thread, so this loop moves on immediately.
                    update.ThreadedDownload.StartDownload(_downloadDirectory);
                }

                // Reached only after a download was started; returns at once while slots remain.
                _threadMaxNumLimitEvent.WaitOne();
            }

            // Catches a retry flagged during the last wait, after the loop had no more updates to
            // visit.
            if (_doesDownloadLoopRestart)
            {
                DsaUtility.Logging.TraceInformation("Restarting loop.", GetType());
                _doesDownloadLoopRestart = false;
                StartDownloadThread(null);
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Raised from a download thread when a transfer ends. Stops raised through CancelDownload
        /// carry the controller's WasQueued flag, so a download cancelled before it ran does not
        /// free a slot; other stops release one. The status entry for the record id must already
        /// exist.
        /// </summary>
        private void DownloadRecordStoppedDownloadingHandler(object sender, DownloadStoppedRestEventArgs downloadStoppedData)
        {
            if (!downloadStoppedData.WasQueued)
            {
                DisposeDownloadThread();
            }
            DownloadProgressByRecordId[downloadStoppedData.DriverId].Status = downloadStoppedData.Status;
        }

        private void DownloadProgressHandler(object sender, DataReceivedRestEventArgs dataReceived)
        {
            // Runs on the download thread for each chunk read. The size is the server's content
            // length, which is -1 when unknown.
            DownloadProgressByRecordId[dataReceived.DriverId].Size = dataReceived.TotalSize;
            DownloadProgressByRecordId[dataReceived.DriverId].BytesDownloaded = dataReceived.BytesReceived;
        }

        /// <summary>
        /// Frees one running slot. Example with a limit of 3: the count drops from 3 to 2, 3 &gt; 2
        /// opens the gate, and the waiting pass starts the next update.
        /// </summary>
        private void DisposeDownloadThread()
        {
            lock (_currentNumberOfThreadsLock)
            {
                _currentNumberOfThreads--;
                // There may be an instance where the event is triggered and the currentThreadCount is decremented
                // more than once. This will result in threads that kick off and run but never actually get decremented,
                // resulting in that thread waiting until threadMaxNum is incremented. We add this condition in case.
                if (_currentNumberOfThreads < 0)
                {
                    _currentNumberOfThreads = 0;
                }
                if (DsaApp.Settings.GetConcurrentDownloads() > _currentNumberOfThreads)
                {
                    _threadMaxNumLimitEvent.Set();
                }
            }
        }
    }
}
