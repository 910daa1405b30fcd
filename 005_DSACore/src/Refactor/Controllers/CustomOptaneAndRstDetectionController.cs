/*
 * Decides whether Optane or RST storage software offered by download-center records matches what
 * is installed, and yields at most one detection result of each kind. It checks platform
 * capability from device IDs and the processor ID read through WMI, checks RAID or AHCI
 * controllers for their newest driver version, and reads the installed GUI version from the
 * registry. The record-level Process methods gather these inputs and pass them to parameter-only
 * overloads, which choose a result by major-version rules. AddOptaneRecord and AddRstRecord then
 * merge results so that an Optane result displaces any RST one. A separate method runs a DISM
 * image repair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Globalization;
using DSACore.Models;
using DSACore.Controllers.Computer;

namespace DSACore.Controllers
{
    /// <summary>
    /// Its only instance member is WmiSearch, and each method creates its own DeviceController, so
    /// calls keep no other state between them.
    /// </summary>
    public class CustomOptaneAndRstDetectionController : DSAUtility.LoggingBaseClass
    {
        /// <summary>
        /// Built once by the static constructor and returned by GetInstance, so all callers share
        /// this object and its WmiSearch.
        /// </summary>
        static readonly CustomOptaneAndRstDetectionController _instance;

        /// <summary>
        /// Set as LearnMoreRecordId on results: the first on Optane results, the second on RST
        /// results.
        /// </summary>
        static readonly int _optaneDcRecordId = 28411;
        static readonly int _rstDcRecordId = 28413;
        /// <summary>
        /// Passed as the query to registry-value version detection, to read the installed GUI
        /// version for Optane and RST respectively.
        /// </summary>
        static readonly string _optaneInstallGuid = "{fca73a1d-2062-4ba7-9951-8bd39116b154}";
        static readonly string _rstInstallGuid = "{409CB30E-E457-4008-9B1A-ED1B9EA21140}";

        /// <summary>
        /// Shared by IsRaid and GetRaidDriverVersion, so a device counts as RAID for both under the
        /// same rule.
        /// </summary>
        static readonly List<string> _raidDeviceIds = new List<string>
        {
            "DEV_2822",
            "DEV_282A"
        };

        /// <summary>
        /// Milliseconds passed to WaitForExit in RunDism: 1,500,000 ms is 25 minutes.
        /// </summary>
        static readonly int DismTimeout = 1500000;

        static CustomOptaneAndRstDetectionController()
        {
            _instance = new CustomOptaneAndRstDetectionController();
        }

        public static CustomOptaneAndRstDetectionController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Public and settable, so callers can replace the searcher that IsOptaneCapable uses for
        /// the Win32_Processor query.
        /// </summary>
        public WmiSearchController WmiSearch { get; set; } = new WmiSearchController();

        /// <summary>
        /// Filters the records, runs the matching Process method for each qualifying component, and
        /// merges each result with AddOptaneRecord or AddRstRecord. Because of that merge, the
        /// returned list holds at most one Optane entry and at most one RST entry, and never both.
        /// Components whose query is neither OPTANE nor RST are skipped without logging.
        /// </summary>
        public List<DetectedCustomOptaneRst> DetectCustomRstOptane(List<DSADownloadCenter.DownloadCenterRecord> downloadRecords, bool isOptaneCapable, List<Models.Device> devices)
        {
            TraceMethodStart($"Processing {downloadRecords.Count} records");
            var detectedSoftware = new List<DetectedCustomOptaneRst>();;
            // Only records with a Service-detected component that has no hardware signatures are
            // handled here.
            // The same filter is applied again per component below, because a record can also
            // carry components that do not qualify.
            var customRecords = downloadRecords.Where(dr => dr.Manifest.Components.Any(c => c.VersionDetectionType == DSADownloadCenter.ManifestTypes.DetectionType.Service && c.HardwareSignatures.Count == 0)).ToList();
            DSAUtility.DsaUtility.Logging.TraceInformation($"Found {customRecords.Count} custom records", GetType());
            foreach (var record in customRecords)
            {
                var manifest = record.Manifest;
                foreach (var component in manifest.Components.Where(c => c.VersionDetectionType == DSADownloadCenter.ManifestTypes.DetectionType.Service && c.HardwareSignatures.Count == 0))
                {
                    if (component.VersionDetectionType == DSADownloadCenter.ManifestTypes.DetectionType.Service)
                    {
                        // The comparison ignores case, so "optane" and "Optane" both take this
                        // path.
                        if (component.VersionDetectionQuery.ToUpperInvariant() == "OPTANE")
                        {
                            var optaneRecord = ProcessOptaneRecord(record, manifest, component, isOptaneCapable, devices);
                            // A false result covers two cases: no match was found, or a result
                            // with a higher major version was already kept.
                            if (AddOptaneRecord(detectedSoftware, optaneRecord))
                            {
                                DSAUtility.DsaUtility.Logging.TraceInformation($"Found {optaneRecord.RecordId}, Version {optaneRecord.Version}", GetType());
                            }
                            else
                            {
                                DSAUtility.DsaUtility.Logging.TraceInformation($"Skipping {manifest.RecordId}:{component.Type}/{component.Id}", GetType());
                            }
                        }
                        else if (component.VersionDetectionQuery.ToUpperInvariant() == "RST")
                        {
                            var rstRecord = ProcessRstRecord(record, manifest, component, isOptaneCapable, devices);
                            // This also returns false whenever an Optane result is already in the
                            // list, whatever the RST version is.
                            if (AddRstRecord(detectedSoftware, rstRecord))
                            {
                                DSAUtility.DsaUtility.Logging.TraceInformation($"Found {rstRecord.RecordId}, Version {rstRecord.Version}", GetType());
                            }
                            else
                            {
                                DSAUtility.DsaUtility.Logging.TraceInformation($"Skipping {manifest.RecordId}:{component.Type}/{component.Id}", GetType());
                            }
                        }
                    }
                }
            }
            TraceMethodEnd($"Found {detectedSoftware.Count} custom records");
            return detectedSoftware;
        }

        /// <summary>
        /// Detects again the Optane or RST software of an offered update, e.g. after its install,
        /// with the driver version now found for its storage device (null when none).
        /// </summary>
        public DetectedCustomOptaneRst DetectCustomRstOptane(AvailableSoftware software, bool isOptaneCapable, string driverVersion)
        {
            TraceMethodStart($"{software}, driverVersion: {driverVersion}");
            // RAID is judged only from the one matched device. With no matched device isRaid is
            // false, so the RAID-only branch that sets RunDism cannot be taken.
            var isRaid = software.MatchedDevice != null && IsRaid(new List<Models.Device> { software.MatchedDevice });
            // A null query gives false, so such software goes down the RST path.
            var isOptane = software.Component.VersionDetectionQuery?.ToUpperInvariant() == "OPTANE";
            // The GUI version is read again from the registry rather than taken from the software,
            // so it reflects what is installed now.
            var guiVersion = DsaApp.VersionDetection.GetVersion(DSADownloadCenter.ManifestTypes.DetectionType.RegistryValue, isOptane ? _optaneInstallGuid : _rstInstallGuid);
            var detectedSoftware = isOptane
                ? ProcessOptaneRecord(isRaid, isOptaneCapable, software.RecordId, software.Version, guiVersion, driverVersion)
                : ProcessRstRecord(isRaid, isOptaneCapable, software.RecordId, software.Version, guiVersion, driverVersion);
            // Null means no version rule matched; in that case no device is attached.
            if (detectedSoftware != null)
            {
                detectedSoftware.MatchedDevice = software.MatchedDevice;
            }

            TraceMethodEnd($"{detectedSoftware}");
            return detectedSoftware;
        }

        /// <summary>
        /// Returns true only when both checks pass: at least one device matches the LPC id list,
        /// and the first processor's parsed ID is in the CPU id list. An empty device list, or any
        /// failure in the WMI lookup or parse, gives false.
        /// </summary>
        public bool IsOptaneCapable(List<Models.Device> devices)
        {
            TraceMethodStart();
            var isOptaneCapable = false;

            var lpcOptaneIds = new List<string>
            {
                "DEV_A149", "DEV_A149", "DEV_9D58",
                "DEV_9D56", "DEV_9D4E", "DEV_9D4B",
                "DEV_A153", "DEV_A152", "DEV_A154",
                "DEV_A2C8", "DEV_A2C7", "DEV_A2C4",
                "DEV_A2C5", "DEV_A2C6", "DEV_A2D2",
                "DEV_A2C9", "DEV_9D83", "DEV_9D84",
                "DEV_A304", "DEV_A305", "DEV_A306",
                "DEV_A307", "DEV_A308", "DEV_A309",
                "DEV_A30C", "DEV_A30D", "DEV_A30E"
            };

            var cpuOptaneIds = new List<int>
            {
                0x406E8, 0x506E8, 0x806E9,
                0x806E9, 0x806E9, 0x906E9,
                0x906E9, 0x806EA, 0x906EA,
                0x806EA, 0x50654, 0x50652,
                0x591F, 0x906EB, 0x906EC,
                0x3ED0, 0x906EC, 0x60660,
                0x60661, 0x60662, 0x60663,
                0x60670, 0x60671
            };

            var deviceController = new DeviceController();
            // The first matching device is enough; the loop stops there.
            foreach (var device in devices)
            {
                if (deviceController.MatchCustomIds(device, lpcOptaneIds))
                {
                    DSAUtility.DsaUtility.Logging.TraceInformation($"{device.DeviceId} found in Optane LPC id list", GetType());
                    isOptaneCapable = true;
                    break;
                }
            }

            if (isOptaneCapable)
            {
                // WMI is queried only after an LPC match, so systems with no matching device never
                // reach it.
                var wmiClass = WmiSearch.SearchClass(@"root\CIMV2", "Win32_Processor");
                if (wmiClass?.Instances != null)
                {
                    if (wmiClass.Instances?.Count >= 1)
                    {
                        // Only the first instance in the Keys enumeration is read, so on a
                        // multi-processor system one processor decides the result. A missing
                        // ProcessorId key in Properties would throw, and nothing in this method
                        // catches it.
                        var processorId = wmiClass.Instances[wmiClass.Instances.Keys.First()].Properties["ProcessorId"].Value?.ToString();
                        if (processorId != null)
                        {
                            // Only the last eight characters are parsed, as hex. For example,
                            // "FFFFFFFF000906EA" gives "000906EA", which is 0x906EA and is in the
                            // list.
                            if (processorId.Length == 16)
                            {
                                var isParsed = int.TryParse(processorId.Substring(8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var cpuId);
                                if (isParsed)
                                {
                                    DSAUtility.DsaUtility.Logging.TraceInformation($"Detected CPU Id: 0x{cpuId:X}", GetType());
                                    isOptaneCapable = cpuOptaneIds.Contains(cpuId);
                                    if (isOptaneCapable)
                                    {
                                        DSAUtility.DsaUtility.Logging.TraceInformation($"0x{cpuId:X} found in Optane CPU id list", GetType());
                                    }
                                }
                                else
                                {
                                    DSAUtility.DsaUtility.Logging.TraceError($"Couldn't extract CPU id from ProcessorId: {processorId}", GetType());
                                    isOptaneCapable = false;
                                }
                            }
                            else
                            {
                                DSAUtility.DsaUtility.Logging.TraceError($"ProcessorId not in expected format: {processorId}", GetType());
                                isOptaneCapable = false;
                            }
                        }
                        else
                        {
                            DSAUtility.DsaUtility.Logging.TraceError($"Couldn't find CPU id", GetType());
                            isOptaneCapable = false;
                        }
                    }
                    else
                    {
                        DSAUtility.DsaUtility.Logging.TraceError($"Failed to load WMI Class Win32_Processor", GetType());
                        isOptaneCapable = false;
                    }
                }
                else
                {
                    DSAUtility.DsaUtility.Logging.TraceError($"Failed to load WMI Class Win32_Processor", GetType());
                    isOptaneCapable = false;
                }
            }
            else
            {
                DSAUtility.DsaUtility.Logging.TraceInformation("No matching Optane LPC ID found", GetType());
            }

            TraceMethodEnd($"{isOptaneCapable}");
            return isOptaneCapable;
        }

        /// <summary>
        /// Returns true on the first device that matches a RAID id, and false for an empty list.
        /// </summary>
        public bool IsRaid(List<Models.Device> devices)
        {
            TraceMethodStart();

            var deviceController = new DeviceController();
            foreach (var device in devices)
            {
                if (deviceController.MatchCustomIds(device, _raidDeviceIds))
                {
                    DSAUtility.DsaUtility.Logging.TraceInformation($"{device.DeviceId} is a RAID device", GetType());
                    TraceMethodEnd($"true");
                    return true;
                }
            }

            TraceMethodEnd($"false");
            return false;
        }

        /// <summary>
        /// Returns the highest driver version of the first RAID-matched device that has any
        /// drivers, or null. A matched device without drivers does not stop the search, so
        /// raidDevice can be set while the method still returns null.
        /// </summary>
        public string GetRaidDriverVersion(List<Models.Device> devices, out Models.Device raidDevice)
        {
            TraceMethodStart();
            raidDevice = null;

            var deviceController = new DeviceController();
            foreach (var device in devices)
            {
                if (deviceController.MatchCustomIds(device, _raidDeviceIds))
                {
                    raidDevice = device;
                    var matchingDrivers = device.Drivers;
                    if (matchingDrivers.Count > 0)
                    {
                        // The ordering uses the Version property's own comparison, and First picks
                        // the greatest.
                        var sortedDrivers = matchingDrivers.OrderByDescending(dr => dr.Version);
                        var driver = sortedDrivers.First();
                        DSAUtility.DsaUtility.Logging.TraceInformation($"RAID device {device.DeviceId} has driver version {driver.Version}", GetType());
                        TraceMethodEnd(driver.Version.ToString());
                        return driver.Version.ToString();
                    }
                }
            }

            TraceMethodEnd();
            return null;
        }

        /// <summary>
        /// Works the same way as GetRaidDriverVersion, but matches against the AHCI id list built
        /// here.
        /// </summary>
        public string GetAhciDriverVersion(List<Models.Device> devices, out Models.Device ahciDevice)
        {
            TraceMethodStart();

            var ahciIds = new List<string>
            {
                "DEV_9D03", "DEV_9D07", "DEV_9DD3",
                "DEV_9DD7", "DEV_A102", "DEV_A103",
                "DEV_A106", "DEV_A107", "DEV_A282",
                "DEV_A286", "DEV_A28E", "DEV_A352",
                "DEV_A353", "DEV_A356", "DEV_A357"
            };
            ahciDevice = null;

            var deviceController = new DeviceController();
            foreach (var device in devices)
            {
                if (deviceController.MatchCustomIds(device, ahciIds))
                {
                    ahciDevice = device;
                    var matchingDrivers = device.Drivers;
                    if (matchingDrivers.Count > 0)
                    {
                        var sortedDrivers = matchingDrivers.OrderByDescending(dr => dr.Version);
                        var driver = sortedDrivers.First();
                        DSAUtility.DsaUtility.Logging.TraceInformation($"AHCI device {device.DeviceId} has driver version {driver.Version}", GetType());
                        TraceMethodEnd(driver.Version.ToString());
                        return driver.Version.ToString();
                    }
                }
            }

            TraceMethodEnd();
            return null;
        }

        /// <summary>
        /// Runs a DISM online image restore-health quietly and without restart, logs its output and
        /// errors, and catches and logs any exception. Nothing about the outcome is returned to the
        /// caller.
        /// </summary>
        public void RunDism()
        {
            TraceMethodStart();
            try
            {
                var dismProc = new Process()
                {
                    StartInfo =
                    {
                        FileName = "dism",
                        Arguments = $"/online /cleanup-image /restorehealth /NoRestart /quiet",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };
                dismProc.Start();

                // Standard error is read in the background while standard output is read to the
                // end, and both reads complete only when DISM closes the streams. The timeout below
                // applies only after that.
                var errorsTask = dismProc.StandardError.ReadToEndAsync();
                var output = dismProc.StandardOutput.ReadToEnd();
                DSAUtility.DsaUtility.Logging.TraceInformation($"DISM clean image output {output}", GetType());
                // Blocks until the background read of standard error finishes.
                var errors = errorsTask.Result;
                DSAUtility.DsaUtility.Logging.TraceWarning($"DISM clean image errors {errors}", GetType());

                // The return value is ignored, so a timeout is not detected, and Close runs either
                // way.
                dismProc.WaitForExit(DismTimeout);
                dismProc.Close();
            }
            catch (Exception ex)
            {
                DSAUtility.DsaUtility.Logging.TraceError(ex, GetType());
            }
            TraceMethodEnd();
        }

        /// <summary>
        /// Gathers the inputs from the system and the record, then delegates to the parameter-only
        /// overload. Any exception is logged and turns the result into null.
        /// </summary>
        internal DetectedCustomOptaneRst ProcessOptaneRecord(DSADownloadCenter.DownloadCenterRecord downloadRecord, DSADownloadCenter.Manifest manifest, DSADownloadCenter.ManifestComponent component, bool isOptaneCapable, List<Models.Device> devices)
        {
            TraceMethodStart();
            DetectedCustomOptaneRst detectedSoftware = null;

            try
            {
                var isRaid = IsRaid(devices);
                // A record without a RecordId yields 0 here.
                var manifestRecordId = manifest.RecordId.GetValueOrDefault();
                // The component's own version takes priority; the record version is used only when
                // the component's is null.
                var manifestVersion = component.Version ?? downloadRecord.Version;
                var guiVersion = DsaApp.VersionDetection.GetVersion(DSADownloadCenter.ManifestTypes.DetectionType.RegistryValue, _optaneInstallGuid);
                Models.Device matchedDevice;
                // Only one lookup runs. A RAID system never falls back to the AHCI list, even if
                // the RAID lookup returns null.
                var driverVersion = isRaid ? GetRaidDriverVersion(devices, out matchedDevice) : GetAhciDriverVersion(devices, out matchedDevice);
                detectedSoftware = ProcessOptaneRecord(isRaid, isOptaneCapable, manifestRecordId, manifestVersion, guiVersion, driverVersion);
                if (detectedSoftware != null)
                {
                    detectedSoftware.MatchedDevice = matchedDevice;
                }
            }
            catch (Exception ex)
            {
                DSAUtility.DsaUtility.Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd($"{detectedSoftware}");
            return detectedSoftware;
        }

        /// <summary>
        /// Makes the Optane decision from its arguments alone. Branches are tried in order and the
        /// first match wins: major 17 in both manifest and driver; RAID with capability and both
        /// 16, which also sets RunDism; capability with manifest 16 over driver 15; capability with
        /// the manifest major equal to the driver or GUI major. Otherwise it returns null.
        /// </summary>
        public DetectedCustomOptaneRst ProcessOptaneRecord(
            bool isRaid,
            bool isOptaneCapable,
            int manifestRecordId,
            string manifestVersion,
            string installedGuiVersion,
            string installedDriverVersion)
        {
            TraceMethodStart();
            DetectedCustomOptaneRst detectedSoftware = null;

            try
            {
                // No Optane result is possible without an installed GUI version, even when a
                // driver version is known.
                if (installedGuiVersion != null)
                {
                    var installedVersion = (installedDriverVersion ?? installedGuiVersion);
                    if (installedDriverVersion != null)
                    {
                        // The driver version is used when CompareVersions returns -1 for it
                        // against the GUI version, otherwise the GUI version; the log labels the
                        // result Minimum. For example, driver 16.8.3 and GUI 16.8.5 give 16.8.3 if
                        // the compare returns -1.
                        installedVersion = DSAUtility.Common.CompareVersions(installedDriverVersion, installedGuiVersion) == -1 ? installedDriverVersion : installedGuiVersion;
                    }
                    DSAUtility.DsaUtility.Logging.TraceInformation($"Gui: {installedGuiVersion}, Driver: {installedDriverVersion}, Minimum: {installedVersion}", GetType());

                    // A null or non-numeric version gives 0, so a missing driver version never
                    // satisfies the 15, 16 or 17 tests.
                    var manifestMajorVersion = GetMajorVersion(manifestVersion);
                    var driverMajorVersion = GetMajorVersion(installedDriverVersion);
                    var guiMajorVersion = GetMajorVersion(installedGuiVersion);

                    if (manifestMajorVersion == 17 && driverMajorVersion == 17)
                    {
                        // This branch checks neither RAID nor capability.
                        detectedSoftware = new DetectedCustomOptaneRst()
                        {
                            RecordId = manifestRecordId,
                            LearnMoreRecordId = _optaneDcRecordId,
                            Version = installedVersion,
                            Type = "Optane"
                        };
                        detectedSoftware.MajorVersion = GetMajorVersion(detectedSoftware.Version);
                    }
                    else if (isRaid && isOptaneCapable && manifestMajorVersion == 16 && driverMajorVersion == 16)
                    {
                        // Only this branch asks for DISM to be run.
                        detectedSoftware = new DetectedCustomOptaneRst()
                        {
                            RecordId = manifestRecordId,
                            LearnMoreRecordId = _optaneDcRecordId,
                            Version = installedVersion,
                            Type = "Optane",
                            RunDism = true
                        };
                        detectedSoftware.MajorVersion = GetMajorVersion(detectedSoftware.Version);
                    }
                    else if (isOptaneCapable && manifestMajorVersion == 16 && driverMajorVersion == 15)
                    {
                        detectedSoftware = new DetectedCustomOptaneRst()
                        {
                            RecordId = manifestRecordId,
                            LearnMoreRecordId = _optaneDcRecordId,
                            Version = installedVersion,
                            Type = "Optane"
                        };
                        detectedSoftware.MajorVersion = GetMajorVersion(detectedSoftware.Version);
                    }
                    else if (isOptaneCapable && (manifestMajorVersion == driverMajorVersion || manifestMajorVersion == guiMajorVersion))
                    {
                        // MajorVersion comes from the chosen installed version, not from the
                        // manifest, and later drives replacement in AddOptaneRecord.
                        detectedSoftware = new DetectedCustomOptaneRst()
                        {
                            RecordId = manifestRecordId,
                            LearnMoreRecordId = _optaneDcRecordId,
                            Version = installedVersion,
                            Type = "Optane"
                        };
                        detectedSoftware.MajorVersion = GetMajorVersion(detectedSoftware.Version);
                    }
                }
            }
            catch (Exception ex)
            {
                DSAUtility.DsaUtility.Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd($"{detectedSoftware}");
            return detectedSoftware;
        }

        /// <summary>
        /// Mirrors the Optane record overload, but reads the RST GUID. Any exception is logged and
        /// yields null.
        /// </summary>
        internal DetectedCustomOptaneRst ProcessRstRecord(DSADownloadCenter.DownloadCenterRecord downloadRecord, DSADownloadCenter.Manifest manifest, DSADownloadCenter.ManifestComponent component, bool isOptaneCapable, List<Models.Device> devices)
        {
            TraceMethodStart();
            DetectedCustomOptaneRst detectedSoftware = null;

            try
            {
                var isRaid = IsRaid(devices);
                var guiVersion = DsaApp.VersionDetection.GetVersion(DSADownloadCenter.ManifestTypes.DetectionType.RegistryValue, _rstInstallGuid);
                Models.Device matchedDevice;
                var driverVersion = isRaid ? GetRaidDriverVersion(devices, out matchedDevice) : GetAhciDriverVersion(devices, out matchedDevice);
                var manifestRecordId = manifest.RecordId.GetValueOrDefault();
                var manifestVersion = component.Version ?? downloadRecord.Version;
                detectedSoftware = ProcessRstRecord(isRaid, isOptaneCapable, manifestRecordId, manifestVersion, guiVersion, driverVersion);
                if (detectedSoftware != null)
                {
                    detectedSoftware.MatchedDevice = matchedDevice;
                }
            }
            catch (Exception ex)
            {
                DSAUtility.DsaUtility.Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd($"{detectedSoftware}");
            return detectedSoftware;
        }

        /// <summary>
        /// Makes the RST decision in the same way as the Optane overload, but it has no major-17
        /// rule, and it accepts a driver version alone. Its last rule does not require Optane
        /// capability.
        /// </summary>
        public DetectedCustomOptaneRst ProcessRstRecord(
            bool isRaid,
            bool isOptaneCapable,
            int manifestRecordId,
            string manifestVersion,
            string installedGuiVersion,
            string installedDriverVersion)
        {
            TraceMethodStart();
            DetectedCustomOptaneRst detectedSoftware = null;

            try
            {
                // Either version is enough, unlike the Optane rule, which needs the GUI version.
                if (installedGuiVersion != null || installedDriverVersion != null)
                {
                    // With only one version known, that one is used. With both known, the same
                    // CompareVersions rule as for Optane chooses between them.
                    var installedVersion = installedGuiVersion ?? installedDriverVersion;
                    if (installedGuiVersion != null && installedDriverVersion != null)
                    {
                        installedVersion = DSAUtility.Common.CompareVersions(installedDriverVersion, installedGuiVersion) == -1 ? installedDriverVersion : installedGuiVersion;
                    }
                    DSAUtility.DsaUtility.Logging.TraceInformation($"Gui: {installedGuiVersion}, Driver: {installedDriverVersion}, Minimum: {installedVersion}", GetType());

                    var manifestMajorVersion = GetMajorVersion(manifestVersion);
                    var driverMajorVersion = GetMajorVersion(installedDriverVersion);
                    var guiMajorVersion = GetMajorVersion(installedGuiVersion);

                    // Like the Optane RAID rule, this is the only RST branch that sets RunDism.
                    if (isRaid && isOptaneCapable && manifestMajorVersion == 16 && driverMajorVersion == 16)
                    {
                        detectedSoftware = new DetectedCustomOptaneRst()
                        {
                            RecordId = manifestRecordId,
                            LearnMoreRecordId = _rstDcRecordId,
                            Version = installedVersion,
                            Type = "RST",
                            RunDism = true
                        };
                        detectedSoftware.MajorVersion = GetMajorVersion(detectedSoftware.Version);
                    }
                    else if (isOptaneCapable && manifestMajorVersion == 16 && driverMajorVersion == 15)
                    {
                        detectedSoftware = new DetectedCustomOptaneRst()
                        {
                            RecordId = manifestRecordId,
                            LearnMoreRecordId = _rstDcRecordId,
                            Version = installedVersion,
                            Type = "RST"
                        };
                        detectedSoftware.MajorVersion = GetMajorVersion(detectedSoftware.Version);
                    }
                    else if (manifestMajorVersion == driverMajorVersion || manifestMajorVersion == guiMajorVersion)
                    {
                        // This also matches when a major version is 0 on both sides, such as a
                        // null driver version and a manifest version whose first part is not
                        // numeric.
                        detectedSoftware = new DetectedCustomOptaneRst()
                        {
                            RecordId = manifestRecordId,
                            LearnMoreRecordId = _rstDcRecordId,
                            Version = installedVersion,
                            Type = "RST"
                        };
                        detectedSoftware.MajorVersion = GetMajorVersion(detectedSoftware.Version);
                    }
                }
            }
            catch (Exception ex)
            {
                DSAUtility.DsaUtility.Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd($"{detectedSoftware}");
            return detectedSoftware;
        }

        /// <summary>
        /// Returns false for null, or when the kept Optane result has a strictly higher major
        /// version. Otherwise it replaces or adds the Optane result and removes the RST one. For
        /// example, a kept major of 16 with a new major of 16 or 17 is replaced, while a kept 17
        /// with a new 16 stays.
        /// </summary>
        internal bool AddOptaneRecord(List<DetectedCustomOptaneRst> detectedSoftware, DetectedCustomOptaneRst optaneSoftware)
        {
            if (optaneSoftware == null)
            {
                return false;
            }

            var optaneRecord = detectedSoftware.Find(ds => ds.Type == "Optane");
            if (optaneRecord != null)
            {
                if (optaneRecord.MajorVersion > optaneSoftware.MajorVersion)
                {
                    return false;
                }

                detectedSoftware.Remove(optaneRecord);
                detectedSoftware.Add(optaneSoftware);
                // An accepted Optane result always displaces any RST result. Only the first RST
                // match is removed, and AddRstRecord keeps at most one.
                var rstDetectedCustomOptaneRst = detectedSoftware.Find(ds => ds.Type == "RST");
                if (rstDetectedCustomOptaneRst != null)
                {
                    detectedSoftware.Remove(rstDetectedCustomOptaneRst);
                }
                return true;
            }
            else
            {
                detectedSoftware.Add(optaneSoftware);
                var rstDetectedCustomOptaneRst = detectedSoftware.Find(ds => ds.Type == "RST");
                if (rstDetectedCustomOptaneRst != null)
                {
                    detectedSoftware.Remove(rstDetectedCustomOptaneRst);
                }
                return true;
            }
        }

        /// <summary>
        /// Keeps a single RST entry, and refuses it whenever an Optane entry exists. Replacement
        /// works like AddOptaneRecord: equal or higher majors replace, lower ones are rejected.
        /// </summary>
        internal bool AddRstRecord(List<DetectedCustomOptaneRst> detectedSoftware, DetectedCustomOptaneRst rstSoftware)
        {
            if (rstSoftware == null)
            {
                return false;
            }

            var optaneRecord = detectedSoftware.Find(ds => ds.Type == "Optane");
            if (optaneRecord != null)
            {
                return false;
            }

            var rstRecord = detectedSoftware.Find(ds => ds.Type == "RST");
            if (rstRecord != null)
            {
                // Equal majors count as newer, so the later result in processing order wins a tie.
                if (rstRecord.MajorVersion > rstSoftware.MajorVersion)
                {
                    return false;
                }

                detectedSoftware.Remove(rstRecord);
                detectedSoftware.Add(rstSoftware);
                return true;
            }
            else
            {
                detectedSoftware.Add(rstSoftware);
                return true;
            }
        }

        /// <summary>
        /// Parses the text before the first dot as an integer, so "16.8.3.1003" gives 16. Null, an
        /// empty string or a non-numeric first part gives 0.
        /// </summary>
        int GetMajorVersion(string version)
        {
            if (version != null)
            {
                var parts = version.Split('.');
                if (parts.Length > 0 && int.TryParse(parts[0], out var majorVersion))
                {
                    return majorVersion;
                }
            }

            return 0;
        }
    }
}
