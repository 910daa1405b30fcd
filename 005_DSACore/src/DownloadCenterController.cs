/*
 * Fetches XML lists from a download server and turns their rows into model objects: supported
 * operating systems, available IDUU versions and the address of the manifest list. Each method
 * joins a base address constant with a file-name constant, reads one named table through
 * DownloadController.ReadDataTableFromUrl, and maps each row's columns by name. Operating system
 * results pass through two static fields that are rebuilt on every request rather than reused
 * between calls. Errors are logged through LoggingController; the OS getters rethrow network
 * failures as a general exception, while the version lookup returns whatever it has collected.
 */
namespace DSACore
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using DSACore.Models;
    using DSACore.WcfModels;
    using DSAUtility;

    /// <summary>
    /// The Download Center Controller
    /// </summary>
    public class DownloadCenterController
    {
        #region OutofBands calls
        /// <summary>
        /// Base addresses that the file-name constants below are appended to; the OS list and
        /// version details use the first, the manifest list uses the second.
        /// </summary>
        private const string DsaXmlUrlOld = "https://downloadmirror.example/IDUU/";
        private const string DsaXmlUrlNew = "https://downloadmirror.example/IDSA/";

        /// <summary>
        /// Both caches are filled from the same rows in the same pass, so they always hold the same
        /// OS objects.
        /// </summary>
        static Dictionary<int, DownloadCenterOperatingSystem> _osByIdCache;
        static List<DownloadCenterOperatingSystem> _osListCache;

        private const string ApiGetOperatingSystems = "OSList.xml";
        private const string ApiIduuVersionDetails = "IDUU_Version.xml";
        private const string ApiGetAllManifests = "DSA_manifests.xml";

        #region Operating Systems

        private const string OperatingSystemTableName = "OperatingSystem";
        private const string OperatingSystemNameNodeName = "Name";
        private const string OperatingSystemEpmIdNodeName = "EPMID";
        private const string OperatingSystemIs64BitNodeName = "Is64";
        private const string OperatingSystemIsServerNodeName = "IsServer";
        private const string OperatingSystemVersionNodeName = "Version";

        /// <summary>
        /// Calls the download center for the list of supported operating systems.
        /// </summary>
        private static void CacheOperatingSystems()
        {
            // Both caches are replaced before the download, so after a failed or empty download
            // they are empty rather than holding the previous list.
            _osByIdCache = new Dictionary<int, DownloadCenterOperatingSystem>();
            _osListCache = new List<DownloadCenterOperatingSystem>();

            // A null table leaves both caches empty without raising an error.
            DataTable table1 = DownloadController.ReadDataTableFromUrl(new Uri($"{DsaXmlUrlOld}{ApiGetOperatingSystems}"), OperatingSystemTableName);

            if (table1 != null)
            {
                for (int i = 0; i < table1.Rows.Count; i++)
                {
                    var eachOs = new DownloadCenterOperatingSystem();
                    eachOs.Name = table1.Rows[i][OperatingSystemNameNodeName].ToString();
                    // Only the exact text "1" counts as true; "true", "0" or an empty cell all
                    // give false.
                    eachOs.Is64Bit = table1.Rows[i][OperatingSystemIs64BitNodeName].ToString().Equals("1");
                    eachOs.IsServer = table1.Rows[i][OperatingSystemIsServerNodeName].ToString().Equals("1");
                    eachOs.Version = table1.Rows[i][OperatingSystemVersionNodeName].ToString();
                    // A non-numeric EPMID makes Convert.ToInt32 throw a FormatException, and a
                    // repeated EPMID makes Dictionary.Add throw; neither is a WebException, so
                    // both pass through the callers' catch unchanged.
                    eachOs.Id = Convert.ToInt32(table1.Rows[i][OperatingSystemEpmIdNodeName].ToString());
                    _osByIdCache.Add(eachOs.Id, eachOs);
                    _osListCache.Add(eachOs);
                }
            }
        }

        /// <summary>
        /// Gets the operating systems retrieved from the download center, keyed by id
        /// </summary>
        /// <returns>Returns the supported Operating systems by id.</returns>
        public static Dictionary<int, DownloadCenterOperatingSystem> GetOsDetails()
        {
            try
            {
                // Every call downloads the list again, so calling this and GetOperatingSystems in
                // turn costs two requests.
                CacheOperatingSystems();
            }
            catch (System.Net.WebException ex)
            {
                LoggingController.TraceError($"Failed to cache the operating systems list: {ex}");
                // The new exception carries only a fixed message; the original details are kept
                // only in the trace log.
                throw new System.Exception("Failed to cache the operating systems list");
            }

            return _osByIdCache;
        }

        /// <summary>
        /// Returns the same objects as GetOsDetails, but in row order and as a list.
        /// </summary>
        public static List<DownloadCenterOperatingSystem> GetOperatingSystems()
        {
            try
            {
                CacheOperatingSystems();
            }
            catch (System.Net.WebException ex)
            {
                LoggingController.TraceError($"Failed to cache the operating systems list: {ex}");
                throw new System.Exception("Failed to cache the operating systems list");
            }
            return _osListCache;
        }

        #endregion

        #region IDUU Details

        private const string IduuVersionDetailsTableName = "IDUU_Version_Detail";

        private const string VersionNodeName = "Version";
        private const string IsCriticalUpdateNodeName = "IsCriticalUpdate";
        private const string DownloadUrlNodeName = "DownloadUrl";
        private const string LaunchFilePathNodeName = "LaunchFilePath";
        private const string Is32BitAppNodeName = "Is32BitApp";

        /// <summary>
        /// Calls the download center for the list of IDUU Versions available in the cloud.
        /// </summary>
        /// <returns>Returns the list of IDUU version details exist on cloud. Returns an empty list if url didn't return information.</returns>
        public static List<DsaVersionDetails> GetIduuVersionDetails()
        {
            var iduuVersionDetailsList = new List<DsaVersionDetails>();
            var downloadUri = new Uri($"{DsaXmlUrlOld}{ApiIduuVersionDetails}");

            try
            {
                DataTable table = DownloadController.ReadDataTableFromUrl(downloadUri, IduuVersionDetailsTableName);

                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        var iduuVersion = new DsaVersionDetails();
                        // Convert.ToBoolean expects "True" or "False" in any letter case; a "1"
                        // here throws a FormatException, which the general catch below logs.
                        iduuVersion.IsCriticalUpdate = Convert.ToBoolean(table.Rows[i][IsCriticalUpdateNodeName].ToString());
                        // Version needs two to four numeric parts, such as "2.10.0"; a missing or
                        // malformed value throws and ends the loop.
                        iduuVersion.VersionNumber = new Version(table.Rows[i][VersionNodeName].ToString());
                        iduuVersion.DownloadUrl = table.Rows[i][DownloadUrlNodeName].ToString();
                        iduuVersion.LaunchFilePath = table.Rows[i][LaunchFilePathNodeName].ToString();
                        iduuVersion.Is32BitApp = Convert.ToBoolean(table.Rows[i][Is32BitAppNodeName].ToString());

                        iduuVersionDetailsList.Add(iduuVersion);
                    }
                }
            }
            catch (System.Net.WebException webEx)
            {
                LoggingController.TraceError($"GetIduuVersionDetails: {webEx}");
            }
            catch(Exception ex)
            {
                LoggingController.TraceError($"GetIduuVersionDetails: {ex}");
            }

            return iduuVersionDetailsList;
        }

        /// <summary>
        /// Get the IDUU details with the highest version from Download Center
        /// </summary>
        public static DsaVersionDetails GetLatestIduuDetails()
        {
            // Version compares each part as a number, so "2.10.0" ranks above "2.9.0"; an empty
            // list from a failed download gives null.
            return GetIduuVersionDetails().OrderByDescending(versionDetails => versionDetails.VersionNumber).FirstOrDefault();
        }
        #endregion IDUU Details

        #region Manifests Url

        /// <summary>
        /// Gets the URL for downloading all of the manifests.
        /// </summary>
        /// <returns>Returns the download URL for all manifests.</returns>
        public static string GetAllManifestsUrl()
        {
            // Only the address is built here; nothing is downloaded or checked.
            return $"{DsaXmlUrlNew}{ApiGetAllManifests}";
        }
        #endregion

        #endregion OutofBands calls
    }
}
