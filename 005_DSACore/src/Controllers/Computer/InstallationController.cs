/*
 * Installs a download-center package through a separate service helper and then checks whether the
 * install took effect. InstallDriver passes the record id to InstallViaHelper, which follows a
 * chain of process ids (unelevated helper, elevated helper, installer) and waits on each in turn.
 * It then re-reads the installed version in a way chosen by the software type and compares it with
 * the target version. Driver lookups scan the WMI Win32_PnPSignedDriver class, first by exact
 * device id and then by a looser hardware id and class GUID match. The first hit becomes a Driver
 * unless its manufacturer is Microsoft.
 */
using DSACore.Models;
using DSADownloadCenter;
using DSAUtility;

using System;
using System.Globalization;
using System.Management;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// InstallationController
    /// </summary>
    internal class InstallationController : LoggingBaseClass
    {
        /// <summary>
        /// Returns true only when the post-install check finds the expected version. The out value
        /// is the InstalledVersion read before anything runs, so callers can report the change. The
        /// software object is updated in place (InstalledVersion, MatchedDriver,
        /// InstallationStatus), and a type with no case in the switch returns false.
        /// </summary>
        internal bool InstallDriver(Models.AvailableSoftware software, ulong sessionId, string downloadDirectory, out string versionBeforeInstall)
        {
            TraceMethodStart($"software: {software}, sessionId: {sessionId}", "InstallDriver");
            versionBeforeInstall = software.InstalledVersion;
            try
            {
                DsaUtility.Logging.TraceInformation("Version before installation: " + software.InstalledVersion, GetType(), string.Empty, "InstallDriver");
                // A helper failure marks the item Canceled and skips version detection entirely. A
                // successful helper run only means the processes finished, not that the install
                // succeeded.
                if (!InstallViaHelper(software.DownloadCenterRecord.RecordId, sessionId, downloadDirectory))
                {
                    software.InstallationStatus = InstallationStatus.Canceled;
                    TraceMethodEnd($"False: InstallViaHelper failed", "InstallDriver");
                    return false;
                }

                // Starts false, so any path that cannot detect a version reports failure.
                bool installationStatusGood = false;
                switch (software.Type)
                {
                    case AvailableSoftwareType.Bios:
                        var systemInfoController = new SystemInformationController();
                        var biosVersion = systemInfoController.GetIntelSystemBiosVersion();
                        // The "UNKNOWN" result means the BIOS version could not be read.
                        // InstalledVersion is then cleared rather than left at the pre-install
                        // value, and the result stays false.
                        if (biosVersion != "UNKNOWN")
                        {
                            software.InstalledVersion = biosVersion;
                            // Success requires the comparison to return exactly 0. Any other
                            // result counts as failure, whichever way the versions differ.
                            installationStatusGood = Common.CompareVersionsViaArray(software.ComparisonInstalledVersionArray, software.ComparisonVersionArray) == 0;
                        }
                        else
                        {
                            software.InstalledVersion = null;
                        }
                        break;
                    case AvailableSoftwareType.CustomOptaneRst:
                        // The exact device-id match is tried first. The hardware-id and class-GUID
                        // scan runs only when it yields null, which also happens when the exact
                        // match is a Microsoft driver.
                        var matchedDriver = GetDriverFromWmi(software.MatchedDevice.DeviceId) ?? GetDriverFromWmiOldMatch(software.DeviceHardwareId, software.MatchedDevice.ClassGuid);
                        var optaneRstDetectionController = new CustomOptaneAndRstDetectionController();
                        // matchedDriver may be null here, in which case a null version string is
                        // passed. A null detection result leaves InstalledVersion unchanged and
                        // the result false.
                        var optaneRstDetection = optaneRstDetectionController.DetectCustomRstOptane(software, software.IsOptaneCapable, matchedDriver?.Version.ToString());
                        if (optaneRstDetection != null)
                        {
                            software.InstalledVersion = optaneRstDetection.Version;
                            installationStatusGood = Common.CompareVersionsViaArray(software.ComparisonInstalledVersionArray, software.ComparisonVersionArray) == 0;
                        }
                        break;
                    case AvailableSoftwareType.Driver:
                        // InstalledVersion is not re-read in this case; only MatchedDriver is
                        // replaced. A null result (no non-Microsoft driver found) leaves the
                        // result false.
                        software.MatchedDriver = GetDriverFromWmi(software.MatchedDevice.DeviceId) ?? GetDriverFromWmiOldMatch(software.DeviceHardwareId, software.MatchedDevice.ClassGuid);
                        if (software.MatchedDriver != null)
                        {
                            //if already have a driver version, use that
                            if (!string.IsNullOrWhiteSpace(software.InstalledVersion))
                            {
                                installationStatusGood = Common.CompareVersionsViaArray(software.ComparisonInstalledVersionArray, software.ComparisonVersionArray) == 0;
                            }
                            //otherwise compare date
                            else
                            {
                                // Without a version string, success is decided by exact equality
                                // of the package file date and the driver's release date.
                                installationStatusGood = software.FileDate == software.MatchedDriver.ReleaseDate;
                            }
                        }
                        break;
                    case AvailableSoftwareType.Software:
                        // The version is detected from the component's own detection type and
                        // query rather than from WMI.
                        software.InstalledVersion = DsaApp.VersionDetection.GetVersion(software.Component.VersionDetectionType, software.Component.VersionDetectionQuery);
                        installationStatusGood = Common.CompareVersionsViaArray(software.ComparisonInstalledVersionArray, software.ComparisonVersionArray) == 0;
                        break;
                }
                DsaUtility.Logging.TraceInformation("Version after installation: " + (software.InstalledVersion ?? "unknown"), GetType(), string.Empty, "InstallDriver");
                TraceMethodEnd($"{installationStatusGood}", "InstallDriver");
                return installationStatusGood;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), string.Empty, "InstallDriver");
                // The error is logged and rethrown, so the caller still sees the exception and
                // InstallationStatus is not changed here.
                throw;
            }
        }

        /// <summary>
        /// Returns false if either of the first two waits yields -1. The installer's exit code is
        /// only logged and does not affect the result.
        /// </summary>
        private bool InstallViaHelper(int downloadCenterRecordId, ulong sessionId, string downloadDirectory)
        {
            var result = true;
            var serviceHelperProcessId = DsaApp.ServiceHelper.Install(sessionId, downloadCenterRecordId);
            // The value returned by this wait is used as the id of the helper relaunched with
            // elevation, and the same WaitForProcess call is then used to hop to the next process.
            var elevatedServiceHelperProcessId = ProcessController.GetInstance().WaitForProcess(serviceHelperProcessId);
            if (elevatedServiceHelperProcessId != -1)
            {
                DsaUtility.Logging.TraceInformation($"ServiceHelper restarted as admin. New ServiceHelper process id to watch: {elevatedServiceHelperProcessId}.",
                    GetType(), string.Empty, "InstallViaHelper");
                var installerProcessId = elevatedServiceHelperProcessId;
                var installerProcess = ProcessController.GetInstance().WaitForProcess(installerProcessId);
                if (installerProcess != -1)
                {
                    DsaUtility.Logging.TraceInformation($"ServiceHelper started installer. Installer process id to watch: {installerProcess}.",
                        GetType(), string.Empty, "InstallViaHelper");
                    // This time the returned value is logged as the installer's exit code.
                    var serviceHelperInstallerProcessExitCode = ProcessController.GetInstance().WaitForProcess(installerProcess);
                    DsaUtility.Logging.TraceInformation($"Installer process ({installerProcess}) exited with exit code = {serviceHelperInstallerProcessExitCode}",
                        GetType(), string.Empty, "InstallViaHelper");
                    // Child processes started by the installer are also waited on before moving
                    // on.
                    ProcessController.GetInstance().WaitForChildProcesses(installerProcess);
                }
                else
                {
                    DsaUtility.Logging.TraceError("Elevated ServiceHelper returned error", GetType(), string.Empty, "InstallViaHelper");
                    result = false;
                }
            }
            else
            {
                DsaUtility.Logging.TraceError("Unelevated ServiceHelper returned error", GetType(), string.Empty, "InstallViaHelper");
                result = false;
            }

            // Runs on both success and failure, waiting for processes tied to the download
            // directory before the result is returned.
            ProcessController.GetInstance().WaitForDirectoryProcesses(downloadDirectory);

            return result;
        }

        /// <summary>
        /// Scans signed-driver instances and stops at the first whose DeviceID equals deviceId,
        /// ignoring case. That first hit decides the outcome even when ProcessDriver turns it into
        /// null.
        /// </summary>
        private Driver GetDriverFromWmi(string deviceId)
        {
            TraceMethodStart("deviceId: " + deviceId, "GetDriverFromWmi");
            using (var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_PnPSignedDriver")))
            {
                foreach (ManagementObject wmiDriver in searcher.Get())
                {
                    if (IsWmiObjectMatch(wmiDriver, deviceId))
                    {
                        var result = ProcessDriver(wmiDriver, out var log);
                        TraceMethodEnd(log, "GetDriverFromWmi");
                        return result;
                    }
                }
            }
            TraceMethodEnd("Device not found", "GetDriverFromWmi");
            return null;
        }

        /// <summary>
        /// Same scan as GetDriverFromWmi but with the looser substring match. The first instance in
        /// WMI enumeration order that passes wins.
        /// </summary>
        private Driver GetDriverFromWmiOldMatch(string deviceHardwareId, string deviceClassGuid)
        {
            TraceMethodStart("deviceHardwareId: " + deviceHardwareId + ", deviceClassGuid: " + deviceClassGuid, "GetDriverFromWmiOldMatch");
            using (var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_PnPSignedDriver")))
            {
                foreach (ManagementObject wmiDriver in searcher.Get())
                {
                    if (IsWmiObjectMatch(wmiDriver, deviceHardwareId, deviceClassGuid))
                    {
                        var result = ProcessDriver(wmiDriver, out var log);
                        TraceMethodEnd(log, "GetDriverFromWmiOldMatch");
                        return result;
                    }
                }
            }
            TraceMethodEnd("Device not found", "GetDriverFromWmiOldMatch");
            return null;
        }

        private static bool IsWmiObjectMatch(ManagementObject wmiDriver, string deviceId)
        {
            return string.Equals(wmiDriver["DeviceID"]?.ToString(), deviceId, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Both tests are case-insensitive substring checks. An empty deviceHardwareId or
        /// deviceClassGuid matches every instance, because IndexOf of an empty string returns 0. A
        /// missing WMI property becomes an empty string, and a null search value throws from
        /// IndexOf.
        /// </summary>
        private static bool IsWmiObjectMatch(ManagementObject wmiDriver, string deviceHardwareId, string deviceClassGuid)
        {
            var driverHardwareId = wmiDriver["HardWareID"]?.ToString() ?? string.Empty;
            var driverClassGuid = wmiDriver["ClassGuid"]?.ToString() ?? string.Empty;
            return driverHardwareId.IndexOf(deviceHardwareId, StringComparison.InvariantCultureIgnoreCase) >= 0 && !(driverClassGuid.IndexOf(deviceClassGuid, StringComparison.InvariantCultureIgnoreCase) < 0);
        }

        /// <summary>
        /// Microsoft drivers come back as null, so they are never used as the match. The log text
        /// is filled in both cases for the caller's trace.
        /// </summary>
        private static Driver ProcessDriver(ManagementObject wmiDriver, out string log)
        {
            if (IsMicrosoft(wmiDriver))
            {
                log = "Microsoft driver found";
                return null;
            }
            var result = CreateDriverFromWmi(wmiDriver);
            log = $"Driver found: {result.Manufacturer} {result.Description} {result.ReleaseDate:MM/dd/yyyy} {result.Version} {result.InfFile}, Device Id {wmiDriver["DeviceID"]}";
            return result;
        }

        private static Driver CreateDriverFromWmi(ManagementObject wmiDriver)
        {
            var driver = new Driver();
            // WMI DriverDate is a CIM datetime string whose first eight characters are the date as
            // yyyyMMdd; the time and offset after them are ignored. A shorter or unparseable value
            // leaves ReleaseDate at its default.
            var driverDateText = wmiDriver["DriverDate"]?.ToString();
            if (driverDateText != null && driverDateText.Length >= 8 &&
                DateTime.TryParseExact(driverDateText.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var driverDate))
            {
                driver.ReleaseDate = driverDate;
            }
            driver.Manufacturer = wmiDriver["Manufacturer"]?.ToString();
            driver.Description = wmiDriver["Description"]?.ToString();
            var infName = wmiDriver["InfName"]?.ToString();
            if (infName != null)
            {
                // InfName is a bare file name, so it is combined with the Inf folder under the
                // Windows directory. If windir is not set, the bare name is kept.
                var winDir = Environment.GetEnvironmentVariable("windir");
                driver.InfFile = winDir != null ? System.IO.Path.Combine(winDir, "Inf", infName) : infName;
            }
            var driverVersion = wmiDriver["DriverVersion"]?.ToString();
            // new Version throws on text it cannot parse, such as a single number with no dot or
            // non-numeric parts. That exception propagates to InstallDriver, which logs and
            // rethrows it.
            driver.Version = !string.IsNullOrWhiteSpace(driverVersion) ? new Version(driverVersion) : null;
            return driver;
        }

        private static bool IsMicrosoft(ManagementObject wmiDriver)
        {
            // Exact, case-sensitive comparison; a null Manufacturer does not count as Microsoft.
            return wmiDriver["Manufacturer"]?.ToString() == "Microsoft";
        }
    }
}
