/*
 * Implements the service contracts a client uses to detect, download and install updates.
 * GetProductsAndDownloads or GetDownloads runs first: it creates a session in the shared
 * SessionsContainer, scans the system and returns that session's id. Later download and install
 * calls pass the id back, and the progress methods look the session up in the same container. The
 * progress methods then copy the per-record state kept by the session's flow controllers into
 * status lists. IsLatest needs no session.
 */
using DSARestService;
using System;
using System.Collections.Generic;
using DSARestService.ClientModels;
using DSACore;
using DSAUtility;
using DSACore.Controllers.Flow;

namespace DSAExternalService
{
    public class External : LoggingBaseClass, IExternal, IDetection, IDownload, IInstall, ISelfUpdate
    {
        /// <summary>
        /// Passes true, so the scan runs Scan, which includes the system inventory, rather than
        /// ScanDownloadOnly.
        /// </summary>
        public DetectionResult GetProductsAndDownloads(string language, string country)
        {
            return this.GetProductsAndDownloads(language, country, true);
        }

        /// <summary>
        /// Passes false, so ScanDownloadOnly runs. Inventory in the result is null whenever the
        /// scan result has no SystemInventory.
        /// </summary>
        public DetectionResult GetDownloads(string language, string country)
        {
            return this.GetProductsAndDownloads(language, country, false);
        }

        /// <summary>
        /// Builds a new session, scans into its SessionData and turns the scan result into a
        /// DetectionResult. If any step throws, the session is removed again before the exception
        /// is rethrown.
        /// </summary>
        private DetectionResult GetProductsAndDownloads(string language, string country, bool includeSystemInventory)
        {
            // Declared outside the try so that the catch can tell whether a session was created
            // before the failure.
            Session session = null;
            var sessionStore = SessionsContainer.GetInstance();
            try
            // try cleaning up session with String and CAB detection result in SessionStore when getting exception
            {
                // The single language value derived here is used for the session, the thread
                // culture, the scan and the device list.
                var userLanguage = DSAUtility.DsaUtility.Localization.GetUserLanguageFromUriPath(language, country);
                session = sessionStore.AddNewSession(userLanguage);
                var downloadAPI = new Download();
                // ResolveDownloadDirectory for session.Id, requires its existence
                downloadAPI.ResolveDownloadDirectory(session.Id);
                // Set on the current thread before the scan and device population run.
                DSAUtility.DsaUtility.Localization.SetThreadCulture(userLanguage);
                ScanFlowController scanController = new ScanFlowController();
                if (includeSystemInventory)
                {
                    session.SessionData.DetectionResult = scanController.Scan(userLanguage, true);
                }
                else
                {
                    session.SessionData.DetectionResult = scanController.ScanDownloadOnly(userLanguage, true);
                }
                // Thrown inside the try, so this failure also removes the new session through the
                // catch below.
                if (string.IsNullOrWhiteSpace(session.SessionData.SessionDownloadDirectory))
                {
                    throw new ArgumentException("unknown session download directory");
                }
                DSACore.Controllers.AvailableSoftwareController availableSoftwareController = new DSACore.Controllers.AvailableSoftwareController();
                // Relies on the session download directory checked just above.
                availableSoftwareController.SetPreviouslyDownloadedState(session.SessionData.DetectionResult.AvailableSoftware, session.SessionData.SessionDownloadDirectory);
                // The null-conditional yields a null Inventory when the scan produced no
                // SystemInventory.
                DetectionResult dr = new DetectionResult { SessionId = session.Id, Inventory = session.SessionData.DetectionResult.SystemInventory?.RootNode };
                Detect detectAPI = new Detect();
                dr.Devices = detectAPI.PopulateDevices(session.SessionData.DetectionResult.AvailableSoftware, userLanguage, session.SessionData.DetectionResult.IsIntelSystem);
                DSAUtility.DsaUtility.Logging.TraceInformation($"Sending the following data to WCF client:", GetType());
                // Traces every device being returned, under its UpdatedDriver Id.
                foreach (Device device in dr.Devices)
                {
                    DSAUtility.DsaUtility.Logging.TraceInformation($"Record {device.UpdatedDriver.Id} device data: Device Name {device.Name}, Category: {device.Category}, Unmodified Current Driver Version: {device.UnmodifiedCurrentDriverVersion}, Current Driver Version: {device.CurrentDriverVersion}", GetType());
                    DSAUtility.DsaUtility.Logging.TraceInformation($"Record {device.UpdatedDriver.Id} update data: Version {device.UpdatedDriver.Version}, UnmodifiedVersion {device.UpdatedDriver.UnmodifiedVersion}, Release Date: {device.UpdatedDriver.ReleaseDate}, File Size: {device.UpdatedDriver.FileSize}, File Url: {device.UpdatedDriver.DownloadUrl} IsUpdate: {device.UpdatedDriver.IsUpdate}, UpdateAllowed: {device.UpdatedDriver.UpdateAllowed}, Description: {device.UpdatedDriver.Description}", GetType());
                }
                // On success the session stays in the store, so the returned SessionId can be used
                // by the download and install calls.
                return dr;
            }
            catch
            {
                // Cleanup this session, no need to wait for hours before the session is automatically cleaned up
                if (session != null)
                {
                    // Runs for any exception, including one from the tracing. A bare throw then
                    // rethrows the original exception with its stack.
                    sessionStore.RemoveSession(session.Id);
                }
                throw;
            }
        }

