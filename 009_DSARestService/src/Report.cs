/*
 * Returns the text of the session's system inventory report, after checking that the session
 * exists, the file exists, and the file helper classifies the path as a normal file.
 */
using System;
using System.IO;
using DSAUtility;

namespace DSARestService
{
    public class Report
    {
        private SessionsContainer _sessionsContainer
        {
            get
            {
                return SessionsContainer.GetInstance();
            }
        }

        /// <summary>
        /// Retrieve Html of Inventory Report
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public string ReportHtml(ulong sessionId)
        {

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException(string.Format("unknown sessionid {0}", sessionId));
            }
            
            // The path comes from the session's detection result. File.Exists returns false for a
            // null or empty path, so those cases end in FileNotFoundException.
            var path = _sessionsContainer.Sessions[sessionId].SessionData.DetectionResult.SystemInventoryReportPath;
            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }
            var fileSafe = new FileHelper().IsFileSafe(path);
            // Any classification other than NormalFile stops the read with an exception naming the
            // path.
            if (fileSafe != FileHelper.PathSafetyEnum.NormalFile)
            {
                throw new Exception(path + " is not a normal file");
            }
            // Reads the whole file into memory as one string.
            var content = File.ReadAllText(path);
            return content;
        }
    }
}
