using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

namespace DSAUtility
{
    /// <summary>
    /// The download members of the web controller (022 WebController.cs holds the shared GET, the
    /// test-data files and the certificate check): in non-production builds a file of the same name
    /// in "&lt;log directory&gt;\Test Data" replaces what Download and DownloadXml would fetch.
    /// </summary>
    public partial class DownloadController
    {
        /// <summary>
        /// The User-Agent sent with every request; the service sets it to its version.
        /// </summary>
        public static string DsaUserAgent { get; set; } = "DSA";

        /// <summary>
        /// The user's Downloads folder.
        /// </summary>
        public static string GetUsersDownloadDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        /// <summary>
        /// Gets the text (JSON) at the uri; a failure faults the task.
        /// </summary>
        public Task<string> Download(Uri uri)
        {
            return Task.Run(() => ExecuteGetJson(uri, UserAgent, CredentialCache.DefaultNetworkCredentials));
        }

        /// <summary>
        /// Gets the XML document at the uri; a failure faults the task.
        /// </summary>
        public Task<XmlDocument> DownloadXml(Uri uri)
        {
            return Task.Run(() => ExecuteGetXmlDocument(uri, UserAgent, CredentialCache.DefaultNetworkCredentials));
        }

        /// <summary>
        /// Saves the file at the uri into directory under its own name and returns its path.
        /// </summary>
        public string DownloadFile(Uri uri, string directory)
        {
            TraceMethodStart($"uri: {uri}, directory: {directory}");
            var filePath = Path.Combine(directory, Path.GetFileName(uri.LocalPath));
            using (var client = new WebClient())
            {
                client.Headers.Add("User-Agent", UserAgent);
                client.DownloadFile(uri, filePath);
            }
            TraceMethodEnd(filePath);
            return filePath;
        }

        public void AddUserAgentToHttpWebRequest(HttpWebRequest httpWebRequest)
        {
            httpWebRequest.UserAgent = UserAgent;
        }
    }
}