        /// <summary>
        /// Hands the work to Download.Start. Unlike the progress methods, it does no session lookup
        /// here.
        /// </summary>
        public void StartDownload(ulong sessionId, List<int> downloadIds)
        {
            var api = new Download();
            api.Start(sessionId, downloadIds);
        }

        /// <summary>
        /// Returns one DownloadStatus per record in the session's download progress dictionary. If
        /// no download has started, the list is empty.
        /// </summary>
        public List<DownloadStatus> DownloadProgress(ulong sessionId)
        {
            this.TraceMethodStart($"sessionId: {sessionId}");
            var store = SessionsContainer.GetInstance();
            // Checked outside the try, so an unknown id reaches the caller as an ArgumentException
            // and is not wrapped.
            if (!store.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }
            List<DownloadStatus> progress;
            try
            {
                var currentSession = store.Sessions[sessionId];

                progress = new List<DownloadStatus>();
                // A null dictionary leaves the list empty rather than failing.
                var progressByRecordId = currentSession.SessionData.DownloadFlowController.DownloadProgressByRecordId;
                if (progressByRecordId != null)
                {
                    foreach (var recordId in progressByRecordId.Keys)
                    {
                        DownloadStatus ds = new DownloadStatus
                        {
                            Id = recordId
                        };
                        var progressState = progressByRecordId[recordId];

                        ds.Size = progressState.Size;
                        ds.BytesDownloaded = progressState.BytesDownloaded;
                        // The status enum travels as its integer value.
                        ds.Status = (int)progressState.Status;

                        progress.Add(ds);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException raised during the lookup is rewrapped as a plain Exception
                // with the same message. This keeps it apart from the unknown-session case.
                throw new Exception(ex.Message, ex);
            }
            this.TraceMethodEnd($"{progress}");
            return progress;
        }

        public void CancelDownload(ulong sessionId, int downloadId)
        {
            var api = new Download();
            api.Cancel(sessionId, downloadId);
        }

        /// <summary>
        /// Delegates to SelfUpdate and does not touch any session.
        /// </summary>
        public IsLatestResult IsLatest()
        {
            SelfUpdate selfUpdate = new SelfUpdate();
            return selfUpdate.IsLatest();
        }

        public void StartInstall(ulong sessionId, List<int> downloadIds)
        {
            var api = new Install();
            api.Start(sessionId, downloadIds, false);
        }

        /// <summary>
        /// Same lookup and wrapping rules as DownloadProgress. Each record reports only its id and
        /// integer status, and no tracing is done.
        /// </summary>
        public List<InstallStatus> InstallProgress(ulong sessionId)
        {
            var store = SessionsContainer.GetInstance();
            if (!store.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }
            try
            {
                var currentSession = store.Sessions[sessionId];
                var progress = new List<InstallStatus>();
                var progressById = currentSession.SessionData.InstallFlowController.InstallProgressById;
                if (progressById != null)
                {
                    foreach (var recordId in progressById.Keys)
                    {
                        InstallStatus ids = new InstallStatus
                        {
                            Id = recordId
                        };

                        var progressState = progressById[recordId];
                        ids.Status = (int) progressState.Status;

                        progress.Add(ids);
                    }
                }
                return progress;
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// The id is passed to Install.Cancel unchanged.
        /// </summary>
        public void CancelInstall(ulong sessionId, int downloadId)
        {
            var api = new Install();
            api.Cancel(sessionId, downloadId);
        }
    }
}
