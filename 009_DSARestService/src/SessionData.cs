using DSACore.Controllers.Flow;
using DSACore.Models;

namespace DSARestService
{
    /// <summary>
    /// What a session holds: the scan result, the folder its files are downloaded to, and the
    /// controllers of its downloads and installs.
    /// </summary>
    public class SessionData
    {
        public DetectionResult DetectionResult { get; set; }

        public string SessionDownloadDirectory { get; set; }

        public DownloadFlowController DownloadFlowController { get; } = new DownloadFlowController();

        public InstallFlowController InstallFlowController { get; }

        public SessionData(ulong sessionId)
        {
            InstallFlowController = new InstallFlowController(sessionId);
        }
    }
}
