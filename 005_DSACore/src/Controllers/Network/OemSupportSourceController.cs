/*
 * Downloads the OEM support list as JSON and deserializes it into OemSupport objects, returning an
 * empty list whenever any step fails. The download address depends on whether the build is a dev,
 * beta or release build.
 */
namespace DSACore.Controllers.Network
{
    using DSACore.Interfaces;
    using DSACore.Models;
    using DSAUtility;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Loads a list of OEM Support configurations from the support website.
    /// </summary>
    public class OemSupportSourceController : IOemSupportSource
    {
        /// <summary>Returns a list of OemSupportConfiguration objects.</summary>
        /// <returns>List of OemSupportConfiguration objects</returns>
        public List<OemSupport> GetManufacturerList()
        {
            // Created before the try block so that every failure still returns an empty, non-null
            // list.
            var oemSupportList = new List<OemSupport>();
            try
            {
                // A JSON null body deserializes to null and makes the foreach throw; that
                // exception, like network or parse errors, is caught below and only logged.
                var config = JsonConvert.DeserializeObject<List<OemSupport>>(GetJson());
                foreach (var element in config)
                {
                    oemSupportList.Add(element);
                }
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType());
            }

            return oemSupportList;
        }

        private static string GetJson()
        {
            var onlineConfigUrl = CreateOemSupportListUrl();
            // Result blocks until the download finishes; its exceptions arrive wrapped in
            // AggregateException and are caught by GetManufacturerList.
            return DsaUtility.Download.Download(onlineConfigUrl).Result;
        }

        private static Uri CreateOemSupportListUrl()
        {
            Uri uri;
            // The dev check runs before the beta check, so a build matching both uses the dev
            // list.
            if (Common.IsDevBuild())
            {
                // Dev and beta addresses append the current UTC tick count as a query string, so
                // each request URL differs; the release address has no such suffix.
                uri = new Uri(string.Format(
                    "https://dev.vendor-support.example/content/dam/support/us/en/include/dsa/config/oem-support-list-dev.json?{0}",
                    DateTime.UtcNow.Ticks),
                    UriKind.Absolute);
            }
            else if (Common.IsBetaBuild())
            {
                uri = new Uri(string.Format(
                    "https://www.vendor-support.example/content/dam/support/us/en/include/dsa/config/oem-support-list-beta.json?{0}",
                    DateTime.UtcNow.Ticks),
                    UriKind.Absolute);
            }
            else
            {
                uri = new Uri("https://www.vendor-support.example/content/dam/support/us/en/include/dsa/config/oem-support-list.json", UriKind.Absolute);
            }

            return uri;
        }
    }
}
