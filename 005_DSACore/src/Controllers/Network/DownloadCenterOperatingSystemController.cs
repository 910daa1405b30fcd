/*
 * Finds the download-center operating system entry that matches the machine the program runs on.
 * By default the lookup reads the detected operating system from ISystemInformation. It then picks
 * the first list entry with the same version string, bitness and server flag. The list comes from
 * the IConfiguration property, and if that source throws, the built-in fallback list is used
 * instead. ParseOperatingSystems turns the JSON list into entries and rejects the whole list if
 * any entry lacks a required field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSACore.Interfaces;
using DSAUtility;
using DSACore.Controllers.Computer;
using DSACore.Models;
using Newtonsoft.Json;

namespace DSACore.Controllers.Network
{
    public class DownloadCenterOperatingSystemController : LoggingBaseClass, IDownloadCenterOperatingSystem
    {
        /// <summary>
        /// Delegate behind GetDownloadCenterOs; it defaults to the detection method, and
        /// SetGetDownloadCenterOS can replace it.
        /// </summary>
        private Func<DownloadCenterOperatingSystem> _getDownloadCenterOS;

        /// <summary>
        /// Both dependencies are settable so a caller can swap the sources; setting either one to
        /// null makes the default lookup throw.
        /// </summary>
        public IConfiguration Configuration { get; set; }
        public ISystemInformation SystemInformation { get; set; }

        public DownloadCenterOperatingSystemController()
        {
            _getDownloadCenterOS = GetDownloadCenterOS_Download;
            Configuration = new ConfigurationController();
            SystemInformation = new SystemInformationController();
        }

        public void SetGetDownloadCenterOS(Func<DownloadCenterOperatingSystem> getDownloadCenterOS)
        {
            _getDownloadCenterOS = getDownloadCenterOS;
        }

        public DownloadCenterOperatingSystem GetDownloadCenterOs()
        {
            return _getDownloadCenterOS.Invoke();
        }

        public List<DownloadCenterOperatingSystem> ParseOperatingSystems(string osListJson)
        {
            var operatingSystems = new List<DownloadCenterOperatingSystem>();

            // Absent fields keep their defaults: EpmId stays 0, and Is64 and IsServer stay -1 from
            // JsonOperatingSystem. The checks below rely on this. For example, an entry with Name
            // "X", EpmId 5, Version "6.1" and Is64 1 but no IsServer throws
            // ArgumentOutOfRangeException.
            var jsonOperatingSystems = JsonConvert.DeserializeObject<List<JsonOperatingSystem>>(osListJson);

            foreach (var os in jsonOperatingSystems)
            {
                if (os.EpmId == 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (os.Version == null)
                {
                    throw new ArgumentNullException();
                }
                if (os.Name == null)
                {
                    throw new ArgumentNullException();
                }
                if (os.Is64 == -1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (os.IsServer == -1)
                {
                    throw new ArgumentOutOfRangeException();
                }
            
                operatingSystems.Add(os.ToDownloadCenterOperatingSystem());
            }

            return operatingSystems;
        }

        private DownloadCenterOperatingSystem GetDownloadCenterOS_Download()
        {
            TraceMethodStart();

            if (Configuration == null)
            {
                throw new Exception("IConfiguration not configured");
            }

            if (SystemInformation == null)
            {
                throw new Exception("ISystemInformation not configured");
            }

            var detectedOs = SystemInformation.GetOperatingSystem();
            // Matching is exact: a detected 64-bit client with version "6.1" matches only Version
            // "6.1", Is64Bit true, IsServer false. No match gives null, and among duplicates the
            // first in list order wins.
            var matchingOs = GetDownloadCenterOperatingSystems().FirstOrDefault(os => os.Version == detectedOs.Version &&
                os.Is64Bit == detectedOs.Is64Bit && os.IsServer == detectedOs.IsWindowsServer);

            TraceMethodEnd(matchingOs == null ? "No matching DC operating system found" : $"DC operating system: {matchingOs.Id}");

            return matchingOs;
        }

        private List<DownloadCenterOperatingSystem> GetDownloadCenterOperatingSystems()
        {
            try
            {
                // Any exception from the configured source, download and parse failures included,
                // is logged and replaced by the built-in list.
                var operatingSystems = Configuration.GetOperatingSystems();

                return operatingSystems;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to get download center operating systems", ex, GetType());
                var configurationController = new ConfigurationFallbackController();

                return configurationController.GetOperatingSystems();
            }
        }
    }
}
