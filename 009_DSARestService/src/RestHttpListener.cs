/*
 * Runs an HTTP listener on a fixed loopback prefix and maps each request to one entry of a route
 * table built once in the constructor. A background loop accepts requests and hands each one to
 * the thread pool. Answer builds an ApiMethod; Call looks up the route, runs it and wraps the
 * result or exception in an ApiResponse; Answer then writes that as JSON. The routes get their
 * arguments through the parameter helpers at the end, and the ArgumentExceptions those helpers
 * throw become 400 answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DSAUtility;
using Newtonsoft.Json;

namespace DSARestService
{
    /// <summary>
    /// Serves the handlers on the loopback address: "{HTTP method} /{version}/{handler}/{method}" with
    /// the parameters in the query string, e.g. "GET /2/download/getprogress?sessionid=1". Every
    /// answer is an ApiResponse as JSON, whose StatusCode is also the HTTP status: 200 with the
    /// handler's result, 400 for an ArgumentException (a bad call), 404 for an unknown method, 500
    /// for any other exception.
    /// </summary>
    public class RestHttpListener : LoggingBaseClass
    {
        /// <summary>
        /// HttpListener accepts a prefix only when it ends in a slash.
        /// </summary>
        public const string REST_SERVICE_PREFIX = "http://127.0.0.1:28380/";

        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Each key is the HTTP method, one space and ApiMethod.Method; each value takes the parsed
        /// call and returns the object carried in the 200 answer.
        /// </summary>
        private readonly Dictionary<string, Func<ApiMethod, object>> _routes;

        public RestHttpListener()
        {
            // One route per handler method; "id" is a download center record id, "ids" a comma-separated list of them.
            _routes = new Dictionary<string, Func<ApiMethod, object>>
            {
                { "POST detect/getproductsanddownloads", GetProductsAndDownloads },
                { "POST download/setsessiondownloaddirectory", api => Empty(() => new Download().SetSessionDownloadDirectory(SessionId(api), Parameter(api, "downloaddirectory"))) },
                { "POST download/resolvedownloaddirectory", api => Empty(() => new Download().ResolveDownloadDirectory(SessionId(api))) },
                { "POST download/start", api => new Download().Start(SessionId(api), Ids(api)) },
                { "GET download/getprogress", api => new Download().GetProgress(SessionId(api)) },
                { "POST download/pause", api => new Download().Pause(SessionId(api), Id(api)) },
                { "POST download/resume", api => new Download().Resume(SessionId(api), Id(api)) },
                { "POST download/cancel", api => new Download().Cancel(SessionId(api), Id(api)) },
                { "POST download/retry", api => new Download().Retry(SessionId(api), Id(api)) },
                { "GET install/getinstalldetail", api => new Install().GetInstallDetail(SessionId(api), Id(api)) },
                { "POST install/setarchiveextractpath", api => Empty(() => new Install().SetArchiveExtractPath(SessionId(api), Id(api), Parameter(api, "extractpath"))) },
                { "POST install/start", api => new Install().Start(SessionId(api), Ids(api)) },
                { "GET install/getprogress", api => new Install().GetProgress(SessionId(api)) },
                { "POST install/cancel", api => new Install().Cancel(SessionId(api), Id(api)) },
                { "GET report/reporthtml", api => new Report().ReportHtml(SessionId(api)) }
            };
        }

        /// <summary>
        /// Returns false after logging when the prefix cannot be added or the listener cannot
        /// start; the accept loop is started only after a successful start.
        /// </summary>
        public bool StartListening()
        {
            TraceMethodStart(REST_SERVICE_PREFIX);
            try
            {
                _listener.Prefixes.Add(REST_SERVICE_PREFIX);
                _listener.Start();
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to listen on " + REST_SERVICE_PREFIX, ex, GetType());
                return false;
            }

            // Not awaited: the loop runs in the background until the listener is closed.
            Task.Run(Listen);
            TraceMethodEnd();
            return true;
        }

        public void StopListening()
        {
            TraceMethodStart();
            // Close also disposes the HttpListener, so this instance cannot listen again. It makes
            // the pending GetContextAsync in Listen throw, which ends the loop.
            _listener.Close();
            TraceMethodEnd();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Closed by StopListening
                    return;
                }

                // Answered on the thread pool, so a scan does not hold up a progress request.
                var answer = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            ApiResponse response;
            try
            {
                response = Call(new ApiMethod(context.Request.Url.AbsolutePath, context.Request));
            }
            catch (Exception ex)
            {
                // Not a valid API call
                response = new ApiResponse(400, ex.Message);
            }

            try
            {
                // Status, content type and length are set before the first write, because
                // HttpListener sends the headers with the first bytes of the body.
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
                context.Response.StatusCode = response.StatusCode;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to answer " + context.Request.Url, ex, GetType());
            }
        }

        /// <summary>
        /// An unknown key gives 404 without running anything. An ArgumentException, subclasses such
        /// as ArgumentNullException included, gives 400 and is not logged. Any other exception is
        /// logged and gives 500 with its message.
        /// </summary>
        private ApiResponse Call(ApiMethod api)
        {
            if (!_routes.TryGetValue(api.HttpMethod + " " + api.Method, out var route))
            {
                return new ApiResponse(404, string.Format("Unknown method {0} {1}", api.HttpMethod, api.Method));
            }

            try
            {
                return new ApiResponse(200, "OK", route(api));
            }
            catch (ArgumentException ex)
            {
                return new ApiResponse(400, ex.Message);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(string.Format("REST call {0} {1} failed", api.HttpMethod, api.Method), ex, GetType());
                return new ApiResponse(500, ex.Message);
            }
        }

        /// <summary>
        /// A new session, its download directory and its scan, as the WCF external service does it; the
        /// session is removed when one of them fails.
        /// </summary>
        private object GetProductsAndDownloads(ApiMethod api)
        {
            // Both are optional; a missing one stays null and is passed to
            // GetUserLanguageFromUriPath as null.
            api.Parameters.TryGetValue("language", out var language);
            api.Parameters.TryGetValue("country", out var country);
            var userLanguage = DsaUtility.Localization.GetUserLanguageFromUriPath(language, country);
            var sessionStore = SessionsContainer.GetInstance();
            // The session is created first so the directory step and the scan can refer to it by
            // id. The rethrown exception reaches Call, which answers 400 for an ArgumentException
            // and 500 otherwise.
            var session = sessionStore.AddNewSession(userLanguage);
            try
            {
                new Download().ResolveDownloadDirectory(session.Id);
                return new Detect().GetProductsAndDownloads(userLanguage, session);
            }
            catch
            {
                sessionStore.RemoveSession(session.Id);
                throw;
            }
        }

        /// <summary>
        /// Wraps a handler call that returns nothing so the answer still carries a result, which
        /// Json.NET writes as {}.
        /// </summary>
        private static object Empty(Action call)
        {
            call();
            return new object();
        }

        private static string Parameter(ApiMethod api, string name)
        {
            // Missing, empty and whitespace-only values all count as absent; for example, a value
            // of three spaces fails as missing.
            if (!api.Parameters.TryGetValue(name, out var value) || string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("missing parameter " + name);
            }
            return value;
        }

        private static int Number(string name, string value)
        {
            if (!int.TryParse(value, out var number))
            {
                throw new ArgumentException(string.Format("invalid {0} {1}", name, value));
            }
            return number;
        }

        private static ulong SessionId(ApiMethod api)
        {
            if (!ulong.TryParse(Parameter(api, "sessionid"), out var sessionId))
            {
                // Parameter has already checked that the key exists, so this indexer finds it. A
                // value such as "-1" or "12a" fails the unsigned parse.
                throw new ArgumentException("invalid sessionid " + api.Parameters["sessionid"]);
            }
            return sessionId;
        }

        private static int Id(ApiMethod api)
        {
            return Number("id", Parameter(api, "id"));
        }

        private static List<int> Ids(ApiMethod api)
        {
            // Each piece is trimmed before parsing, so "3, 5" gives [3, 5]. An empty piece, as in
            // "3,,5" or a trailing comma, fails Number and the whole call gets 400.
            return Parameter(api, "ids").Split(',').Select(id => Number("ids", id.Trim())).ToList();
        }
    }
}
