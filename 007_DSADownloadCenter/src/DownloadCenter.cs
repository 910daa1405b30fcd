using static DSADownloadCenter.DownloadCenterTypes;
using DSAUtility;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Environment = DSADownloadCenter.DownloadCenterTypes.Environment;

namespace DSADownloadCenter
{
    /// <summary>
    /// Provides high level calls for downloading data from a given path from the DSA Download Center.
    /// </summary>
    public static class DownloadCenter
    {
        /// <summary>
        /// Provides access to DSA Download Center for downloading execution information from a given href.
        /// </summary>
        internal static WebController Web { get; } = new WebController();
    }

    /// <summary>
    /// Provides low level calls for downloading data from a given path from the DSA Download Center.
    /// </summary>
    internal class WebController : LoggingBaseClass
    {
        // Test data options for development and debugging.
        // When Common.IsBetaBuild() is true, TestDataFolderName can point GetXmlDocumentFromDownloadCenterUri
        //    to the appropriate local folder.
        // The filenames of the files inside that folder determine which calls for live data get replaced by the test data.
        // If the files do not exist, the call gets redirected to the live DSA Download Center.
        // When Common.IsBetaBuild() is false, the test data is always ignored.
        private const string TestDataFolderName = @"Test Data\";
        internal WebController()
        {
            // trace every server certificate check; a certificate with errors is refused in every build
            ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificateValidationCallback;
        }

        #region Public Methods

        /// <summary>
        /// Gets and XmlDocument from the DSA Download Center.
        /// </summary>
        /// <param name="host">"DownloadCenter", "DownloadCenterMirror" or "DownloadCenterAdmin"</param>
        /// <param name="environment">"Development", "Test" or "Production"</param>
        /// <param name="language">eg "fr"</param>
        /// <param name="path">eg "/Api/23"</param>
        /// <param name="userAgent">The user agent header value.</param>
        /// <param name="error">The problem (if any).</param>
        /// <param name="credentials">Network credentials, if required.</param>
        /// <returns>An XmlDocument if successful.</returns>
        internal XmlDocument GetXmlDocumentFromDownloadCenter(Host host, Environment environment, string language, string path, string userAgent, out string error, NetworkCredential credentials = null)
        {
            Uri uri = ConstuctDownloadCenterUri(host, environment, language, path);
            return GetXmlDocumentFromDownloadCenterUri(uri, userAgent, credentials, out error);
        }
        /// <summary>
        /// Use this to get and XmlDocument from the DSA Download Center using an absolute path.
        /// </summary>
        /// <param name="path">The absolute path including the scheme, host, port number, and any path info.</param>
        /// <param name="userAgent">The user agent header value.</param>
        /// <param name="error">The problem (if any).</param>
        /// <param name="credentials">Network credentials, if required.</param>
        /// <returns>An XmlDocument if successful.</returns>
        internal XmlDocument GetXmlDocumentFromDownloadCenter(string path, string userAgent, out string error, NetworkCredential credentials = null)
        {
            Uri uri = new Uri(path, UriKind.Absolute);
            return GetXmlDocumentFromDownloadCenterUri(uri, userAgent, credentials, out error);
        }

        #endregion

        #region Build Paths

        private Uri ConstuctDownloadCenterUri(Host host, Environment environment, string language, string path)
        {
            // get the environment base
            string pathDetail = $"{host}{environment}BaseUrl";
            string baseAdminUrl = "";
            switch (pathDetail)
            {
                case "DownloadCenterAdminDevelopmentBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterAdminDevelopmentBaseUrl;
                    break;
                case "DownloadCenterAdminTestBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterAdminTestBaseUrl;
                    break;
                case "DownloadCenterAdminProductionBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterAdminProductionBaseUrl;
                    break;
                case "DownloadCenterDevelopmentBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterDevelopmentBaseUrl;
                    break;
                case "DownloadCenterTestBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterTestBaseUrl;
                    break;
                case "DownloadCenterProductionBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterProductionBaseUrl;
                    break;
                case "DownloadCenterMirrorDevelopmentBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterMirrorDevelopmentBaseUrl;
                    break;
                case "DownloadCenterMirrorTestBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterMirrorTestBaseUrl;
                    break;
                case "DownloadCenterMirrorProductionBaseUrl":
                    baseAdminUrl = Resources.Settings.DownloadCenterMirrorProductionBaseUrl;
                    break;
            }
            Uri baseUri = new Uri(baseAdminUrl, UriKind.Absolute);

            // append the download center base
            if (host == Host.DownloadCenter)
            {
                // get the environment base /en/api/
                pathDetail = $"{host}{environment}BaseApi";
                string apiBase = "";
                string languagePrefix = (language == null || language == "en") ? "" : "/" + language;
                switch (pathDetail)
                {
                    case "DownloadCenterDevelopmentBaseApi":
                        apiBase = languagePrefix + Resources.Settings.DownloadCenterDevelopmentBaseApi;
                        break;
                    case "DownloadCenterTestBaseApi":
                        apiBase = languagePrefix + Resources.Settings.DownloadCenterTestBaseApi;
                        break;
                    case "DownloadCenterProductionBaseApi":
                        apiBase = languagePrefix + Resources.Settings.DownloadCenterProductionBaseApi;
                        break;
                }
                path = apiBase + path;
            }

            // return the fully qualyfied Uri
            return new Uri(baseUri, path);
        }

