using DSACore;
using DSARestService.ClientModels;
using DSAUtility;

namespace DSARestService
{
    /// <summary>
    /// Compares the running version with the latest released one.
    /// </summary>
    public class SelfUpdate : LoggingBaseClass
    {
        /// <summary>
        /// When the latest version cannot be read, the running one counts as the latest.
        /// </summary>
        public IsLatestResult IsLatest()
        {
            TraceMethodStart();
            var result = new IsLatestResult { IsLatest = true, InstalledVersion = Common.DsaVersionString };
            var latest = DsaApp.DsaVersion.GetLatestDsaDetails();
            if (latest != null && Common.DsaVersion != null)
            {
                result.IsLatest = DsaApp.DsaVersion.IsUpToDate(latest.VersionNumber, Common.DsaVersion);
            }
            TraceMethodEnd(string.Format("{0}", result.IsLatest));
            return result;
        }
    }
}
