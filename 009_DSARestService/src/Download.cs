/*
 * Exposes per-session download operations for the REST layer: it sets or resolves a session's
 * download folder, starts downloads for chosen record ids, reports progress, and pauses, resumes,
 * cancels or retries downloads. Every method first looks the session up by id in the shared
 * SessionsContainer and rejects unknown ids with ArgumentException, then checks record ids against
 * the session's DetectionResult.AvailableSoftware before calling the session's
 * DownloadFlowController. A download folder must be stored on the session before Start is called,
 * because Start rejects an empty one. ArgumentExceptions raised inside the try blocks are
 * rewrapped as plain Exception, while those from the checks before them surface as
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSACore;
using DSACore.Controllers;
using DSACore.Controllers.Flow;
using DSACore.Interfaces;
using DSARestService.ClientModels;
using DSAUtility;
using IO = System.IO;

namespace DSARestService
{
    public class Download : LoggingBaseClass
    {
        /// <summary>
        /// Resolved through SessionsContainer.GetInstance on every access instead of being cached,
        /// so each lookup goes to whatever instance GetInstance returns at that moment.
        /// </summary>
        private SessionsContainer _sessionsContainer
        {
            get
            {
                return SessionsContainer.GetInstance();
            }
        }

        /// <summary>
        /// Appends the download subfolder to the caller's root and stores the combined path in two
        /// places, on the session data and on its InstallFlowController.
        /// </summary>
        public void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory)
        {
            TraceMethodStart(string.Format("sessionId: {0}, downloadDirectory: {1}",
                sessionId, downloadDirectory));

            // Unknown sessions are logged as a warning and rejected before any state changes.
            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                DsaUtility.Logging.TraceWarning(string.Format("Unknown session {0}", sessionId), GetType());
                throw new ArgumentException(string.Format("unknown sessionId {0}", sessionId));
            }

            try
            {
                var session = _sessionsContainer.Sessions[sessionId].SessionData;

                // For example, the root "D:\Files" becomes "D:\Files" joined with
                // DownloadFlowController.DownloadDirectorySubfolder. The combined path, not the
                // raw argument, is what gets logged and stored.
                downloadDirectory = GetFullDownloadPath(downloadDirectory);

                DsaUtility.Logging.TraceInformation(
                    string.Format("Setting downloadDirectory to {0} for session {1}", downloadDirectory, sessionId),
                    GetType());
                // Keep both assignments together. Start reads SessionDownloadDirectory while the
                // install flow controller holds its own copy, so setting only one would leave the
                // two pointing at different folders.
                session.SessionDownloadDirectory = downloadDirectory;
                session.InstallFlowController.DownloadDirectory = downloadDirectory;
            }
            catch (ArgumentException ae)
            {
                // For example, a null downloadDirectory makes Path.Combine throw
                // ArgumentNullException. It is caught here, logged, and rethrown as a plain
                // Exception that keeps the original as its inner exception.
                DsaUtility.Logging.TraceError(string.Format("Failed to set session download directory {0}", ae),
                    GetType());
                throw new Exception(ae.Message, ae);
            }
            catch (Exception e)
            {
                // Any other failure is logged and rethrown unchanged, so its type and stack are
                // kept.
                DsaUtility.Logging.TraceError(string.Format("Failed to set session download directory {0}", e),
                    GetType());
                throw;
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Start downloading
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="ids"></param>
        /// <returns>This method returns an empty object that translates to empty JSON</returns>
        public object Start(ulong sessionId, List<int> ids)
        {
            // The ids list is formatted with {0}, so the trace shows the list's type name rather
            // than its elements.
            TraceMethodStart(string.Format("sessionId: {0}, ids: {1}", sessionId, ids));

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionId {0}", sessionId));
            }

            var session = _sessionsContainer.Sessions[sessionId];
            // A directory must already have been set by SetSessionDownloadDirectory or by the
            // settings branch of ResolveDownloadDirectory. The service-helper branch does not set
            // it in this method.
            if (string.IsNullOrWhiteSpace(session.SessionData.SessionDownloadDirectory))
            {
                throw new ArgumentException("unknown session download directory");
            }

            // Validation is all-or-nothing. For ids [5, 9] where only 5 exists in
            // AvailableSoftware, the whole request is rejected and nothing starts. An empty list
            // passes, because All over no elements is true, and an empty list then reaches the
            // controller.
            if (!ids.All(id => session.SessionData.DetectionResult.AvailableSoftware.Any(au => au.RecordId == id)))
            {
                throw new ArgumentException("unknown ids " + ids.FlattenList());
            }

            try
            {
                // Selection walks AvailableSoftware rather than ids, so the list follows detection
                // order, and an id repeated in ids does not repeat its record.
                var toDownload =
                    session.SessionData.DetectionResult.AvailableSoftware.Where(au => ids.Contains(au.RecordId))
                        .ToList();
                // The controller gets the session directory explicitly alongside the records to
                // download.
                session.SessionData.DownloadFlowController.DownloadDrivers(toDownload,
                    session.SessionData.SessionDownloadDirectory);
            }
            catch (ArgumentException ae)
            {
                // Only ArgumentException from the controller is rewrapped. Other exceptions
                // propagate as they are, and either way TraceMethodEnd is skipped.
                throw new Exception(ae.Message, ae);
            }

            TraceMethodEnd();

            // An empty object, which becomes an empty JSON body for the caller.
            return new object();
        }

        /// <summary>
        /// Takes the download root from application settings when one is configured. Otherwise it
        /// asks the service helper to find the system download directory for this session and
        /// returns without setting the session's directory.
        /// </summary>
        public void ResolveDownloadDirectory(ulong sessionId)
        {
            TraceMethodStart(string.Format("sessionId: {0}", sessionId));

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }

            try
            {
                var dsaDownloadDirectory = DsaApp.Settings.GetDownloadDirectory();

                // A configured value counts as absent when it is null, empty or only whitespace.
                if (!string.IsNullOrWhiteSpace(dsaDownloadDirectory))
                {
                    var session = _sessionsContainer.Sessions[sessionId].SessionData;
                    // Uses the same subfolder derivation and dual assignment as
                    // SetSessionDownloadDirectory, so both entry points produce identical paths
                    // for the same root.
                    dsaDownloadDirectory = GetFullDownloadPath(dsaDownloadDirectory);

                    DsaUtility.Logging.TraceInformation(string.Format("Set session ({0}) download directory to {1}",
                        sessionId, dsaDownloadDirectory), GetType());
                    session.SessionDownloadDirectory = dsaDownloadDirectory;
                    session.InstallFlowController.DownloadDirectory = dsaDownloadDirectory;
                }
                else
                {
                    // Only the request is made here. Until something else stores a directory on
                    // the session, Start fails its directory check.
                    DsaApp.ServiceHelper.ResolveSystemDownloadDirectory(sessionId);

                    DsaUtility.Logging.TraceInformation(
                        string.Format(
                            "Started DSAServiceHelper to retrieve user's download directory for session {0}",
                            sessionId), GetType());
                }
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Retrieve progress details for download.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        internal Dictionary<string, object> GetProgress(ulong sessionId)
        {
            TraceMethodStart(string.Format("sessionId: {0}", sessionId));

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }

            // Assigned only inside the try. The catch always throws, so progress is set on every
            // path that reaches TraceMethodEnd.
            Dictionary<string, object> progress;

            try
            {
                var session = _sessionsContainer.Sessions[sessionId];

                var downloads = new List<DownloadStatus>();
                var downloadProgress = session.SessionData.DownloadFlowController.DownloadProgressByRecordId;
                // A null progress map, such as before any download has been started, gives an
                // empty Downloads list instead of an error.
                if (downloadProgress != null)
                {
                    foreach (var downloadId in downloadProgress.Keys)
                    {
                        var currentDownloadStatus = new DownloadStatus { Id = downloadId };
                        var downloadStatus = downloadProgress[downloadId];
                        currentDownloadStatus.Size = downloadStatus.Size;
                        currentDownloadStatus.BytesDownloaded = downloadStatus.BytesDownloaded;
                        // The status enum is cast to int, so the client receives its numeric
                        // value.
                        currentDownloadStatus.Status = (int)downloadStatus.Status;
                        downloads.Add(currentDownloadStatus);
                    }
                }

                // The result has a single key, Downloads, holding one DownloadStatus per record id
                // the controller is tracking.
                progress = new Dictionary<string, object> { { "Downloads", downloads } };
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }

            // Formatting the dictionary with {0} logs its type name, not its entries.
            TraceMethodEnd(string.Format("{0}", progress));
            return progress;
        }
        /// <summary>
        /// Pause downloads.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="downloadCenterRecordId"></param>
        internal object Pause(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart(string.Format("sessionId: {0}, downloadCenterRecordId: {1}", sessionId,
                downloadCenterRecordId));

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }

            var session = _sessionsContainer.Sessions[sessionId];

            // The value -1 skips the record check and is passed to the controller as it is. Any
            // other value must match a RecordId in AvailableSoftware.
            if (downloadCenterRecordId != -1 && session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException(string.Format("unknown id {0}", downloadCenterRecordId));
            }
            
            try
            {
                // Exceptions other than ArgumentException from PauseDownload are not caught here.
                session.SessionData.DownloadFlowController.PauseDownload(downloadCenterRecordId);
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }

            TraceMethodEnd();

            //returns an empty JSON
            return new object();
        }

        /// <summary>
        /// Resume downloads
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="downloadCenterRecordId"></param>
        internal object Resume(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart(string.Format("sessionId: {0}, downloadCenterRecordId: {1}", sessionId,
                downloadCenterRecordId));

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }

            var session = _sessionsContainer.Sessions[sessionId];

            // Uses the same rule as Pause: -1 is forwarded unchecked, and any other id must exist
            // in the detection result.
            if (downloadCenterRecordId != -1 && session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException(string.Format("unknown id {0}", downloadCenterRecordId));
            }

            try
            {
                session.SessionData.DownloadFlowController.ResumeDownload(downloadCenterRecordId);
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }

            TraceMethodEnd();

            //returns an empty JSON
            return new object();
        }

        /// <summary>
        /// Cancel downloads
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="downloadCenterRecordId"></param>
        public object Cancel(ulong sessionId, int downloadCenterRecordId)
        {
            // Unlike the other entry points, the start trace here carries no arguments.
            TraceMethodStart();

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }

            var session = _sessionsContainer.Sessions[sessionId];

            // As in Pause and Resume, -1 bypasses the record check.
            if (downloadCenterRecordId != -1 && session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException(string.Format("unknown id {0}", downloadCenterRecordId));
            }

            try
            {
                session.SessionData.DownloadFlowController.CancelDownload(downloadCenterRecordId);
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }

            TraceMethodEnd();

            //returns an empty JSON
            return new object();
        }

        /// <summary>
        /// Retry downloads
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="downloadCenterRecordId"></param>
        internal object Retry(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart(string.Format("sessionId: {0}, downloadCenterRecordId: {1}", sessionId,
                downloadCenterRecordId));

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }

            var session = _sessionsContainer.Sessions[sessionId];

            // Retry has no -1 exemption. A value of -1 is rejected unless some record actually has
            // RecordId -1.
            if (session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException(string.Format("unknown id {0}", downloadCenterRecordId));
            }

            try
            {
                session.SessionData.DownloadFlowController.RetryDownload(downloadCenterRecordId);
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }

            TraceMethodEnd();

            //returns an empty JSON
            return new object();
        }

        /// <summary>
        /// Path.Combine inserts a separator when the root lacks one; for example, "D:\Files" and
        /// "D:\Files\" give the same result. If the second argument were rooted, Path.Combine would
        /// return it alone and drop the root.
        /// </summary>
        private string GetFullDownloadPath(string rootDownloadDirectory)
        {
            return IO.Path.Combine(rootDownloadDirectory, DownloadFlowController.DownloadDirectorySubfolder);
        }
    }
}
