/*
 * Supplies the list of supported operating systems and the version details by downloading JSON
 * from a web location chosen by build type and parsing it with the matching parser classes. Each
 * public getter invokes a stored delegate. The constructor points both delegates at the
 * downloading methods, and the two setters let a caller swap in another source, such as canned
 * data. The download path waits on the task result, so a getter call blocks until the fetch
 * finishes, and download or parse failures reach the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using DSACore.Models;
using Newtonsoft.Json;
using DSACore.Interfaces;
using DSAUtility;

namespace DSACore.Controllers.Network
{
    public class ConfigurationController : IConfiguration
    {
        /// <summary>
        /// Delegate behind GetOperatingSystems; the constructor sets it to the download method, and
        /// SetGetOperatingSystems can replace it.
        /// </summary>
        private Func<List<DownloadCenterOperatingSystem>> _getOperatingSystems;
        /// <summary>
        /// Delegate behind GetVersion; SetGetVersion can replace it.
        /// </summary>
        private Func<WcfModels.DsaVersionDetails> _getVersion;

        public List<DownloadCenterOperatingSystem> GetOperatingSystems()
        {
            // Invokes whatever delegate is stored now; if a caller set it to null, this throws
            // NullReferenceException.
            return _getOperatingSystems();
        }

        /// <summary>Sets the get operating systems Func.</summary>
        /// <param name="getOperatingSystems">The get download center operating systems func.</param>
        public void SetGetOperatingSystems(Func<List<DownloadCenterOperatingSystem>> getOperatingSystems)
        {
            _getOperatingSystems = getOperatingSystems;
        }

        public WcfModels.DsaVersionDetails GetVersion()
        {
            return _getVersion();
        }
        
        /// <summary>Sets the get version Func.</summary>
        /// <param name="getVersion">The get version details func.</param>
        public void SetGetVersion(Func<WcfModels.DsaVersionDetails> getVersion)
        {
            _getVersion = getVersion;
        }

        /// <summary>
        /// A new instance reaches the network on its first getter call unless a setter has replaced
        /// the delegate first.
        /// </summary>
        public ConfigurationController()
        {
            _getOperatingSystems = GetOperatingSystems_Download;
            _getVersion = GetVersion_Download;
        }

        /// <summary>Gets the operating system list from download center.</summary>
        /// <returns>The download center operating system list</returns>
        private static List<DownloadCenterOperatingSystem> GetOperatingSystems_Download()
        {
            // The URL depends on whether this is a dev, beta or release build.
            var uri = CreateOsListUrl();
            // Reading .Result blocks until the download ends, and a failed download task rethrows
            // here wrapped in an AggregateException.
            var json = DsaUtility.Download.Download(uri).Result;
            var osController = new DownloadCenterOperatingSystemController();
            var operatingSystems = osController.ParseOperatingSystems(json);
            // An empty list is treated as a parse failure, so this path never returns an empty
            // list.
            if (operatingSystems == null || operatingSystems.Count == 0)
            {
                throw new Exception("Failed to parse OS list JSON");
            }
            
            return operatingSystems;
        }

        /// <summary>Gets the download center version details.</summary>
        /// <returns>The download center version details</returns>
        private static WcfModels.DsaVersionDetails GetVersion_Download()
        {
            var uri = CreateVersionUrl();
            var json = DsaUtility.Download.Download(uri).Result;
            var versionController = new DsaVersionController();
            // A null parse result becomes an exception rather than a null return value.
            var details = versionController.ParseVersionDetails(json);
            if (details == null)
            {
                throw new Exception("Failed to parse version JSON");
            }
            
            return details;
        }

        /// <summary>Creates the URL of the operating system list.</summary>
        /// <returns>The URI from the URL specified</returns>
        private static Uri CreateOsListUrl()
        {
            Uri uri;
            // Dev and beta builds read their own files and append the current UTC tick count as a
            // query string, so each request URL differs and no cached response is reused; release
            // builds use one fixed URL.
            if (Common.IsDevBuild())
            {
                uri = new Uri($"https://staging.vendor.example/content/dam/support/us/en/include/dsa/config/os-list-dev.json?{DateTime.UtcNow.Ticks}",
                        UriKind.Absolute);
            }
            else if (Common.IsBetaBuild())
            {
                uri = new Uri($"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/os-list-beta.json?{DateTime.UtcNow.Ticks}",
                    UriKind.Absolute);
            }
            else
            {
                uri = new Uri("https://www.vendor.example/content/dam/support/us/en/include/dsa/config/os-list.json",
                    UriKind.Absolute);
            }

            return uri;
        }

        private static Uri CreateVersionUrl()
        {
            Uri uri;
            // This makes the same three-way dev, beta and release choice as CreateOsListUrl, but
            // for the version file.
            if (Common.IsDevBuild())
            {
                uri = new Uri($"https://staging.vendor.example/content/dam/support/us/en/include/dsa/config/version-dev.json?{DateTime.UtcNow.Ticks}",
                    UriKind.Absolute);
            }
            else if (Common.IsBetaBuild())
            {
                uri = new Uri($"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/version-beta.json?{DateTime.UtcNow.Ticks}",
                    UriKind.Absolute);
            }
            else
            {
                uri = new Uri("https://www.vendor.example/content/dam/support/us/en/include/dsa/config/version.json",
                    UriKind.Absolute);
            }

            return uri;
        }
    }
}