        #endregion

        #region Get XmlDocument

        private XmlDocument GetXmlDocumentFromDownloadCenterUri(Uri uri, string userAgent, NetworkCredential credentials, out string error)
        {
            TraceMethodStart($"uri: {uri}, userAgent: {userAgent}, credentials: {credentials}", nameof(GetXmlDocumentFromDownloadCenterUri));

            error = null;
            XmlDocument dcRecord = null;
            try
            {
                dcRecord = ExecuteGetXmlDocumentFromDownloadCenter(uri, userAgent, credentials ?? CredentialCache.DefaultNetworkCredentials);
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType());
                error = $"Failed to load {uri} with {credentials}";
            }
            if (dcRecord == null)
            {
                try
                {
                    dcRecord = ExecuteGetXmlDocumentFromDownloadCenter(uri, userAgent, null);
                }
                catch (Exception e)
                {
                    DsaUtility.Logging.TraceError(e, GetType());
                    error = $"Failed to load {uri}";
                }
            }

            TraceMethodEnd($"{dcRecord}", nameof(GetXmlDocumentFromDownloadCenterUri));
            return dcRecord;
        }
        private XmlDocument ExecuteGetXmlDocumentFromDownloadCenter(Uri uri, string userAgent, NetworkCredential credentials)
        {
            TraceMethodStart($"uri: {uri}, userAgent: {userAgent}, credentials: {credentials}", nameof(ExecuteGetXmlDocumentFromDownloadCenter));

            // use test data if it exists
            string localFileName = LocalFilenameFromUri(uri);
            string response = string.Empty;
            if (!TryGetXmlDocumentFromTestCache(localFileName, ref response))
            {
                WebClient client = new WebClient();
                client.Headers.Add("User-Agent", userAgent);
                if (credentials != null)
                {
                    client.Credentials = credentials;
                }
                Stream data = client.OpenRead(uri);
                
                if (data != null)
                {
                    response = new StreamReader(data).ReadToEnd();
                    DsaUtility.Logging.SaveLogFile(response, localFileName);
                }
                else
                {
                    throw new Exception($"Unable to open {uri}");
                }
            }

            // return the document
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(response);
            TraceMethodEnd($"{xmlDocument}", nameof(ExecuteGetXmlDocumentFromDownloadCenter));
            return xmlDocument;
        }

        // extracts the most suitable log file name from the uri
        private string LocalFilenameFromUri(Uri uri)
        {
            string localFilename = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(localFilename))
            {
                localFilename = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace("\\", "");
            }
            if (string.IsNullOrWhiteSpace(localFilename))
            {
                localFilename = Path.GetRandomFileName();
            }
            if (!Path.HasExtension(localFilename))
            {
                localFilename += ".xml";
            }
            return localFilename;
        }
        private bool TryGetXmlDocumentFromTestCache(string localFileName, ref string response)
        {
            TraceMethodStart("localFileName: " + localFileName + ", response: <response>", nameof(TryGetXmlDocumentFromTestCache));

            bool replacedResponse = false;
            try
            {
                if (Common.IsBetaBuild())
                {
                    string filePath = Path.Combine(DsaUtility.Logging.LogDirectory, Path.Combine(TestDataFolderName, localFileName));
                    if (File.Exists(filePath))
                    {
                        response = File.ReadAllText(filePath);
                        DsaUtility.Logging.TraceInformation($"Test data file {filePath} replaces {localFileName}.", GetType());
                        replacedResponse = true;
                    }
                    else
                    {
                        DsaUtility.Logging.TraceInformation($"Test data file {filePath} not found.", GetType());
                    }
                }
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType());
            }

            TraceMethodEnd($"{replacedResponse}", nameof(TryGetXmlDocumentFromTestCache));
            return replacedResponse;
        }

        #endregion

        #region Certificate Handling

        // override certificate validation to trace it; "expected" server cert errors are refused too
        // see: https://docs.microsoft.com/en-us/dotnet/framework/network-programming/how-to-federate-through-a-web-proxy-or-a-firewall
        // see: https://learn.microsoft.com/en-us/dotnet/api/system.net.security.sslpolicyerrors
        public static bool RemoteServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            TraceMethodStart(typeof(WebController), $"sender: {sender}, certificate: {certificate}, chain: {chain}, sslPolicyErrors: {sslPolicyErrors}", nameof(RemoteServerCertificateValidationCallback));

            bool valid = false;
            switch (sslPolicyErrors)
            {
                case SslPolicyErrors.None:
                    // The certificate was chained to a trusted root authority.
                    valid = true;
                    break;
                case SslPolicyErrors.RemoteCertificateNotAvailable:
                case SslPolicyErrors.RemoteCertificateNameMismatch:
                case SslPolicyErrors.RemoteCertificateChainErrors:
                    // These are expected when testing against an older DC, but the callback covers every TLS
                    // connection of the process, so they are refused in Beta builds too.
                    valid = false;
                    break;
            }

            TraceMethodEnd(typeof(WebController), $"{valid}", nameof(RemoteServerCertificateValidationCallback));
            return valid;
        }

        #endregion
    }
}
