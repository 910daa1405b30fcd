using DSADownloadCenter;
using DSAUtility;
using System;

namespace DSACore.Helpers
{
    /// <summary>
    /// Singleton that chooses the manifest source from the configured source environment. Obtain it
    /// through GetInstance or DsaApp.DownloadCenterHelper.
    /// </summary>
    public class DownloadCenterHelper : LoggingBaseClass
    {
        private const string DsaXmlUrlNew = "https://downloads.example/IDSA/";
        private const string DsaXmlUrlTestNew = "http://downloads-test.example/IDSA/";
        private const string ApiGetAllManifests = "DSA_manifests.xml";
        private static readonly DownloadCenterHelper _instance;

        /// <summary>
        /// The static constructor creates the single instance once, the first time the type is
        /// used, so every caller shares it.
        /// </summary>
        static DownloadCenterHelper()
        {
            _instance = new DownloadCenterHelper();
        }

        public static DownloadCenterHelper GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Only Test selects the test environment. Dev, Production and any unlisted value all
        /// resolve to Production.
        /// </summary>
        public DownloadCenterTypes.Environment GetEnvironment()
        {
            switch (DsaApp.Settings.GetSourceEnvironment())
            {
                case DSAUtility.SourceEnvironment.Test:
                    return DownloadCenterTypes.Environment.Test;
                case DSAUtility.SourceEnvironment.Production:
                case DSAUtility.SourceEnvironment.Dev:
                    return DownloadCenterTypes.Environment.Production;
                default:
                    return DownloadCenterTypes.Environment.Production;
            }
        }

        /// <summary>
        /// Unlike GetEnvironment, an unlisted source environment returns false here. Dev matches
        /// the same record id as Production.
        /// </summary>
        public bool IsIdsaDownloadRecord(int recordId)
        {
            switch (DsaApp.Settings.GetSourceEnvironment())
            {
                case DSAUtility.SourceEnvironment.Test:
                    return recordId == 25300;
                case DSAUtility.SourceEnvironment.Production:
                case DSAUtility.SourceEnvironment.Dev:
                    return recordId == 28425;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the URL from the result of GetEnvironment, so Dev also reads the production
        /// manifest list. For Test, the URL is the test base followed by "DSA_manifests.xml".
        /// </summary>
        public string GetAllManifestsUrl()
        {
            if (GetEnvironment() == DownloadCenterTypes.Environment.Test)
            {
                return DsaXmlUrlTestNew + ApiGetAllManifests;
            }

            return DsaXmlUrlNew + ApiGetAllManifests;
        }

        /// <summary>
        /// The mapping depends only on the argument, not on the stored settings. The switch maps
        /// each source environment to a download-center environment.
        /// </summary>
        public DownloadCenterTypes.Environment GetEnvironmentFromSourceEnvironment(
            DSAUtility.SourceEnvironment sourceEnvironment)
        {
            switch (sourceEnvironment)
            {
                case DSAUtility.SourceEnvironment.Dev:
                    return DownloadCenterTypes.Environment.Production;
                case DSAUtility.SourceEnvironment.Test:
                    return DownloadCenterTypes.Environment.Test;
                case DSAUtility.SourceEnvironment.Production:
                    return DownloadCenterTypes.Environment.Production;
                default:
                    return DownloadCenterTypes.Environment.Production;
            }
        }
    }
}
