namespace DSAUtility {
    using static DSAUtility.DsaUtility;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;

    public partial class DownloadController : LoggingBaseClass {
        /// <summary>
        /// Gets the user agent for this application.
        /// </summary>
        private string UserAgent {
            get { return DsaUserAgent; }
        }

        /// <summary>
        /// TEST DATA
        /// If a file with the file name Test Data\{webControllerFileName} exists all web controller calls are directed to that file instead of downloading.
        /// </summary>
        private const string TestDataFolderName = @"Test Data\";

        /// <summary>
        /// Returns an instance of the web controller.
        /// </summary>
        private static readonly DownloadController _instance;

        /// <summary>
        /// A static constructor sets the singleton and the default certificate validation callback.
        /// </summary>
        static DownloadController() {
            _instance = new DownloadController();

            // Traces every remote certificate check; a certificate with errors is refused.
            ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificateValidationCallback;
        }

        /// <summary>
        /// Retrieves the singleton instance of the web controller.
        /// </summary>
        /// <returns>The web controller instance.</returns>
        public static DownloadController GetInstance() {
            return _instance;
        }

        /// <summary>
        /// Converts the response of a web result at the input path into an XML document.
        /// </summary>
        /// <param name="path">The path to load.</param>
        /// <param name="error">Contains the error message if there was a problem, null otherwise.</param>
        /// <param name="credentials">Network credentials needed to access content.</param>
        /// <returns>An XML document containing the response from the web result.</returns>
        public XmlDocument GetXmlDocument(string path, out string error, NetworkCredential credentials = null) {
            if (!SecurityController.ValidateUrl(path)) {
                error = path + " is not a valid url.";
                Logging.TraceError(error, GetType(), "", "GetXmlDocument");
                return null;
            }
            Uri contentUri = new Uri(path, UriKind.Absolute);
            return GetXmlDocumentFromUri(contentUri, UserAgent, credentials, out error);
        }

        /// <summary>
        /// Converts the response of a web result at the input path into an XML document.
        /// </summary>
        /// <param name="contentUri">The URI (Url) to load.</param>
        /// <param name="userAgent">The User-Agent to identify with when performing the request.</param>
        /// <param name="error">Contains the error message if there was a problem, null otherwise.</param>
        /// <param name="credentials">Network credentials needed to access content.</param>
        /// <returns>An XML document containing the response from the web result.</returns>
        public XmlDocument GetXmlDocument(Uri contentUri, string userAgent, out string error, NetworkCredential credentials = null) {
            return GetXmlDocumentFromUri(contentUri, userAgent, credentials, out error);
        }

        /// <summary>
        /// Obtains data from a remote url and returns it as a JSON string.
        /// </summary>
        /// <param name="path">The path to load.</param>
        /// <param name="error">Contains the error message if there was a problem, null otherwise.</param>
        /// <param name="credentials">Network credentials needed to access content.</param>
        /// <returns>The JSON string, or null if it could not be loaded.</returns>
        public string GetJson(string path, out string error, NetworkCredential credentials = null) {
            if (!SecurityController.ValidateUrl(path)) {
                error = path + " is not a valid url.";
                return null;
            }

            Uri contentUri = new Uri(path, UriKind.Absolute);
            return GetJsonFromUri(contentUri, UserAgent, credentials, out error);
        }

        /// <summary>
        /// Converts the response of a web result at the input path into an XML document.
        /// </summary>
        /// <param name="uri">The uniform resource identifier to load.</param>
        /// <param name="userAgent">The User-Agent to identify with when performing the request.</param>
        /// <param name="credentials">Network credentials needed to access content.</param>
        /// <param name="error">Contains the error message if there was a problem, null otherwise.</param>
        /// <returns>An XML document containing the response from the web result.</returns>
        private XmlDocument GetXmlDocumentFromUri(Uri uri, string userAgent, NetworkCredential credentials, out string error) {
            TraceMethodStart(string.Format("uri: {0}, userAgent: {1}, credentials: {2}", uri, userAgent, credentials), "GetXmlDocumentFromUri");
            error = null;
            XmlDocument xml = null;

            try {
                xml = ExecuteGetXmlDocument(uri, userAgent, credentials ?? CredentialCache.DefaultNetworkCredentials);
            } catch (Exception ex) {
                Logging.TraceError(ex, GetType(), "", "GetXmlDocumentFromUri");
                error = string.Format("Failed to load {0} with {1}", uri, credentials);
            }

            if (xml == null) {
                try {
                    xml = ExecuteGetXmlDocument(uri, userAgent, null);
                } catch (Exception ex) {
                    Logging.TraceError(ex, GetType(), "", "GetXmlDocumentFromUri");
                    error = string.Format("Failed to load {0}", uri);
                }
            }

            TraceMethodEnd(string.Format("{0}", xml), "GetXmlDocumentFromUri");
            return xml;
        }

