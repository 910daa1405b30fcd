/*
 * Launches DSAServiceHelper.exe from the product's Program Files folder as the current user,
 * passing one verb and its arguments per request. The static constructor builds one shared
 * instance. Every public method goes through StartServiceHelper and rewraps any failure as a plain
 * Exception whose message names the command and includes the full text of the original exception.
 */
using System;
using System.IO;
using DSACore.Interop;
using DSAUtility;

namespace DSACore.Controllers
{
    public class ServiceHelperController : LoggingBaseClass
    {
        private static readonly ServiceHelperController _instance;

        static ServiceHelperController()
        {
            _instance = new ServiceHelperController();
        }

        private ServiceHelperController()
        {
        }

        public static ServiceHelperController GetInstance()
        {
            return _instance;
        }

        public void ResolveSystemDownloadDirectory(ulong sessionId)
        {
            TraceMethodStart($"sessionId: {sessionId}");

            // Interpolating the literal produces a command line such as "resolve 7" for session 7.
            var commandLine = $"{"resolve"} {sessionId}";

            try
            {
                this.StartServiceHelper(commandLine);
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to start DSAServiceHelper command {"resolve"} for session {sessionId}: {e}");
            }

            TraceMethodEnd();
        }

        public int Install(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart($"sessionId: {sessionId}, downloadCenterRecordId: {downloadCenterRecordId}");

            int processId;
            // For session 3 and record 42 the command line is "install 3 42", and the helper's
            // process id is returned to the caller.
            var commandLine = $"{"install"} {sessionId} {downloadCenterRecordId}";

            try
            {
                processId = this.StartServiceHelper(commandLine);
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to start DSAServiceHelper command {"install"} for download center record id {downloadCenterRecordId}: {e}");
            }

            TraceMethodEnd($"DSAServiceHelper process id: {processId}");

            return processId;
        }

        public void StopTray()
        {
            TraceMethodStart();

            try
            {
                this.StartServiceHelper("stoptray");
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to start DSAServiceHelper command {"stoptray"}: {e}");
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Unlike the other commands, this one writes no start or end trace.
        /// </summary>
        public void StartScanOnReboot()
        {
            try
            {
                this.StartServiceHelper("restartflag");
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to start DSAServiceHelper command {"restartflag"}: {e}");
            }
        }

        private int StartServiceHelper(string cmdLine)
        {
            TraceMethodStart("cmdLine: " + cmdLine);

            var path = Path.Combine(Common.ProgramFilesDir, "Intel\\Driver and Support Assistant", "DSAServiceHelper.exe");
            DsaUtility.Logging.TraceInformation($"Running {path} with {cmdLine}", GetType());
            // Returns the id of the started process. Install passes it back, and the other
            // commands discard it.
            var processId = path.StartProcessAsCurrentUser(cmdLine, null, true);

            TraceMethodEnd($"{processId}");

            return processId;
        }
    }
}
