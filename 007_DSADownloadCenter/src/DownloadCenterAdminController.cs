/*
 * Fetches XML from the Download Center Admin host through the shared DownloadCenter.Web controller
 * and turns it into a record or a manifest. Both methods follow the same steps: fill an admin API
 * template, fetch with the caller's credentials and user agent, then either deserialize the result
 * or add the fetch error to a fresh message list.
 */
using static DSADownloadCenter.DownloadCenterTypes;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace DSADownloadCenter
{
    /// <summary>
    /// Use to access the DSA DownloadCenterAdmin.
    /// </summary>
    public class DownloadCenterAdminController
    {
        #region Public Properties

        // required for network queries to the (corporate) Download Center or Download Center Admin
        public NetworkCredential DcAdminCredentials { get; set; }
        // user agent for network queries
        public string UserAgent { get; set; } = "DSADashboard";

        #endregion

        #region Get & Export

        public DownloadCenterRecord GetDownloadCenterRecord(int recordId, out List<string> messages, Environment environment = Environment.Production)
        {
            messages = new List<string>();
            // The record id fills the admin record API template. Language is null because only the
            // DownloadCenter host gets a language prefix.
            string path = string.Format(Resources.Settings.DownloadCenterAdminRecordApi, recordId);
            // The fetch first tries DcAdminCredentials, or the default network credentials when
            // those are null, then retries with no credentials. It returns null only if both
            // attempts fail.
            XmlDocument xmlDocument = DownloadCenter.Web.GetXmlDocumentFromDownloadCenter(
                Host.DownloadCenterAdmin, environment, null, path, 
                UserAgent, out string error,
                DcAdminCredentials);

            // deserialize the record
            if (xmlDocument != null)
            {
                DownloadCenterRecordController downloadCenterRecordController = new DownloadCenterRecordController();
                // Only the root element's first child is deserialized. A root with no children
                // passes null to the reader.
                return downloadCenterRecordController.ReadDownloadCenterRecordFromXml(xmlDocument.DocumentElement?.FirstChild, messages);
            }
            else
            {
                // error holds the message of the last failed attempt.
                messages.Add($"{Resources.Errors.ApiError} {error}");
                return null;
            }
        }
        public Manifest GetManifest(System.Uri manifestUri, out List<string> messages, Environment environment = Environment.Production)
        {
            messages = new List<string>();
            // Only manifestUri's absolute path fills the template, so its scheme, host and query
            // are dropped. For example, a URI ending in /files/m.xml?v=1 contributes /files/m.xml.
            // A null manifestUri throws here.
            string path = string.Format(Resources.Settings.DownloadCenterAdminFileApi, manifestUri.AbsolutePath);
            XmlDocument xmlDocument = DownloadCenter.Web.GetXmlDocumentFromDownloadCenter(
                Host.DownloadCenterAdmin, environment, null, path,
                UserAgent, out string error,
                DcAdminCredentials);

            // deserialize the record
            if(xmlDocument != null)
            {
                ManifestController manifestController = new ManifestController();
                // As with records, only the first child of the root element is read.
                return manifestController.ReadManifestFromXml(xmlDocument.DocumentElement?.FirstChild, messages);
            }
            else
            {
                messages.Add($"{Resources.Errors.ApiError} {error}");
                return null;
            }
        }

        #endregion
    }
}
