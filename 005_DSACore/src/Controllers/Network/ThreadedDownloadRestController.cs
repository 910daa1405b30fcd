/*
 * Downloads one update's file on a pool thread and reports progress and the final outcome through
 * two events. StartDownload queues DownloadThread, which waits on the pause gate and then calls
 * Download. Download retries web failures for up to four attempts, streams the response to disk
 * through a memory buffer, and checks the size and an optional MD5 hash. Pause, resume and stop
 * work by toggling PauseDownloadEvent and IsCanceled, which the read loop checks after every
 * chunk. Every end of a run raises DownloadStopped with a final state, which the flow controller
 * uses to update status and free concurrency slots.
 */
using DSACore.Models;
using DSAUtility;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DSACore.Controllers.Network
{
    public class ThreadedDownloadRestController : LoggingBaseClass
    {
        /// <summary>
        /// Up to 8,388,608 bytes of downloaded data are held in memory before each write to disk.
        /// </summary>
        private const int FILE_BUFFER_SIZE = 8 * 1024 * 1024; // 8MB

        public event DataReceivedRestEvent DownloadProgress;

        public event DownloadStoppedRestEvent DownloadStopped;

        /// <summary>
        /// Signalled on each way a download run ends: URL rejection, an incomplete or cancelled
        /// transfer, and, through SetStopEvent, success or error.
        /// </summary>
        private readonly AutoResetEvent _downloadThreadExitedEvent = new AutoResetEvent(initialState: false);

        private readonly AvailableSoftware _update;

        private string _downloadDirectory;

        /// <summary>
        /// Counts total tries, not retries: attempts use retryCount 0 to 3, and the fifth call
        /// rethrows.
        /// </summary>
        private const int MAX_DOWNLOAD_ATTEMPTS = 4;

        /// <summary>
        /// Open while the download may proceed. PauseDownload resets it, so the worker blocks
        /// before starting or between chunks.
        /// </summary>
        public ManualResetEvent PauseDownloadEvent { get; } = new ManualResetEvent(initialState: true);


        /// <summary>
        /// True when the download was paused or cancelled before its transfer began, and cleared
        /// when DownloadThread starts the transfer. It tells the flow controller whether a stop
        /// should free a slot, and tells ResumeDownload to return to Unstarted.
        /// </summary>
        public bool WasQueued { get; set; }

        public DownloadState DownloadState { get; set; }

        public bool IsDownloaded => DownloadState == DownloadState.Downloaded;
        /// <summary>
        /// Checked by the read loop after each chunk, and by the flow controller's pass before it
        /// starts an Unstarted update.
        /// </summary>
        public bool IsCanceled { get; set; }

        public ThreadedDownloadRestController(AvailableSoftware availableUpdate)
        {
            _update = availableUpdate;
        }

        /// <summary>
        /// Creates the target directory if needed, marks the download Queued and returns at once;
        /// the transfer runs on a pool thread.
        /// </summary>
        public void StartDownload(string downloadDirectory)
        {
            TraceMethodStart($"downloadDirectory: {downloadDirectory}");

            _downloadDirectory = downloadDirectory;
            if (!Directory.Exists(_downloadDirectory))
            {
                Directory.CreateDirectory(_downloadDirectory);
            }

            DownloadState = DownloadState.Queued;
            ThreadPool.QueueUserWorkItem(DownloadThread);

            TraceMethodEnd();
        }

        public void PauseDownload()
        {
            TraceMethodStart();
            // Setting WasQueued only for a download that has not begun lets ResumeDownload send it
            // back to the scheduler instead of straight to Downloading.
            if (DownloadState == DownloadState.Queued || DownloadState == DownloadState.Unstarted)
            {
                WasQueued = true;
            }
            // Resetting the gate blocks the worker at its next WaitOne, either before the transfer
            // starts or after the current 4 KB chunk.
            PauseDownloadEvent.Reset();
            if (DownloadState == DownloadState.Downloading || DownloadState == DownloadState.Queued)
            {
                DownloadState = DownloadState.Paused;
            }

            TraceMethodEnd();
        }

        public void ResumeDownload()
        {
            TraceMethodStart();

            // Ignore resume request when we're not paused. Possible timing problem
            // with the download thread
            if (DownloadState == DownloadState.Paused)
            {
                // A download paused before it started goes back to Unstarted, so the next
                // scheduling pass starts it. One paused mid-transfer returns to Downloading, and
                // the gate release lets its loop continue.
                IsCanceled = false;
                if (WasQueued)
                {
                    DownloadState = DownloadState.Unstarted;
                }
                else
                {
                    DownloadState = DownloadState.Downloading;
                    WasQueued = false;
                }
                PauseDownloadEvent.Set();
            }
            TraceMethodEnd();
        }

        public void CancelDownload()
        {
            TraceMethodStart();

            // A download cancelled before its transfer began is flagged, so the flow controller's
            // stop handler does not release a slot for it.
            if (DownloadState == DownloadState.Unstarted || DownloadState == DownloadState.Queued)
            {
                WasQueued = true;
            }

            DownloadState = DownloadState.Cancelled;
            // The stop event carries the WasQueued flag, and the reported status is always
            // Cancelled, including when Download calls this for a short transfer.
            DownloadStopped?.Invoke(this, new DownloadStoppedRestEventArgs(_update.DownloadCenterRecord.RecordId,
                DownloadState.Cancelled) { WasQueued = WasQueued });
            TraceMethodEnd();
        }

        /// <summary>
        /// Only requests a stop. It sets IsCanceled, which the read loop sees after its next chunk
        /// and the flow controller's pass sees for Unstarted updates. A paused download has its
        /// gate opened so the blocked thread can observe the flag; any other state is left as it is
        /// and logged.
        /// </summary>
        public void StopDownload()
        {
            TraceMethodStart();
            if (DownloadState == DownloadState.Downloading || DownloadState == DownloadState.Paused ||
                DownloadState == DownloadState.Queued || DownloadState == DownloadState.Failed ||
                DownloadState == DownloadState.Unstarted)
            {
                IsCanceled = true;
                if (DownloadState == DownloadState.Paused)
                {
                    PauseDownloadEvent.Set();
                }
            }
            else
            {
                DsaUtility.Logging.TraceWarning($"Not stopping {_update.DownloadCenterRecord.RecordId} because DownloadState is {DownloadState}", GetType());
            }
            TraceMethodEnd();
        }

        private void DownloadThread(object stateInfo)
        {
            TraceMethodStart($"stateInfo: {stateInfo}");
            // Waits here if the download was paused while queued; resuming or stopping opens the
            // gate.
            PauseDownloadEvent.WaitOne();
            DownloadState = DownloadState.Downloading;
            WasQueued = false;

            // A first report of 0 out of 100 resets the shown progress before the real size is
            // known.
            DownloadProgress?.Invoke(this, new DataReceivedRestEventArgs(_update.DownloadCenterRecord.RecordId, 0, 100));
            DsaUtility.Logging.TraceInformation("Start downloading file: " + _update.File.Name,
                GetType());

            // Exceptions that escape all retries become final states. WebException maps to
            // Timeout; null reference, IO and access errors map to WriteError; an HTML response
            // maps to Unavailable; size, hash and any other error map to Failed. Each is logged
            // and reported through ProcessDownloadError.
            try
            {
                Download(0, null);
            }
            catch (WebException webEx)
            {
                DownloadState = DownloadState.Timeout;
                ProcessDownloadError(webEx, DownloadState);
            }
            catch (NullReferenceException nullEx)
            {
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(nullEx, DownloadState);
            }
            catch (IOException ioEx)
            {
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(ioEx, DownloadState);
            }
            catch (UnauthorizedAccessException unAuthEx)
            {
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(unAuthEx, DownloadState);
            }
            catch (DriverUnavailableException unavailableEx)
            {
                DownloadState = DownloadState.Unavailable;
                ProcessDownloadError(unavailableEx, DownloadState);
            }
            catch (WrongDownloadSizeException downloadSizeEx)
            {
                DownloadState = DownloadState.Failed;
                ProcessDownloadError(downloadSizeEx, DownloadState);
            }
            catch (WrongDownloadHashException downloadHashEx)
            {
                DownloadState = DownloadState.Failed;
                ProcessDownloadError(downloadHashEx, DownloadState);
            }
            catch (Exception ex)
            {
                DownloadState = DownloadState.Failed;
                ProcessDownloadError(ex, DownloadState);
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Each call is one attempt, and a WebException anywhere in it calls Download again with
        /// retryCount + 1. At retryCount 4, the last WebException is rethrown to DownloadThread,
        /// which records Timeout.
        /// </summary>
        private void Download(int retryCount, Exception lastException)
        {
            int WEB_REQUEST_TIMEOUT_MS = 100000;

            if (retryCount < MAX_DOWNLOAD_ATTEMPTS)
            {
                // Wait a little longer before each retry
                if (retryCount > 0)
                {
                    int retryDelayMs = 1000 + (retryCount - 1) * 2000;  // 1, 3, 5, 7, ...
                    WEB_REQUEST_TIMEOUT_MS += retryCount * 100000;  // 100, 200, 300, 400 seconds, ...
                    DsaUtility.Logging.TraceInformation($"Waiting {(retryDelayMs / 1000)} seconds before retrying download of {_update.File.Url} with {WEB_REQUEST_TIMEOUT_MS}ms timeout", GetType());
                    Thread.Sleep(retryDelayMs);
                }

                try
                {
                    long totalRead = 0;

                    // Make the web request
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(_update.File.Url);
                    DsaApp.Download.AddUserAgentToHttpWebRequest(httpWebRequest);

                    // A rejected request ends the run as Failed without an exception, so none of
                    // DownloadThread's handlers run; the stop is reported only when someone is
                    // subscribed.
                    if (!SecurityController.ValidateHttpWebRequest(httpWebRequest))
                    {
                        DownloadState = DownloadState.Failed;

                        if (DownloadStopped != null)
                        {
                            DsaUtility.Logging.TraceError($"The Request URL ({_update.File.Url}) for driver {_update.DownloadCenterRecord.RecordId} is invalid. Cannot download.", GetType());
                            DownloadStopped(this, new DownloadStoppedRestEventArgs(_update.DownloadCenterRecord.RecordId, DownloadState));
                        }

                        _downloadThreadExitedEvent.Set();
                    }
                    else
                    {
                        httpWebRequest.Timeout = WEB_REQUEST_TIMEOUT_MS;

                        using (WebResponse webResponse = httpWebRequest.GetResponse())
                        {
                            // If the content type of the response is text/html, the URL is invalid.
                            if (webResponse.ContentType == "text/html")
                            {
                                DsaUtility.Logging.TraceError($"{_update.File.Url} not found.", GetType());
                                // An HTML page in place of the file ends the run as Unavailable
                                // through DriverUnavailableException, without a retry.
                                throw new DriverUnavailableException($"Failed to access URL: {_update.File.Url}");
                            }

                            Int64 totalSize;

                            // we don't trust the size on some servers, so let's get it directly from the request
                            totalSize = webResponse.ContentLength;
                            // ContentLength is -1 when the server sends no length, and with a
                            // nonzero expected size that fails the check below.
                            DsaUtility.Logging.TraceInformation($"Retrieved file size from request response, ContentLength: {webResponse.ContentLength}, File size: {totalSize}, File name: {_update.File.Name}", GetType());

                            // if downloading a 0 byte file, assume it is good and complete.

                            if (0 != _update.File.Size && _update.File.Size != totalSize)
                            {
                                // Example: expected 1024 bytes and the server reports 2048, so
                                // WrongDownloadSizeException ends the run as Failed without a
                                // retry.
                                DsaUtility.Logging.TraceError($"File size is incorrect for driver {_update.DownloadCenterRecord.RecordId}. Expected {_update.File.Size}, but got {totalSize}. Cannot download.", GetType());
                                throw new WrongDownloadSizeException($"File size is incorrect for URL: {_update.File.Url}");
                            }


                            using (var inMemoryData = new MemoryStream(FILE_BUFFER_SIZE))
                            {
                                // Save the data to the file one buffer at a time
                                using (Stream inputStream = webResponse.GetResponseStream())
                                {
                                    string outputFilePath = Path.Combine(_downloadDirectory, _update.File.Name);

                                    // Check sanitization safety before using existing paths
                                    var fileHelper = new DSAUtility.FileHelper();
                                    // Both the directory and the final file path must pass the
                                    // FileHelper checks before anything is written; a failing
                                    // check throws a plain Exception, which DownloadThread records
                                    // as Failed.
                                    if (fileHelper.IsDirectorySafe(_downloadDirectory) != DSAUtility.FileHelper.PathSafetyEnum.s_ok)
                                    {
                                        throw new Exception(_downloadDirectory + " is not safe");
                                    }

                                    if (fileHelper.IsFileSafe(outputFilePath) != DSAUtility.FileHelper.PathSafetyEnum.s_ok_download_internet_driver)
                                    {
                                        throw new Exception(outputFilePath + " is not safe");
                                    }


                                    // FileMode.Create truncates the file on each attempt, so a
                                    // partial file from a failed attempt is overwritten.
                                    using (FileStream fileStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                                    {
                                        // bufferedSize counts bytes in the memory stream since its
                                        // last flush; totalRead counts all bytes of this attempt.
                                        Int32 bufferedSize = 0;
                                        byte[] temporaryBuffer = new byte[4096];
                                        Int32 currentBytesRead;

                                        do
                                        {
                                            // Read (x) amount of bytes from the web response buffer
                                            currentBytesRead = inputStream.Read(temporaryBuffer, 0, temporaryBuffer.Length);

                                            // Check if we filled our the memory stream
                                            if (FILE_BUFFER_SIZE < (bufferedSize + currentBytesRead))
                                            {
                                                // write to disk
                                                fileStream.Write(inMemoryData.ToArray(), 0, bufferedSize);

                                                // Reset the memory stream
                                                inMemoryData.Seek(offset: 0, loc: SeekOrigin.Begin);
                                                // Example: with 8,388,000 bytes buffered and a
                                                // 4,096-byte read, the sum exceeds 8,388,608, so the
                                                // buffered bytes go to disk and the stream is
                                                // rewound before the new chunk is stored. After a
                                                // rewind, ToArray can still hold older bytes beyond
                                                // bufferedSize, which is why the write count is
                                                // bufferedSize.
                                                bufferedSize = 0;
                                            }

                                            // Write the information to our memory stream
                                            inMemoryData.Write(temporaryBuffer, 0, currentBytesRead);
                                            bufferedSize += currentBytesRead;
                                            totalRead += currentBytesRead;

                                            // clear the buffer
                                            Array.Clear(temporaryBuffer, 0, temporaryBuffer.Length);

                                            // Progress is reported for each chunk, with the
                                            // server's length as the total, which is -1 when
                                            // unknown.
                                            DownloadProgress?.Invoke(this, new DataReceivedRestEventArgs(_update.DownloadCenterRecord.RecordId, totalRead, totalSize));

                                            // A paused download blocks here between chunks. A
                                            // cancel is seen only after the chunk already read has
                                            // been buffered.
                                            PauseDownloadEvent.WaitOne();
                                            if (IsCanceled)
                                            {
                                                DsaUtility.Logging.TraceInformation($"Exiting download because of cancel for {_update.DownloadCenterRecord.RecordId}", GetType());

                                                break;
                                            }
                                        }
                                        while (currentBytesRead > 0 && (totalSize < 0 || totalSize > totalRead));

                                        // Flush the remaining data
                                        if (0 != bufferedSize)
                                        {
                                            // The loop ends at end of stream or, when the length
                                            // is known, once totalRead reaches it; whatever is
                                            // still buffered is written here before the file is
                                            // closed.
                                            fileStream.Write(inMemoryData.ToArray(), 0, bufferedSize);
                                            inMemoryData.Seek(offset: 0, loc: SeekOrigin.Begin);
                                        }

                                        fileStream.Close();

                                        // A cancel, or a byte count that differs from a known
                                        // length, counts as incomplete; with an unknown length of
                                        // -1, only a cancel does.
                                        if (IsCanceled || (totalSize >= 0 && totalSize != totalRead))
                                        {
                                            // incomplete download
                                            if (IsCanceled)
                                            {
                                                DsaUtility.Logging.TraceInformation($"Deleting cancelled download {outputFilePath} {_update.DownloadCenterRecord.RecordId}", GetType());
                                            }
                                            else
                                            {
                                                DsaUtility.Logging.TraceInformation($"Deleting incomplete download {outputFilePath} {_update.DownloadCenterRecord.RecordId}", GetType());
                                            }

                                            // delete file
                                            File.Delete(outputFilePath);

                                            // CancelDownload reports the stop as Cancelled even
                                            // for a short transfer. WasQueued is false by now, so
                                            // the flow controller frees the slot.
                                            CancelDownload();
                                            _downloadThreadExitedEvent.Set();
                                        }
                                        else
                                        {
                                            // The hash check runs only when the update has a hash.
                                            // It compares the lowercase hex MD5 of the written
                                            // file exactly with File.Hash.
                                            if (!string.IsNullOrWhiteSpace(_update.File.Hash))
                                            {
                                                string fileHash;

                                                // compute hash   
                                                using (FileStream hashFileStream = File.OpenRead(outputFilePath))
                                                {
                                                    using (MD5 md5 = MD5.Create())
                                                    {
                                                        StringBuilder sb = new StringBuilder();
                                                        foreach (byte b in md5.ComputeHash(hashFileStream))
                                                        {
                                                            sb.Append(b.ToString("x2"));
                                                        }
                                                        fileHash = sb.ToString();
                                                    }
                                                }

                                                if (fileHash != _update.File.Hash)
                                                {
                                                    DsaUtility.Logging.TraceError($"File hash is incorrect for driver {_update.DownloadCenterRecord.RecordId}. Expected {_update.File.Hash}, but got {fileHash}. Cannot download.", GetType());
                                                    // A mismatch ends the run as Failed through
                                                    // DownloadThread; it is not a WebException, so no
                                                    // retry is made.
                                                    throw new WrongDownloadHashException($"Downloaded file hash is incorrect for URL: {_update.File.Url}");
                                                }
                                            }

                                            // success
                                            DownloadState = DownloadState.Downloaded;

                                            DsaUtility.Logging.TraceInformation($"Downloaded driver size: {totalSize}, total size: {totalRead}, file name {_update.File.Name}", GetType());
                                            // The stop event with Downloaded tells the flow
                                            // controller to free the slot and record the final
                                            // state.
                                            SetStopEvent(DownloadState);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (WebException webEx)
                {
                    DsaUtility.Logging.TraceInformation($"Web exception while downloading {_update.File.Url}: {webEx.Message}", GetType());
                    // Only WebException is retried. A throw from the nested call is not caught by
                    // this same try, so the final rethrow passes up through every earlier attempt
                    // to DownloadThread.
                    Download(retryCount + 1, webEx);
                }
            }
            else
            {
                DsaUtility.Logging.TraceInformation($"Failed to download {_update.File.Url} after {MAX_DOWNLOAD_ATTEMPTS} attempts. Aborting.", GetType());
                throw lastException;
            }
        }

        /// <summary>
        /// Logs the exception with the URL and reports the given state through SetStopEvent.
        /// </summary>
        private void ProcessDownloadError(Exception ex, DownloadState stoppedState)
        {
            DsaUtility.Logging.TraceError(ex, GetType(), _update.File.Url ?? "");
            SetStopEvent(stoppedState);
        }

        /// <summary>
        /// Raises DownloadStopped without setting WasQueued on the event arguments, then signals
        /// the exit event.
        /// </summary>
        private void SetStopEvent(DownloadState stoppedState)
        {
            DownloadStopped?.Invoke(this, new DownloadStoppedRestEventArgs(_update.DownloadCenterRecord.RecordId, stoppedState));
            _downloadThreadExitedEvent.Set();
        }

        /// <summary>
        /// Private exception types used only to choose a final state in DownloadThread: this one
        /// gives Unavailable, and the size and hash ones below give Failed.
        /// </summary>
        private class DriverUnavailableException : Exception
        {
            public DriverUnavailableException(string s) : base(s)
            {
            }
        }

        private class WrongDownloadSizeException : Exception
        {
            public WrongDownloadSizeException(string s) : base(s)
            {
            }
        }

        private class WrongDownloadHashException : Exception
        {
            public WrongDownloadHashException(string s) : base(s)
            {
            }
        }
    }
}
