/*
 * Gets the application's version details by downloading a JSON document and parsing it, with the
 * fetch step held in a replaceable delegate. The constructor points that delegate at the download
 * path, SetGetVersion can swap in another function, and GetVersion invokes whichever one is set.
 * The URL builders pick a dev, beta or production address according to the build kind.
 */
using DSACore.Interfaces;
using DSACore.WcfModels;
using System;
using DSAUtility;

namespace DSACore.Controllers.Network
{
    public class ConfigurationController : IConfiguration
    {
        /// <summary>
        /// Called by GetVersion; the constructor sets it and SetGetVersion can replace it, so any
        /// exception it throws reaches GetVersion's caller.
        /// </summary>
        private Func<DsaVersionDetails> _getVersion;
        
        public DsaVersionDetails GetVersion()
        {
            return _getVersion();
        }

        /// <summary>
        /// Replaces the version source for later GetVersion calls; passing null makes the next
        /// GetVersion call throw NullReferenceException.
        /// </summary>
        public void SetGetVersion(Func<DsaVersionDetails> getVersion)
        {
            _getVersion = getVersion;
        }
        
        public ConfigurationController()
        {
            _getVersion = GetVersion_Download;
        }
        
        private static DsaVersionDetails GetVersion_Download()
        {
            Uri versionUrl = CreateVersionUrl();
            // Waits synchronously for the download to finish before parsing.
            string json = DsaUtility.Download.Download(versionUrl).Result;

            DsaVersionController versionController = new DsaVersionController();
            DsaVersionDetails versionDetails = versionController.ParseVersionDetails(json);

            // A null parse result becomes an exception, so callers get either non-null details or
            // an error.
            if (versionDetails == null)
            {
                throw new Exception("Failed to parse version JSON");
            }

            return versionDetails;
        }

        private static Uri CreateOsListUrl()
        {
            Uri uri;
            // The dev check runs first, so a build that reports both dev and beta gets the dev
            // address. Both non-production URLs carry the current UTC tick count as a query
            // string, so each request uses a distinct address, while the production URL is fixed.
            if (Common.IsDevBuild())
            {
                uri = new Uri($"https://staging.example/content/dam/support/us/en/include/dsa/config/os-list-dev.json?{DateTime.UtcNow.Ticks}",
                              UriKind.Absolute);
            }
            else if (Common.IsBetaBuild())
            {
                uri = new Uri($"https://www.downloads.example/content/dam/support/us/en/include/dsa/config/os-list-beta.json?{DateTime.UtcNow.Ticks}",
                              UriKind.Absolute);
            }
            else
            {
                uri = new Uri("https://www.downloads.example/content/dam/support/us/en/include/dsa/config/os-list.json",
                              UriKind.Absolute);
            }
            return uri;
        }
        
        /// <summary>
        /// Uses the same dev, beta and production choice as the OS list URL, applied to the version
        /// JSON.
        /// </summary>
        private static Uri CreateVersionUrl()
        {
            Uri uri;
            if (Common.IsDevBuild())
            {
                uri = new Uri($"https://staging.example/content/dam/support/us/en/include/dsa/config/version-dev.json?{DateTime.UtcNow.Ticks}",
                              UriKind.Absolute);
            }
            else if (Common.IsBetaBuild())
            {
                uri = new Uri($"https://www.downloads.example/content/dam/support/us/en/include/dsa/config/version-beta.json?{DateTime.UtcNow.Ticks}",
                              UriKind.Absolute);
            }
            else
            {
                uri = new Uri("https://www.downloads.example/content/dam/support/us/en/include/dsa/config/version.json",
                              UriKind.Absolute);
            }
            return uri;
        }
    }
}