        /// <summary>
        /// Returns the response of a web result at the input path as a JSON string.
        /// </summary>
        /// <param name="uri">The uniform resource identifier to load.</param>
        /// <param name="userAgent">The User-Agent to identify with when performing the request.</param>
        /// <param name="credentials">Network credentials needed to access content.</param>
        /// <param name="error">Contains the error message if there was a problem, null otherwise.</param>
        /// <returns>A JSON string containing the response from the web result.</returns>
        private string GetJsonFromUri(Uri uri, string userAgent, NetworkCredential credentials, out string error) {
            TraceMethodStart(string.Format("uri: {0}, userAgent: {1}, credentials: {2}", uri, userAgent, credentials), "GetJsonFromUri");
            error = null;
            string result = null;

            try {
                result = ExecuteGetJson(uri, userAgent, credentials ?? CredentialCache.DefaultNetworkCredentials);
            } catch (WebException ex) {
                Logging.TraceError(string.Format("Request failed with status {0}", ex.Status), ex, GetType(), "", "GetJsonFromUri");
                error = string.Format("Failed to load {0} with {1}", uri, credentials);
            } catch (Exception ex) {
                Logging.TraceError(ex, GetType(), "", "GetJsonFromUri");
                error = string.Format("Failed to load {0} with {1}", uri, credentials);
            }

            if (result == null) {
                try {
                    result = ExecuteGetJson(uri, userAgent, null);
                } catch (WebException ex) {
                    Logging.TraceError(string.Format("Request failed with status {0}", ex.Status), ex, GetType(), "", "GetJsonFromUri");
                    error = string.Format("Failed to load {0}", uri);
                } catch (Exception ex) {
                    Logging.TraceError(ex, GetType(), "", "GetJsonFromUri");
                    error = string.Format("Failed to load {0}", uri);
                }
            }

            TraceMethodEnd(result ?? "", "GetJsonFromUri");
            return result;
        }

        /// <summary>
        /// Performs the necessary logic to return the response of a web request as an XML document.
        /// </summary>
        /// <param name="uri">The uniform resource identifier to open.</param>
        /// <param name="userAgent">The User-Agent to identify with when performing the request.</param>
        /// <param name="credentials">Network credentials needed to access content.</param>
        /// <returns>An XML document containing the response from the web result.</returns>
        private XmlDocument ExecuteGetXmlDocument(Uri uri, string userAgent, NetworkCredential credentials) {
            TraceMethodStart(string.Format("uri: {0}, userAgent: {1}, credentials: {2}", uri, userAgent, credentials), "ExecuteGetXmlDocument");
            string localFileName = LocalXmlFilenameFromUri(uri);
            string data = string.Empty;

            if (!TryGetDataFromTestCache(localFileName, ref data)) {
                WebClient client = new WebClient();
                client.Headers.Add("User-Agent", userAgent);
                if (credentials != null) {
                    client.Credentials = credentials;
                }
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                if (proxy != null) {
                    proxy.Credentials = credentials;
                    client.Proxy = proxy;
                }
                Stream stream = client.OpenRead(uri);
                if (stream != null) {
                    data = new StreamReader(stream).ReadToEnd();
                    Logging.SaveLogFile(data, localFileName);
                } else {
                    throw new Exception(string.Format("Unable to open {0}", uri));
                }
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(data);

            TraceMethodEnd(string.Format("{0}", xml), "ExecuteGetXmlDocument");
            return xml;
        }

        /// <summary>
        /// Performs the necessary logic to return the response of a web request as a json data string.
        /// </summary>
        /// <param name="uri">The uniform resource identifier to open.</param>
        /// <param name="userAgent">The User-Agent to identify with when performing the request.</param>
        /// <param name="credentials">Network credentials needed to access content.</param>
        /// <returns>A string of Json data containing the response from the web result.</returns>
        private string ExecuteGetJson(Uri uri, string userAgent, NetworkCredential credentials) {
            TraceMethodStart(string.Format("uri: {0}, userAgent: {1}, credentials: {2}", uri, userAgent, credentials), "ExecuteGetJson");
            string localFileName = LocalJsonFilenameFromUri(uri);
            string data = string.Empty;

            if (!TryGetDataFromTestCache(localFileName, ref data)) {
                WebClient client = new WebClient();
                client.Headers.Add("User-Agent", userAgent);
                if (credentials != null) {
                    client.Credentials = credentials;
                }
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                if (proxy != null) {
                    proxy.Credentials = credentials;
                    client.Proxy = proxy;
                }
                Stream stream = client.OpenRead(uri);
                if (stream != null) {
                    data = new StreamReader(stream).ReadToEnd();
                    Logging.SaveLogFile(data, localFileName);
                } else {
                    throw new Exception(string.Format("Unable to open {0}", uri));
                }
            }

            TraceMethodEnd(data ?? "", "ExecuteGetJson");
            return data;
        }

        /// <summary>
        /// Gets the local XML filename for a given URI.
        /// </summary>
        /// <param name="uri">The URI that will be written to disk.</param>
        /// <returns>A local XML filename for the URI.</returns>
        private string LocalXmlFilenameFromUri(Uri uri) {
            string filename = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(filename)) {
                filename = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace("\\", "");
            }
            if (string.IsNullOrWhiteSpace(filename)) {
                filename = Path.GetRandomFileName();
            }
            if (!Path.HasExtension(filename)) {
                filename += ".xml";
            }
            return filename;
        }

