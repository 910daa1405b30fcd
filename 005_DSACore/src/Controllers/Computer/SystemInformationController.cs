/*
 * Answers system questions: the operating system, the Intel system id, a part of the BIOS version
 * string, and whether the OS is an LTSB edition. Each query runs through a delegate that the
 * constructor binds to a default implementation and that a setter can replace. The operating
 * system object and the Intel system id are cached on the instance after their first lookup.
 * GetIntelSystemBiosVersion reads that id cache, so its result can depend on whether
 * GetIntelSystemId ran first. The WMI-based defaults throw if WmiSearch has been set to null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DSACore.Interfaces;
using DSACore.Interop;
using DSACore.Models;
using DSAUtility;
using Microsoft.Win32;

namespace DSACore.Controllers.Computer
{
    public class SystemInformationController : LoggingBaseClass, ISystemInformation
    {
        /// <summary>
        /// Public methods call only these delegates, so a replacement passed to a setter takes
        /// effect on the next call.
        /// </summary>
        private Func<DetectedOperatingSystem> _getOperatingSystem;
        private Func<Task<int?>> _getIntelSystemId;
        private Func<string> _getBiosVersionWmi;
        private Func<string> _getBiosVersionRegistry;
        private Func<bool> _isOsLtsb;

        private DetectedOperatingSystem _operatingSystem;
        /// <summary>
        /// Kept separate from _intelSystemId because a nullable cannot tell "not looked up yet"
        /// from "looked up, no id found"; with the flag, a null result is cached too.
        /// </summary>
        private bool _intelSystemIdCached;
        private int? _intelSystemId;

        public void SetGetOperatingSystem(Func<DetectedOperatingSystem> getOperatingSystem)
        {
            _getOperatingSystem = getOperatingSystem;
        }

        public void SetGetIntelSystemId(Func<Task<int?>> isIntelSystem)
        {
            _getIntelSystemId = isIntelSystem;
        }

        public void SetGetBiosVersionWmi(Func<string> getBiosVersionWmi)
        {
            _getBiosVersionWmi = getBiosVersionWmi;
        }

        public void SetGetBiosVersionRegistry(Func<string> getBiosVersionRegistry)
        {
            _getBiosVersionRegistry = getBiosVersionRegistry;
        }

        public void SetIsOsLtsb(Func<bool> isOsLtsb)
        {
            _isOsLtsb = isOsLtsb;
        }

        public ISettings Settings { get; set; }
        public WmiSearchController WmiSearch { get; set; }

        public SystemInformationController()
        {
            _getOperatingSystem = GetOperatingSystem_Computer;
            _getIntelSystemId = GetIntelSystemId_Computer;
            _getBiosVersionWmi = GetBiosVersion_Wmi;
            _getBiosVersionRegistry = GetBiosVersion_Registry;
            _isOsLtsb = IsOsLtsb_Wmi;

            // Both are public and settable after construction; the default WMI lookups check
            // WmiSearch on every call rather than here.
            Settings = DsaApp.Settings;
            WmiSearch = new WmiSearchController();
        }

        public DetectedOperatingSystem GetOperatingSystem()
        {
            return _getOperatingSystem();
        }

        public async Task<int?> GetIntelSystemId()
        {
            // When the override setting is on, this method and GetIntelSystemBiosVersion both
            // return null without any detection.
            if (Settings.GetOverrideIntelDetection())
            {
                return null;
            }
            return await _getIntelSystemId();
        }

        public string GetIntelSystemBiosVersion()
        {
            // No recognized Intel systemid, no BIOS version
            if (Settings.GetOverrideIntelDetection())
            {
                return null;
            }

            // Short-circuits only after the default id lookup has run and found nothing; if no
            // lookup has happened yet, or a replacement id delegate is in use, parsing goes ahead
            // anyway.
            if (_intelSystemIdCached && !_intelSystemId.HasValue)
            {
                return null;
            }

            TraceMethodStart();

            string intelSystemBiosVersion = "UNKNOWN";

            try
            {
                // WMI is tried first and the registry only when WMI gives null; if both give null,
                // the result is "UNKNOWN".
                string biosVersionString = _getBiosVersionWmi();      
                if (biosVersionString == null)
                {
                    biosVersionString = _getBiosVersionRegistry();
                    if(biosVersionString == null) 
                    {
                        TraceMethodEnd("UNKNOWN");
                        return "UNKNOWN";
                     }
                }

                // Picks a part by count: "aa.bb.cc.dd.ee" gives "bb", "aa.bb.cc" or "aa.bb.cc.dd"
                // gives "cc", and "aa.bb" keeps "UNKNOWN". An exception during the lookup or
                // parsing is logged, and the value assigned so far is returned.
                var biosVersions = biosVersionString.Split('.');

                // According to the guide this may match the systemid the r-number in the BIOS version
                // If we have 3 parts it is most likely the official formatted version: [INTEL Release].[Custom Release].[DCI ME Version].[Intel BKC Version]
                // System ID can't be determined here but we can extract the release version of the BKC for the device.

                if(biosVersions.Length > 2)
                {
                    if(biosVersions.Length == 5)
                    {
                        intelSystemBiosVersion = biosVersions[1];
                    }
                    else
                    {
                        intelSystemBiosVersion = biosVersions[2];
                    }
                }
            }
            catch(Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd($"{intelSystemBiosVersion}");
            return intelSystemBiosVersion;
        }

        public bool IsOsLtsb()
        {
            return _isOsLtsb();
        }

        private DetectedOperatingSystem GetOperatingSystem_Computer()
        {
            TraceMethodStart();

            // Builds the object once; later calls return the same instance, so changes a caller
            // makes to it are seen by every later caller.
            if (_operatingSystem == null)
            {
                _operatingSystem = new DetectedOperatingSystem();
                _operatingSystem.IsWindowsServer = ShlwApiWrapper.IsOS(OsComparison.OsServer);
                DsaUtility.Logging.TraceInformation($"Detected current OS version: {_operatingSystem.Version}", GetType());
                DsaUtility.Logging.TraceInformation($"Is the current OS a server version? {_operatingSystem.IsWindowsServer}", GetType());
            }

            TraceMethodEnd($"{_operatingSystem.Version}");
            return _operatingSystem;
        }

        private async Task<int?> GetIntelSystemId_Computer()
        {
            if (_intelSystemIdCached)
            {
                return _intelSystemId;
            }

            if (WmiSearch == null)
            {
                throw new Exception("WmiSearch not configured");
            }

            // A new detector is created on each uncached call and shares this instance's
            // WmiSearch.
            var intelDetectionController = new IntelSystemController { WmiSearch = WmiSearch };

            _intelSystemId = await intelDetectionController.GetIntelSystemId();
            _intelSystemIdCached = true;

            return _intelSystemId;
        }

        private string GetBiosVersion_Wmi()
        {
            if (WmiSearch == null)
            {
                throw new Exception("WmiSearch not configured");
            }

            try
            {
                // Attempt to get from WMI
                var wmi = WmiSearch.SearchClass("root\\CIMV2", "Win32_BIOS");
                // Reads the first Win32_BIOS instance and returns the second entry of its
                // BIOSVersion array, or null when the array has fewer than two entries. An empty
                // result or a missing property throws, which is logged and also yields null.
                var biosVersions = (string[])wmi.Instances[wmi.Instances.Keys.First()].Properties["BIOSVersion"].Value;
                DsaUtility.Logging.TraceInformation($"WMI BIOSVersion: {string.Join(",", biosVersions)}", GetType());
                if (biosVersions.Length >= 2)
                {
                    return biosVersions[1];
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to get BIOS version from WMI", ex, GetType());
            }
            return null;
        }

        private string GetBiosVersion_Registry()
        {
            try
            {
                // The registry value may itself be null, which the caller treats the same as a
                // failed read.
                var version = RegistryController.GetInstance().GetStringValue(RegistryHive.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "BIOSVersion");
                DsaUtility.Logging.TraceInformation($"Registry BIOS Version: {version}", GetType());
                return version;
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError("Failed to get BIOS version from registry", e, GetType());
                return null;
            }
        }

        private bool IsOsLtsb_Wmi()
        {
            if (WmiSearch == null)
            {
                throw new Exception("WmiSearch not configured");
            }

            try
            {
                var wmi = WmiSearch.SearchClass("root\\CIMV2", "Win32_OperatingSystem");

                if (wmi != null)
                {
                    // Reads the Caption of the first Win32_OperatingSystem instance; upper-casing
                    // makes the "LTSB" substring match case-insensitive. A null search result, a
                    // missing instance or any other exception gives false, but a null WmiSearch
                    // throws, because that check sits outside the try.
                    var osProperties = WmiSearch.SearchProperty("root\\CIMV2", "Win32_OperatingSystem", wmi.Instances.Values.First().Name, "Caption");
                    var caption = osProperties.Value.ToString().ToUpperInvariant();

                    if (caption.Contains("LTSB"))
                    {
                        return true;
                    }
                }

                return false;
            } 
            catch
            {
                return false;
            }
        }
    }
}
