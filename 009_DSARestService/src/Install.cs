/*
 * Serves install operations for a session. It builds install details for one detected record,
 * records where a record's archive was extracted, starts installs for chosen record ids, reports
 * install status and cancels installs. Every call resolves the session through the shared
 * SessionsContainer and then acts on that session's DetectionResult records and
 * InstallFlowController. The two lookup and update methods return null or return quietly on
 * failure, while Start, GetProgress and Cancel throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSACore;
using DSACore.WcfModels;
using DSARestService.ClientModels;
using DSAUtility;
using InstallStatus = DSARestService.ClientModels.InstallStatus;

namespace DSARestService
{
    public class Install : LoggingBaseClass
    {
        /// <summary>
        /// Same singleton lookup on every access as in the download class.
        /// </summary>
        private SessionsContainer SessionsContainer => SessionsContainer.GetInstance();

        /// <summary>
        /// Returns null instead of throwing when the session or record is unknown, so callers must
        /// check for null. The DownloadDirectory it copies may still be unset if no download folder
        /// was stored on the session.
        /// </summary>
        public InstallDetail GetInstallDetail(ulong sessionId, int recordId)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                return null;
            }

            var session = SessionsContainer.Sessions[sessionId];
            // Find returns the first record with this RecordId, or null if there is none.
            var availableSoftware = session.SessionData.DetectionResult.AvailableSoftware.Find(au => au.RecordId == recordId);

            if (availableSoftware == null)
                return null;

            try
            {
                // Any exception while copying the fields is logged and turned into a null return.
                var installDetail = new InstallDetail
                {
                    DownloadDirectory = session.SessionData.SessionDownloadDirectory,
                    FileName = availableSoftware.FileName,
                    FileSize = availableSoftware.FileSize,
                    FileHash = availableSoftware.FileHash,
                    CommandParameters = availableSoftware.CommandParameters,
                    HardwareSignature = availableSoftware.DeviceHardwareId
                };

                return installDetail;
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType());
                return null;
            }
        }

        /// <summary>
        /// An unknown session returns silently, with nothing logged.
        /// </summary>
        public void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                return;
            }

            var session = SessionsContainer.Sessions[sessionId];

            try
            {
                var availableSoftware = session.SessionData.DetectionResult.AvailableSoftware.Find(au => au.RecordId == recordId);
                // If no record matches, Find returns null and this assignment throws
                // NullReferenceException. The catch logs and swallows it, so the caller is not
                // told the value was not stored.
                availableSoftware.ArchiveExtractPath = extractPath;
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType());
                return;
            }
        }

        /// <summary>
        /// startScanIfRebootNeeded defaults to true and goes straight to the controller together
        /// with the detected operating system. No download directory check is made here.
        /// </summary>
        public object Start(ulong sessionId, List<int> ids, bool startScanIfRebootNeeded = true)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionId {0}", sessionId));
            }

            var session = SessionsContainer.Sessions[sessionId];

            // Validation is all-or-nothing, as in the download Start: one unknown id rejects the
            // whole list, and an empty list passes.
            if (!ids.All(id => session.SessionData.DetectionResult.AvailableSoftware.Any(au => au.RecordId == id)))
            {
                throw new ArgumentException("unknown ids " + ids.FlattenList());
            }
            try
            {
                // The records are taken in detection order, and an id repeated in ids does not
                // repeat its record.
                var toInstall = session.SessionData.DetectionResult.AvailableSoftware.Where(au => ids.Contains(au.RecordId)).ToList();
                session.SessionData.InstallFlowController.InstallDrivers(toInstall, startScanIfRebootNeeded, session.SessionData.DetectionResult.OperatingSystem);
                return new object();
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }
        }

        /// <summary>
        /// Retrieve progress details for install.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        internal Dictionary<string, object> GetProgress(ulong sessionId)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }

            try
            {
                var session = SessionsContainer.Sessions[sessionId];

                var installs = new List<InstallStatus>();
                // A null map gives an empty Installs list.
                var installProgress = session.SessionData.InstallFlowController.InstallProgressById;
                if (installProgress != null)
                {
                    foreach (var installId in installProgress.Keys)
                    {
                        var currentInstallStatus = new InstallStatus { Id = installId };
                        var installStatus = installProgress[installId];
                        // Only the numeric status is reported for each tracked id, with no size or
                        // byte counts.
                        currentInstallStatus.Status = (int)installStatus.Status;
                        installs.Add(currentInstallStatus);
                    }
                }

                var progress = new Dictionary<string, object> { { "Installs", installs } };
                return progress;
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }
        }

        /// <summary>
        /// Cancel install
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="downloadCenterRecordId"></param>
        public object Cancel(ulong sessionId, int downloadCenterRecordId)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }

            var session = SessionsContainer.Sessions[sessionId];


            // -1 skips the record check and reaches CancelInstall as it is.
            if (downloadCenterRecordId != -1 && session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException(string.Format("unknown id {0}", downloadCenterRecordId));
            }

            try
            {
                session.SessionData.InstallFlowController.CancelInstall(downloadCenterRecordId);
                return new object();
            }
            catch (ArgumentException ae)
            {
                throw new Exception(ae.Message, ae);
            }
        }
    }
}
