/*
 * Holds an Intel motherboard record, a list of devices and a BIOS record together as one result
 * object.
 */
using System;
using System.Collections.Generic;
using DSACore.Interfaces;
using DSACore.Models;
using DSACore.WcfModels;
using DSAUtility;

namespace DSACore.Network
{
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// Passing null to the matching setter makes the next Get call throw
        /// NullReferenceException, because a null delegate is invoked.
        /// </summary>
        private Func<List<DownloadCenterOperatingSystem>> _getOperatingSystems;
        private Func<DsaVersionDetails> _getVersion;

        public List<DownloadCenterOperatingSystem> GetOperatingSystems()
        {
            return _getOperatingSystems();
        }

        public void SetGetOperatingSystems(Func<List<DownloadCenterOperatingSystem>> getOperatingSystems)
        {
            _getOperatingSystems = getOperatingSystems;
        }

        public DsaVersionDetails GetVersion()
        {
            return _getVersion();
        }

        public void SetGetVersion(Func<DsaVersionDetails> getVersion)
        {
            _getVersion = getVersion;
        }

        public Configuration()
        {
            _getOperatingSystems = GetOperatingSystems_Download;
            _getVersion = GetVersion_Download;
        }

        private List<DownloadCenterOperatingSystem> GetOperatingSystems_Download()
        {
            var url = CreateOsListUrl();
            var json = DsaUtility.Web.GetJson(url, out var error);
            // A null result counts as a failed fetch, and the error text becomes the exception
            // message.
            if (json == null) { throw new Exception(error); }
            var operatingSystemsController = new OperatingSystemsController();
            var list = operatingSystemsController.ParseOperatingSystems(json);
            // An empty list fails the same way as null, so this method never hands back an empty
            // list.
            if (list == null || list.Count == 0) { throw new Exception("Failed to parse OS list JSON"); }

            return list;
        }

        private DsaVersionDetails GetVersion_Download()
        {
            var url = CreateVersionUrl();
            var json = DsaUtility.Web.GetJson(url, out var error);
            if (json == null) { throw new Exception(error); }
            var versionController = new DsaVersionController();
            var details = versionController.ParseVersionDetails(json);
            if (details == null) { throw new Exception("Failed to parse version JSON"); }

            return details;
        }

        /// <summary>
        /// Dev builds always add the current UTC ticks as a query string, so each request gets a
        /// unique URL. Beta and release builds add ticks only when includeCacheBreaker is true, and
        /// the shown caller leaves it false.
        /// </summary>
        private static string CreateOsListUrl(bool includeCacheBreaker = false)
        {
            Uri url;
            // Dev is tested before beta, so a build that reports both gets the dev URL.
            if (Common.IsDevVersion())
            {
                url = new Uri($"https://dev.vendor-config.example/content/dam/support/us/en/include/dsa/config/os-list-dev.json?{DateTime.UtcNow.Ticks}");
            }
            else if (Common.IsBetaVersion())
            {
                url = new Uri($"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/os-list-beta.json{(includeCacheBreaker ? DateTime.UtcNow.Ticks.ToString() : "")}");
            }
            else
            {
                url = new Uri($"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/os-list.json{(includeCacheBreaker ? DateTime.UtcNow.Ticks.ToString() : "")}");
            }

            return url.ToString();
        }

        /// <summary>
        /// Dev and beta URLs carry the current UTC ticks, so each call differs. The release URL is
        /// always the same.
        /// </summary>
        private static string CreateVersionUrl()
        {
            Uri url;
            if (Common.IsDevVersion())
            {
                url = new Uri($"https://dev.vendor-config.example/content/dam/support/us/en/include/dsa/config/version-dev.json?{DateTime.UtcNow.Ticks}");
            }
            else if (Common.IsBetaVersion())
            {
                url = new Uri($"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/version-beta.json?{DateTime.UtcNow.Ticks}");
            }
            else
            {
                url = new Uri($"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/version.json");
            }

            return url.ToString();
        }
    }
}