        /// <summary>
        /// Gets the local JSON filename for a given URI.
        /// </summary>
        /// <param name="uri">The URI that will be written to disk.</param>
        /// <returns>A local JSON filename for the URI.</returns>
        private string LocalJsonFilenameFromUri(Uri uri) {
            string filename = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(filename)) {
                filename = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace("\\", "");
            }
            if (string.IsNullOrWhiteSpace(filename)) {
                filename = Path.GetRandomFileName();
            }
            if (!Path.HasExtension(filename)) {
                filename += ".json";
            }
            return filename;
        }

        /// <summary>
        /// If the input name matches the name of a file in the "Test Data" folder, we return the contents of that file.
        /// </summary>
        /// <param name="localFileName">The name of the local file.</param>
        /// <param name="response">The response.</param>
        /// <returns>True if the test data existed and the response variable was filled, false otherwise.</returns>
        private bool TryGetDataFromTestCache(string localFileName, ref string response) {
            TraceMethodStart("localFileName: " + localFileName + ", response: <response>", "TryGetDataFromTestCache");
            bool result = false;
            try {
                if (!Common.IsProdBuild()) {
                    string filepath = Path.Combine(Logging.LogDirectory, Path.Combine(TestDataFolderName, localFileName));
                    if (File.Exists(filepath)) {
                        response = File.ReadAllText(filepath);
                        Logging.TraceInformation("Test data file " + filepath + " replaces " + localFileName + ".", GetType(), "", "TryGetDataFromTestCache");
                        result = true;
                    } else {
                        Logging.TraceInformation("Test data file " + filepath + " not found.", GetType(), "", "TryGetDataFromTestCache");
                    }
                }
            } catch (Exception ex) {
                Logging.TraceError(ex, GetType(), "", "TryGetDataFromTestCache");
            }
            TraceMethodEnd(string.Format("{0}", result), "TryGetDataFromTestCache");
            return result;
        }

        /// <summary>
        /// Accepts only a certificate without errors, in every environment.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">SslPolicyErrors.</param>
        /// <returns>Whether the certificate is valid or not.</returns>
        public static bool RemoteServerCertificateValidationCallback(object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors) {
            TraceMethodStart(typeof(DownloadController), string.Format("sender: {0}, certificate: {1}, chain: {2}, sslPolicyErrors: {3}",
                    sender, certificate, chain, sslPolicyErrors), "RemoteServerCertificateValidationCallback");
            bool result = false;
            switch (sslPolicyErrors) {
                case SslPolicyErrors.None:
                    result = true;
                    break;
                case SslPolicyErrors.RemoteCertificateNotAvailable:
                case SslPolicyErrors.RemoteCertificateNameMismatch:
                case SslPolicyErrors.RemoteCertificateChainErrors:
                    // A missing or shaky certificate is refused in non-prod environments too, as the callback
                    // covers every TLS connection of the process.
                    result = false;
                    break;
            }
            TraceMethodEnd(typeof(DownloadController), string.Format("{0}", result), "RemoteServerCertificateValidationCallback");
            return result;
        }
    }
}
