/*
 * Parses an HTTP listener request into an API call. The path gives a version and a lowercased
 * method name. The query string fills one parameter dictionary, and so does the body for verbs
 * that carry one. Any failure while parsing comes out as a single exception that names the path
 * and includes the inner exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

namespace DSARestService
{
    public class ApiMethod
    {
        public const string HTTP_METHOD_GET = "GET";
        public const string HTTP_METHOD_PATCH = "PATCH";
        public const string HTTP_METHOD_POST = "POST";
        public const string HTTP_METHOD_PUT = "PUT";
        /// <summary>
        /// Parameter key under which the raw body text is stored; a query parameter with the same
        /// name would make the later Add throw.
        /// </summary>
        public static string RequestBodyKey = "__requestbody";

        public string HttpMethod { get; }
        public Version Version { get; }
        public string Method { get; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        private readonly string[] _bodyVerbs = { HTTP_METHOD_PATCH, HTTP_METHOD_POST, HTTP_METHOD_PUT };
        
        public ApiMethod(string apiPath, HttpListenerRequest request)
        {
            HttpMethod = request.HttpMethod;
            try
            {
                // The path needs one leading character before the version, e.g. "/2.1/devices"
                // gives slash 4, version "2.1" and method "devices"; with no second slash IndexOf
                // returns -1 and Substring throws.
                var slash = apiPath.IndexOf("/", 1, StringComparison.Ordinal);
                var version = apiPath.Substring(1, slash - 1);
                // A bare major such as "1" becomes "1.0" because Version needs at least two
                // components.
                if (!version.Contains("."))
                {
                    version += ".0";
                }
                Version = new Version(version);
                Method = apiPath.Remove(0, slash + 1).ToLowerInvariant();
                if (Method == "")
                {
                    throw new Exception("No method found");
                }
                if (request.QueryString.HasKeys())
                {
                    // Keys are lowercased, so two keys differing only in case collide and Add
                    // throws.
                    foreach (var key in request.QueryString.AllKeys){
                        Parameters.Add(key.ToLowerInvariant(), request.QueryString[key]);
                    }
                }

                // The verb check is case-sensitive; only PATCH, POST and PUT go on to read a body.
                if( _bodyVerbs.All((v) => v != HttpMethod) )
                {
                    return;
                }
                if (!request.HasEntityBody)
                {
                    return;
                }
                string body;
                using (var bodyReader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    body = bodyReader.ReadToEnd();
                }
                request.InputStream.Close();
                Parameters.Add(RequestBodyKey, body);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} is not a valid API call: {1}", apiPath, e));
            }
        }
    }
}
