/*
 * Builds the list of drivers, BIOS and programs that apply to this computer and marks which of
 * them are updates. GetAvailableSoftware checks its injected collaborators and fetches the OS
 * descriptor. It then runs device and driver enumeration alongside the system-id lookup and
 * several record queries, and waits for all of them before matching. Driver matches pass through
 * PickDrivers, SelectCompatibleDrivers and DeduplicateDownloadCenterRecords. The BIOS,
 * detected-program and custom storage entries are then appended, and SetUpdateStatus,
 * SetGraphicsDependencies and PickDownloadRecordFile annotate every entry in that order. The
 * sorted result is logged, and update counts and scan markers are written to Settings.
 */
using DSACore;
using DSACore.Controllers.Computer;
using DSACore.Controllers.Flow;
using DSACore.Controllers.Network;
using DSACore.Interfaces;
using DSACore.Models;
using DSADownloadCenter;
using DSAUtility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DSACore.Controllers
{
    /// <summary>
    /// Callers assign the interface properties after construction. GetAvailableSoftware throws if
    /// any of the six interface properties is null, while WmiSearch is not checked and is only
    /// passed on to the storage detection controller. The other public methods work only on the
    /// lists passed to them.
    /// </summary>
    public class AvailableSoftwareController : LoggingBaseClass
    {
        #region Interfaces

        public IDevices Devices { get; set; }
        public IDrivers Drivers { get; set; }
        public IDownloadCenterOperatingSystem DownloadCenterOperatingSystem { get; set; }
        public ISettings Settings { get; set; }
        public IDownloadCenterRecord DownloadCenterRecord { get; set; }
        public ISystemInformation SystemInformation { get; set; }
        /// <summary>
        /// Not covered by the null checks in GetAvailableSoftware; whatever it holds is copied into
        /// the CustomOptaneAndRstDetectionController built there.
        /// </summary>
        public WmiSearchController WmiSearch { get; set; }

        #endregion Interfaces

        public AvailableSoftwareController()
        {
            // Settings is the only collaborator given a default. The helper instance that
            // GetAvailableSoftware creates relies on this default alone, and the methods it calls
            // there use only their arguments.
            Settings = DsaApp.Settings;
        }

        /// <summary>
        /// Gets the list of available software for this computer
        /// </summary>
        /// <param name="userLanguage">Current user language</param>
        /// <param name="userInitiated">true if DCA is scanning due to user-initiated action (versus scan on startup)</param>
        /// <returns></returns>
        public List<AvailableSoftware> GetAvailableSoftware(UserLanguage userLanguage, bool userInitiated, out DownloadCenterOperatingSystem dcOperatingSystem, out bool isIntelSystem)
        {
            // Each check below runs before any background work starts, so a missing collaborator
            // fails at once with a message naming the interface. Without them it would show up
            // later as a null reference inside a task. The checks throw a plain Exception, not
            // ArgumentNullException.
            TraceMethodStart($"{nameof(userInitiated)}: {userInitiated}, {nameof(userLanguage)}: {userLanguage}");
            if (Devices == null)
            {
                throw new Exception($"{nameof(IDevices)} not configured");
            }

            if (Drivers == null)
            {
                throw new Exception($"{nameof(IDrivers)} not configured");
            }

            if (DownloadCenterOperatingSystem == null)
            {
                throw new Exception($"{nameof(IDownloadCenterOperatingSystem)} not configured");
            }

            if (Settings == null)
            {
                throw new Exception($"{nameof(ISettings)} not configured");
            }

            if (DownloadCenterRecord == null)
            {
                throw new Exception($"{nameof(IDownloadCenterRecord)} not configured");
            }

            if (SystemInformation == null)
            {
                throw new Exception($"{nameof(ISystemInformation)} not configured");
            }

            // Declared outside the try so the catch block can still log the enumerated devices
            // when a later step fails. It stays null if enumeration never completed.
            List<Device> devices = null;
            try
            {
                // Converted once; every query closure below captures this same value.
                var supportedLanguage = DsaUtility.Localization.GetLanguageString(userLanguage);
                // A null OS is thrown inside the try, so it is logged and rethrown by the catch
                // like any other failure. On that path the out parameters need no value because
                // the method does not return normally.
                dcOperatingSystem = DownloadCenterOperatingSystem.GetDownloadCenterOs();
                if (dcOperatingSystem == null)
                {
                    throw new Exception("Operating System is not supported");
                }

                DsaUtility.Logging.TraceInformation($"Getting available software on {dcOperatingSystem.Name} ({dcOperatingSystem.Id}) with build {Common.DsaVersionString}", GetType(),
                    functionName: nameof(GetAvailableSoftware));

                // Check for an Intel system in parallel with other computer work
                var intelSystemId = 0;
                var taskIsIntelSystem = false;
                // This lookup is the only task waited on before the record queries are queued,
                // because the id decides which driver query runs and whether BIOS is queried at
                // all. The task writes plain locals, and they are read only after Wait() returns.
                // An exception here is not collected in taskErrors; it surfaces from Wait() as an
                // AggregateException and reaches the outer catch.
                var taskIsIntelSystemWait = System.Threading.Tasks.Task.Run(async () =>
                {
                    var iSystemId = await SystemInformation.GetIntelSystemId();
                    if (iSystemId != null)
                    {
                        intelSystemId = (int)iSystemId;
                        taskIsIntelSystem = true;
                    }
                });

                // Several tasks may add errors at the same time, so a concurrent collection is
                // used. A ConcurrentBag has no defined order, so the entry taken later as "the
                // first" need not be the earliest failure.
                var taskErrors = new ConcurrentBag<Tuple<string, Exception>>();
                var taskList = new List<Task>();
                // Devices are fetched before drivers because GetDrivers takes the device list.
                // Queuing this task before waiting on the id lookup lets the two overlap.
                // Exceptions are caught into taskErrors, so the task itself completes normally and
                // WaitAll does not throw for it.
                taskList.Add(Task.Run(async () =>
                {
                    try
                    {
                        devices = await Devices.GetDevices();
                        await Drivers.GetDrivers(devices);
                    }
                    catch (Exception ex)
                    {
                        taskErrors.Add(new Tuple<string, Exception>("Error getting devices/drivers", ex));
                    }
                }));

                // Once this returns, intelSystemId and taskIsIntelSystem hold their final values.
                // intelSystemId stays 0 when the lookup returned null.
                taskIsIntelSystemWait.Wait();
                isIntelSystem = taskIsIntelSystem; // Assign back to out parameter

                // Run tasks that require the intelSystemId
                List<DownloadCenterRecord> driverDownloadRecords = null;
                List<DownloadCenterRecord> programDownloadRecords = null;
                List<DownloadCenterRecord> optaneRstDownloadRecords = null;
                DownloadCenterRecord biosDownloadRecord = null;

                // Copy values local to use in closures
                var dcOs = dcOperatingSystem;

                // With a system id, drivers are filtered by that id and a separate BIOS query is
                // added. Without one, the id-less GetDrivers overload runs and biosDownloadRecord
                // stays null, which skips every BIOS step below.
                if (isIntelSystem)
                {
                    // Intel systems get only drivers/bios from manifests
                    taskList.Add(Task.Run(async () =>
                    {
                        try
                        {
                            // Each query task writes only its own captured variable, so no two
                            // tasks share a write target. The variables are read only after
                            // WaitAll.
                            driverDownloadRecords = await DownloadCenterRecord.GetDrivers(dcOs.Id, intelSystemId, supportedLanguage, Settings);
                        }
                        catch (Exception ex)
                        {
                            taskErrors.Add(new Tuple<string, Exception>($"Error getting DC driver records for OS {dcOs.Id}, System Id {intelSystemId}, Language {supportedLanguage}", ex));
                        }
                    }));

                    // BIOS requires a separate query with different filters
                    taskList.Add(Task.Run(async () =>
                    {
                        try
                        {
                            biosDownloadRecord = await DownloadCenterRecord.GetBios(dcOs.Id, intelSystemId, supportedLanguage, Settings);
                        }
                        catch (Exception ex)
                        {
                            taskErrors.Add(new Tuple<string, Exception>($"Error getting DC bios records for OS {dcOs.Id}, System Id {intelSystemId}, Language {supportedLanguage}", ex));
                        }
                    }));
                }
                else
                {
                    // Non-Intel machines
                    taskList.Add(Task.Run(async () =>
                    {
                        try
                        {
                            // Same driver query without the system-id filter; the result feeds the
                            // same matching path as the filtered query.
                            driverDownloadRecords = await DownloadCenterRecord.GetDrivers(dcOs.Id, supportedLanguage, Settings);
                        }
                        catch (Exception ex)
                        {
                            taskErrors.Add(new Tuple<string, Exception>($"Error getting DC driver records for OS {dcOs.Id}, Language {supportedLanguage}", ex));
                        }
                    }));
                }

                // Intel and non-intel machines
                taskList.Add(Task.Run(async () =>
                {
                    try
                    {
                        // Runs on every system. The program records are later passed both to
                        // software detection and to the manifest lookup that turns detections into
                        // entries.
                        programDownloadRecords = await DownloadCenterRecord.GetPrograms(dcOs.Id, supportedLanguage, Settings);
                    }
                    catch (Exception ex)
                    {
                        taskErrors.Add(new Tuple<string, Exception>($"Error getting DC program records for OS {dcOs.Id}, Language {supportedLanguage}", ex));
                    }
                }));

                taskList.Add(Task.Run(async () =>
                {
                    try
                    {
                        // Query and process Optane/RST custom software
                        optaneRstDownloadRecords = await DownloadCenterRecord.GetOptaneRst(dcOs.Id, supportedLanguage, Settings);
                    }
                    catch (Exception ex)
                    {
                        taskErrors.Add(new Tuple<string, Exception>($"Error getting DC custom Optane/RST records for OS {dcOs.Id}, Language {supportedLanguage}", ex));
                    }
                }));

                // Block for the rest of the DC queries
                Task.WaitAll(taskList.ToArray());

                // If there were errors in the task wait, handle them now before marching on because we'll get null refs
                if (!taskErrors.IsEmpty)
                {
                    // Throw the first
                    throw new Exception(taskErrors.First().Item1, taskErrors.First().Item2);
                }

                // Log the matched Intel records
                if (isIntelSystem)
                {
                    // Reached only when taskErrors was empty, so the driver query task finished
                    // without an exception.
                    DsaUtility.Logging.TraceInformation($"Found {driverDownloadRecords.Count} DC driver records for Intel system ({intelSystemId})", GetType(),
                                    functionName: nameof(GetAvailableSoftware));
                    foreach (var driverRecord in driverDownloadRecords)
                    {
                        DsaUtility.Logging.TraceInformation($"{driverRecord.Name} ({driverRecord.RecordId}) {driverRecord.ReleaseDate} {driverRecord.Version}", GetType(),
                                    functionName: nameof(GetAvailableSoftware));
                    }

                    if (biosDownloadRecord != null)
                    {
                        DsaUtility.Logging.TraceInformation($"BIOS: {biosDownloadRecord.Name} ({biosDownloadRecord.RecordId}) {biosDownloadRecord.ReleaseDate} {biosDownloadRecord.Version}", GetType(),
                                    functionName: nameof(GetAvailableSoftware));
                    }
                }

                // A fresh instance whose interface properties are unset apart from the Settings
                // default. Every method called on it here works only on its arguments.
                var availableSoftwareController = new AvailableSoftwareController();
                // Yields at most one entry per device: the newest matching record. Each entry is
                // typed Driver, and its DownloadCenterRecord is filled in by
                // FindMatchingDownloadCenterRecord.
                var availableSoftwareForThisComputer = availableSoftwareController.MatchDownloadCenterRecordsToDevices(devices, driverDownloadRecords);
                // Must run before deduplication and SetUpdateStatus, because both read the
                // MatchedDriver it assigns.
                PickDrivers(availableSoftwareForThisComputer);

                // Drop anything that's not actually compatible. This technically is a version of FilterManifestHardwareSignatures
                availableSoftwareForThisComputer = SelectCompatibleDrivers(availableSoftwareForThisComputer, devices);

                // There may have been multiple "hits" matching one of the devices, 
                // so pick the most recent one for each device
                availableSoftwareForThisComputer = DeduplicateDownloadCenterRecords(availableSoftwareForThisComputer);

                // Add the BIOS record
                if (isIntelSystem && biosDownloadRecord != null)
                {
                    // Added after the compatibility filter and deduplication, so the BIOS entry is
                    // never dropped by either. It is still annotated by the update, graphics and
                    // file steps below.
                    availableSoftwareForThisComputer.Add(availableSoftwareController.CreateBiosAvailableSoftware(biosDownloadRecord, SystemInformation));
                }

                // Auto detect installed software
                var softwareForThisComputer = DsaApp.SoftwareDetection.DetectSoftware(programDownloadRecords);

                // Detect any Intel software and process it
                foreach (var availableSoftwareUpdate in FindIntelSoftwareOnThisComputerByManifest(softwareForThisComputer, programDownloadRecords))
                {
                    // Make sure we don't have duplicates - 
                    // this can happen if we have multiple components referring to the same record
                    if (!availableSoftwareForThisComputer.Exists(au => au.RecordId == availableSoftwareUpdate.RecordId))
                    {
                        // FindIntelSoftwareOnThisComputerByManifest leaves Type unset, so it is
                        // assigned here, and only on entries that pass the RecordId check. If one
                        // record has two components, the first component's entry is kept and the
                        // second is skipped.
                        availableSoftwareUpdate.Type = AvailableSoftwareType.Software;
                        availableSoftwareForThisComputer.Add(availableSoftwareUpdate);
                    }
                }

                // The only consumer of WmiSearch in this class.
                var optaneRstController = new CustomOptaneAndRstDetectionController
                {
                    WmiSearch = WmiSearch,
                };

                // Computed once. The same value drives detection and is stored on every custom
                // storage entry that gets added.
                var optaneCapable = optaneRstController.IsOptaneCapable(devices);
                var optaneSoftwareForThisComputer = optaneRstController.DetectCustomRstOptane(optaneRstDownloadRecords, optaneCapable, devices);
                foreach (var availableSoftwareUpdate in FindIntelCustomOptaneRstSoftwareOnThisComputerByManifest(optaneSoftwareForThisComputer, optaneRstDownloadRecords))
                {
                    // Make sure we don't have duplicates - 
                    // this can happen if we have multiple components referring to the same record
                    if (!availableSoftwareForThisComputer.Exists(au => au.RecordId == availableSoftwareUpdate.RecordId))
                    {
                        availableSoftwareUpdate.Type = AvailableSoftwareType.CustomOptaneRst;
                        // Stored per entry so later consumers can read the capability without
                        // repeating the device scan.
                        availableSoftwareUpdate.IsOptaneCapable = optaneCapable;
                        availableSoftwareForThisComputer.Add(availableSoftwareUpdate);
                    }
                }

                // Mark whether each record represents an update
                availableSoftwareController.SetUpdateStatus(availableSoftwareForThisComputer);

                // If there are two or more graphics updates available
                // and the Intel one is allowed, block the updates for the other GPUs
                availableSoftwareController.SetGraphicsDependencies(availableSoftwareForThisComputer);

                // Pick a single installable file for each record
                availableSoftwareController.PickDownloadRecordFile(availableSoftwareForThisComputer);

                // Sort so we return them in consistent order by Category (BIOS > Driver > Software)
                var sortedAvailableSoftware = availableSoftwareForThisComputer.OrderBy(o => o.Category).ToList();

                // Iterates the unsorted list, so log lines appear in insertion order rather than
                // the category order that is returned.
                DsaUtility.Logging.TraceInformation($"Found {availableSoftwareForThisComputer.Count} records that apply to this computer", GetType(),
                    functionName: nameof(GetAvailableSoftware));
                foreach (var availableSoftware in availableSoftwareForThisComputer)
                {
                    // File?.Url is used because PickDownloadRecordFile leaves File null for a
                    // record with no files.
                    DsaUtility.Logging.TraceInformation($"{availableSoftware.DownloadCenterRecord.Name} ({availableSoftware.DownloadCenterRecord.RecordId}) " +
                                       $"{availableSoftware.FileDate} " +
                                       $"{availableSoftware.Version} ({availableSoftware.DisplayVersion}) " +
                                       $"{availableSoftware.InstalledVersion} ({availableSoftware.DisplayInstalledVersion}) " +
                                       $"{availableSoftware.File?.Url} " +
                                       $"{(availableSoftware.IsUpdate ? "selected" : "NOT selected")}", GetType(),
                                       functionName: nameof(GetAvailableSoftware));
                }

                // Writing detection data is best effort: a failure is traced as a warning and the
                // scan result is still returned.
                try
                {
                    var dcaIntegrationController = new DcaIntegrationController();
                    dcaIntegrationController.LogDetectionData(sortedAvailableSoftware, "appdata-iduu.xml");
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceWarning("LogDetectionData failed", ex, GetType(),
                    functionName: nameof(GetAvailableSoftware));
                }

                // Fire and forget. The task is never awaited, so an exception inside it does not
                // reach this method.
                Task.Run(() =>
                {
                    // Don't wait for this to finish
                    DeviceController.LogDevices(devices);
                });

                // Persist the number of available updates for te start page (and other scenarios)
                Settings.SetNumberUpdatesAvailable(sortedAvailableSoftware.Count(dr => dr.IsUpdate && dr.UpdateAllowed));

                // Mark that we've scanned for update with the user or in the background
                Settings.SetUserInitiatedScan(userInitiated);

                // Stored in UTC so comparisons with this timestamp do not depend on the local time
                // zone.
                Settings.SetAutoCheckScanLastScan(DateTime.UtcNow);

                return sortedAvailableSoftware;
            }
            catch (Exception ex)
            {
                // Logs and rethrows with throw;, which keeps the original stack trace. Devices are
                // logged synchronously here, and only if enumeration completed before the failure.
                DsaUtility.Logging.TraceError("DetectDriversAndSoftware exception", ex, GetType(),
                    functionName: nameof(GetAvailableSoftware));
                if (devices != null)
                {
                    DeviceController.LogDevices(devices);
                }
                throw;
            }
        }

        /// <summary>
        /// Determine whether each record represents an update over what is currently installed on the system. 
        /// For example, if an ME driver of version 12.0.0.5123 is installed and the ME driver from Download Center
        /// is version 11.6.0.1112, the Download Center driver does not represent an update (it is older than what
        /// is currently installed).
        /// </summary>
        /// <param name="availableSoftware"></param>
        public void SetUpdateStatus(List<AvailableSoftware> availableSoftware)
        {
            // This method only ever sets IsUpdate to true. An entry that does not qualify keeps
            // its current value. A Type outside the four cases passes through unchanged. A
            // comparison result below zero means the installed version is older than the available
            // one.
            TraceMethodStart($"{nameof(availableSoftware)}.Count: {availableSoftware.Count}");

            var updateCount = 0;
            foreach (var availableUpdate in availableSoftware)
            {
                switch (availableUpdate.Type)
                {
                    case AvailableSoftwareType.Bios:
                        // CreateBiosAvailableSoftware leaves InstalledVersion null when the
                        // reported BIOS version is the "UNKNOWN" sentinel, so a BIOS of unknown
                        // version is always offered.
                        if (availableUpdate.InstalledVersion == null)
                        {
                            // Couldn't detemint the version. Assume it's later.
                            availableUpdate.IsUpdate = true;
                            DsaUtility.Logging.TraceInformation($"Marking {availableUpdate} as update. Couldn't determine installed version.", GetType(),
                                functionName: nameof(SetUpdateStatus));
                            updateCount++;
                        }
                        else if (Common.CompareVersionsViaArray(availableUpdate.ComparisonInstalledVersionArray, availableUpdate.ComparisonVersionArray) < 0)
                        {
                            availableUpdate.IsUpdate = true;
                            DsaUtility.Logging.TraceInformation($"Marking {availableUpdate} as update. {availableUpdate.Version} > {availableUpdate.InstalledVersion}", GetType(),
                                functionName: nameof(SetUpdateStatus));
                            updateCount++;
                        }
                        break;

                    case AvailableSoftwareType.CustomOptaneRst:
                        // No null check on InstalledVersion here, unlike the BIOS and driver
                        // branches; the version arrays are compared directly.
                        if (Common.CompareVersionsViaArray(availableUpdate.ComparisonInstalledVersionArray, availableUpdate.ComparisonVersionArray) < 0)
                        {
                            availableUpdate.IsUpdate = true;
                            DsaUtility.Logging.TraceInformation($"Marking {availableUpdate} as update. {availableUpdate.Version} > {availableUpdate.InstalledVersion}", GetType(),
                                functionName: nameof(SetUpdateStatus));
                            updateCount++;
                        }
                        break;

                    case AvailableSoftwareType.Driver:
                        // Drivers are checked in three ways. With no matched driver, the entry is
                        // an update. With installed version text, versions are compared. Otherwise
                        // dates are compared. The date path needs MatchedDriver, which the first
                        // check guarantees is non-null.
                        if (availableUpdate.MatchedDriver == null)
                        {
                            // We don't have a matched device attached to this record,
                            // which means there is no corresponding device on this machine.
                            // This includes cases where we don't detect a driver even though the device exists.
                            availableUpdate.IsUpdate = true;
                            DsaUtility.Logging.TraceInformation($"Marking {availableUpdate} as update. Driver not installed.", GetType(),
                                functionName: nameof(SetUpdateStatus));
                            updateCount++;
                        }
                        else if (!String.IsNullOrWhiteSpace(availableUpdate.InstalledVersion))
                        {
                            // Check version
                            if (Common.CompareVersionsViaArray(availableUpdate.ComparisonInstalledVersionArray, availableUpdate.ComparisonVersionArray) < 0)
                            {
                                availableUpdate.IsUpdate = true;
                                DsaUtility.Logging.TraceInformation($"Marking {availableUpdate} as update. {availableUpdate.Version} > {availableUpdate.InstalledVersion}", GetType(),
                                    functionName: nameof(SetUpdateStatus));
                                updateCount++;
                            }
                        }
                        else
                        {
                            // Check date
                            DsaUtility.Logging.TraceInformation($"Comparing availableUpdate.FileDate {availableUpdate.FileDate} vs availableUpdate.MatchedDriver.ReleaseDate {availableUpdate.MatchedDriver.ReleaseDate}", GetType(),
                                    functionName: nameof(SetUpdateStatus));
                            // Strictly later is required: a file dated the same day as the
                            // installed driver's release is not an update.
                            if (availableUpdate.FileDate > availableUpdate.MatchedDriver.ReleaseDate)
                            {
                                availableUpdate.IsUpdate = true;
                                DsaUtility.Logging.TraceInformation($"Marking {availableUpdate} as update. {availableUpdate.FileDate} > {availableUpdate.MatchedDriver.ReleaseDate}", GetType(),
                                    functionName: nameof(SetUpdateStatus));
                                updateCount++;
                            }
                        }
                        break;

                    case AvailableSoftwareType.Software:
                        if (Common.CompareVersionsViaArray(availableUpdate.ComparisonInstalledVersionArray, availableUpdate.ComparisonVersionArray) < 0)
                        {
                            availableUpdate.IsUpdate = true;
                            DsaUtility.Logging.TraceInformation($"Marking {availableUpdate} as update. {availableUpdate.Version} > {availableUpdate.InstalledVersion}", GetType(),
                                functionName: nameof(SetUpdateStatus));
                            updateCount++;
                        }
                        break;
                }
            }

            TraceMethodEnd($"Marked {updateCount} records as updates");
        }

        /// <summary>
        /// If there are two or more GPU updates AND the Intel iGPU update is allowed,
        /// block the updates for the other GPUs.
        /// </summary>
        /// <param name="availableSoftware"></param>
        public void SetGraphicsDependencies(List<AvailableSoftware> availableSoftware)
        {
            // Looks only at entries already marked IsUpdate, so this must run after
            // SetUpdateStatus.
            if (availableSoftware == null)
            {
                throw new ArgumentNullException(nameof(availableSoftware));
            }

            var gpuUpdates = availableSoftware.Where(s => s.ComponentType == DSADownloadCenter.ManifestTypes.ComponentType.Graphics && s.IsUpdate).ToList();
            // With zero or one graphics update there is nothing to arbitrate, and nothing is
            // blocked.
            if (gpuUpdates.Count < 2) {
                return;
            }

            var updateAllowed = false;
            // Only the first graphics update whose device name contains the substring decides. If
            // none contains it, updateAllowed stays false and nothing is blocked. The Contains
            // check is case-sensitive.
            foreach (var gpuUpdate in gpuUpdates)
            {
                if (gpuUpdate.MatchedDevice.Name.Contains("Intel"))
                {
                    updateAllowed = gpuUpdate.UpdateAllowed;
                    break;
                }
            }

            if (!updateAllowed)
            {
                return;
            }

            // Every other graphics update is blocked, meaning those whose device name lacks the
            // substring. The matching entries keep their state. Example: three graphics updates,
            // one matching and allowed, gives two blocked entries.
            foreach (var nonIntelGpuUpdate in gpuUpdates)
            {
                if (!nonIntelGpuUpdate.MatchedDevice.Name.Contains("Intel"))
                {
                    nonIntelGpuUpdate.IsBlockedByDependency = true;
                }
            }
        }

        /// <summary>
        /// Sets the PreviouslyDownloaded flag when an installer is already in the downloads directory
        /// </summary>
        /// <param name="availableSoftware"></param>
        /// <param name="downloadDirectory"></param>
        public void SetPreviouslyDownloadedState(List<AvailableSoftware> availableSoftware, string downloadDirectory)
        {
            // Only entries already marked IsUpdate are checked. The flag is set but never cleared,
            // so it accumulates across calls.
            TraceMethodStart($"{nameof(availableSoftware)}: {availableSoftware}");
            var flowController = new DownloadFlowController();

            var availableUpdates = availableSoftware.Where(au => au.IsUpdate);
            foreach (var availableUpdate in availableUpdates)
            {
                if (flowController.IsUpdateAlreadyDownloaded(availableUpdate, downloadDirectory))
                {
                    availableUpdate.PreviouslyDownloaded = true;
                    DsaUtility.Logging.TraceInformation($"Marking {availableUpdate} as previously downloaded", GetType(),
                        functionName: nameof(SetPreviouslyDownloadedState));
                }
            }
            TraceMethodEnd(functionName: nameof(SetPreviouslyDownloadedState));
        }

        /// <summary>
        /// Create an AvailableSoftware update for BIOS
        /// </summary>
        /// <param name="biosDownloadRecord"></param>
        /// <param name="systemInformation"></param>
        /// <returns></returns>
        private AvailableSoftware CreateBiosAvailableSoftware(
            DownloadCenterRecord biosDownloadRecord,
            ISystemInformation systemInformation)
        {
            var availableSoftware = new AvailableSoftware();

            // The record was selected by its Bios components (DownloadCenterRecordController.SelectBios).
            var biosManifest = biosDownloadRecord.Manifest.Components.First(x => x.Type == DSADownloadCenter.ManifestTypes.ComponentType.Bios);

            // No enumerated device stands for the BIOS, so a synthetic one named "BIOS" fills
            // MatchedDevice for logging and for consumers that read the device name.
            var biosDevice = new Device { Name = "BIOS" };

            availableSoftware.MatchedDevice = biosDevice;
            availableSoftware.DownloadCenterRecord = biosDownloadRecord;
            availableSoftware.Component = biosManifest;
            // This Type sends the entry to the BIOS branch of SetUpdateStatus, where a null
            // InstalledVersion counts as an update.
            availableSoftware.Type = AvailableSoftwareType.Bios;

            // Determine the installed version of BIOS on this system
            var installedBiosVersion = systemInformation.GetIntelSystemBiosVersion();
            // Leaving InstalledVersion null for the "UNKNOWN" sentinel is what makes
            // SetUpdateStatus mark the BIOS as an update.
            if (installedBiosVersion != "UNKNOWN")
            {
                DsaUtility.Logging.TraceInformation($"Setting software {availableSoftware.RecordId} InstalledVersion to {installedBiosVersion}", GetType(),
                    functionName: nameof(CreateBiosAvailableSoftware));
                availableSoftware.InstalledVersion = installedBiosVersion;
            }

            DsaUtility.Logging.TraceInformation($"Added BIOS ({availableSoftware}) to list of updates applicable to this computer", GetType(),
                functionName: nameof(CreateBiosAvailableSoftware));

            return availableSoftware;
        }

        /// <summary>
        /// Pick a single file from a download record that represents an installable.
        /// </summary>
        /// <param name="availableSoftware"></param>
        public void PickDownloadRecordFile(List<AvailableSoftware> availableSoftware)
        {
            // Ranks are Other below executable below zip. A later file replaces the current one
            // when it ranks the same or higher. An Other file is replaced by anything. Example:
            // [a.exe, b.zip, c.exe] picks a, then b replaces it, and c cannot replace a zip, so b
            // is chosen. A File already set before the call competes in the same way. A record
            // with no files leaves File null.
            foreach (var availableUpdate in availableSoftware)
            {
                foreach (var file in availableUpdate.DownloadCenterRecord.Files)
                {
                    if (availableUpdate.File == null)
                    {
                        availableUpdate.File = file;
                        continue;
                    }

                    var existingFileExtension = availableUpdate.File.FileExtension;
                    var candidateFileExtension = file.FileExtension;

                    bool replace = false;

                    // An existing extension outside these three values is never replaced, whatever
                    // files follow.
                    if (existingFileExtension == DownloadCenterFile.FileExtensionType.Other)
                    {
                        // Replace an other file with anything
                        replace = true;
                    }
                    else if (existingFileExtension == DownloadCenterFile.FileExtensionType.ExecutableInstaller)
                    {
                        // Replace an exe with a zip/exe
                        if (candidateFileExtension == DownloadCenterFile.FileExtensionType.ExecutableInstaller ||
                            candidateFileExtension == DownloadCenterFile.FileExtensionType.ZipArchive)
                        {
                            replace = true;
                        }
                    }
                    else if (existingFileExtension == DownloadCenterFile.FileExtensionType.ZipArchive)
                    {
                        // Replace a zip only with another zip
                        if (candidateFileExtension == DownloadCenterFile.FileExtensionType.ZipArchive)
                        {
                            replace = true;
                        }
                    }

                    if (replace)
                    {
                        availableUpdate.File = file;
                    }
                }
            }
        }

        /// <summary>
        /// First throws InvalidOperationException if a detected RecordId has no matching record.
        /// Each component of the record produces its own entry, and all of them share the record
        /// and the detected version. Type is left unset for the caller to assign.
        /// </summary>
        private List<AvailableSoftware> FindIntelSoftwareOnThisComputerByManifest(
            IReadOnlyCollection<DetectedSoftware> detectedSoftware,
            IReadOnlyCollection<DownloadCenterRecord> downloadRecords)
        {
            TraceMethodStart($"Processing {detectedSoftware.Count} software records");

            var applicableAvailableSoftware = new List<AvailableSoftware>();

            foreach (var software in detectedSoftware)
            {
                // Get the download center software record for the software (component)
                var downloadRecord = downloadRecords.First(dr => dr.RecordId == software.RecordId);

                // Iterate components. Some software downloads have more than one component. For example both RST and Optane
                foreach (var component in downloadRecord.Manifest.Components)
                {
                    var availableSoftware = new AvailableSoftware
                    {
                        DownloadCenterRecord = downloadRecord,
                        Component = component,
                        InstalledVersion = software.Version,
                        MatchedDevice = new Device { Name = downloadRecord.Name }
                    };

                    applicableAvailableSoftware.Add(availableSoftware);
                    DsaUtility.Logging.TraceInformation($"Added software ({availableSoftware}) to list of software for this computer", GetType(),
                        functionName: nameof(FindIntelSoftwareOnThisComputerByManifest));
                }
            }

            TraceMethodEnd($"Found {applicableAvailableSoftware.Count} updates for this computer");

            return applicableAvailableSoftware;
        }

        /// <summary>
        /// Same shape as FindIntelSoftwareOnThisComputerByManifest. It also carries RunDism and
        /// LearnMoreRecordId. It prefers the device that detection reported and falls back to a
        /// synthetic device named after the record.
        /// </summary>
        private List<AvailableSoftware> FindIntelCustomOptaneRstSoftwareOnThisComputerByManifest(
            IReadOnlyCollection<DetectedCustomOptaneRst> detectedSoftware,
            IReadOnlyCollection<DownloadCenterRecord> downloadRecords)
        {
            TraceMethodStart($"Processing {detectedSoftware.Count} software records");

            var applicableAvailableSoftware = new List<AvailableSoftware>();

            foreach (var software in detectedSoftware)
            {
                // Get the download center software record for the software (component)
                var downloadRecord = downloadRecords.First(dr => dr.RecordId == software.RecordId);

                // Custom RST/Optane software have only one component
                foreach (var component in downloadRecord.Manifest.Components)
                {
                    var availableSoftware = new AvailableSoftware
                    {
                        DownloadCenterRecord = downloadRecord,
                        Component = component,
                        InstalledVersion = software.Version,
                        MatchedDevice = software.MatchedDevice ?? new Device { Name = downloadRecord.Name },
                        RunDism = software.RunDism,
                        LearnMoreRecordId = software.LearnMoreRecordId,
                    };

                    applicableAvailableSoftware.Add(availableSoftware);
                    DsaUtility.Logging.TraceInformation($"Added software ({availableSoftware}) to list of software for this computer", GetType(),
                        functionName: nameof(FindIntelCustomOptaneRstSoftwareOnThisComputerByManifest));
                }
            }

            TraceMethodEnd($"Found {applicableAvailableSoftware.Count} updates for this computer");

            return applicableAvailableSoftware;
        }

        /// <summary>
        /// Match detected devices (such as drivers) to available downloads from Download Center
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="driverDownloadCenterRecords"></param>
        /// <returns></returns>
        private List<AvailableSoftware> MatchDownloadCenterRecordsToDevices(
            IReadOnlyCollection<Device> devices,
            IReadOnlyCollection<DownloadCenterRecord> driverDownloadCenterRecords)
        {
            // Devices with no matching record are skipped, so the result can be shorter than the
            // device list, and it never holds two entries for one device.
            TraceMethodStart($"{nameof(driverDownloadCenterRecords)}.Count: {driverDownloadCenterRecords.Count}, {nameof(devices)}.Count: {devices.Count}");

            var availableSoftwareForThisComputer = new List<AvailableSoftware>();

            foreach (var device in devices)
            {
                var availableSoftware = FindMatchingDownloadCenterRecord(device, driverDownloadCenterRecords);
                if (availableSoftware != null)
                {
                    availableSoftwareForThisComputer.Add(availableSoftware);
                }
            }

            TraceMethodEnd($"Found {availableSoftwareForThisComputer.Count} matching {nameof(driverDownloadCenterRecords)}");

            return availableSoftwareForThisComputer;
        }

        /// <summary>
        /// The optional delegate replaces the per-record component matcher; null selects
        /// FindMatchingComponent. Every record is scanned, and the newest matching record wins.
        /// </summary>
        public AvailableSoftware FindMatchingDownloadCenterRecord(
            Device device,
            IReadOnlyCollection<DownloadCenterRecord> driverDownloadCenterRecords,
            Func<Device, IReadOnlyCollection<ManifestComponent>, AvailableSoftware> findMatchingComponent = null)
        {
            if (findMatchingComponent == null)
            {
                findMatchingComponent = FindMatchingComponent;
            }

            AvailableSoftware availableSoftware = null;

            foreach (var driverDownloadCenterRecord in driverDownloadCenterRecords)
            {
                var candidateAvailableSoftware = findMatchingComponent(device, driverDownloadCenterRecord.Manifest.Components);
                if (candidateAvailableSoftware != null)
                {
                    candidateAvailableSoftware.DownloadCenterRecord = driverDownloadCenterRecord;
                    DsaUtility.Logging.TraceInformation($"Device {device.DeviceId} matches {candidateAvailableSoftware}", GetType(),
                        functionName: nameof(FindMatchingDownloadCenterRecord));
                    // A candidate is skipped only when it is strictly older than the current
                    // choice. Example: records A, B and C all match, A is older than B, and C has
                    // B's release date. B replaces A, then C replaces B, because equal dates let
                    // the later record win.
                    if (availableSoftware != null)
                    {
                        // DC-102: Don't alow an older record to replace a new one if two are found
                        // Happens due to HWID regex matching
                        // This can happen because there are multiple DC manifests matching a device. Choose the newest.
                        if (availableSoftware.DownloadCenterRecord.ReleaseDate > candidateAvailableSoftware.DownloadCenterRecord.ReleaseDate)
                        {
                            DsaUtility.Logging.TraceInformation($"Skipping {candidateAvailableSoftware} because it is older than {availableSoftware}", GetType(),
                                functionName: nameof(FindMatchingDownloadCenterRecord));
                            continue;
                        }
                        else
                        {
                            DsaUtility.Logging.TraceInformation($"Choosing {candidateAvailableSoftware} because it is newer than {availableSoftware}", GetType(),
                                functionName: nameof(FindMatchingDownloadCenterRecord));
                        }

                    }
                    availableSoftware = candidateAvailableSoftware;
                }
            }

            return availableSoftware;
        }

        /// <summary>
        /// The first component whose hardware signatures match decides, and later components of the
        /// same record are ignored. DownloadCenterRecord is left unset because the caller assigns
        /// it.
        /// </summary>
        private AvailableSoftware FindMatchingComponent(Device device, IReadOnlyCollection<ManifestComponent> components)
        {
            foreach (var component in components)
            {
                if (DoesComponentMatchDevice(component, device))
                {
                    return new AvailableSoftware
                    {
                        MatchedDevice = device,
                        Component = component,
                        Type = AvailableSoftwareType.Driver,
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Overwrites MatchedDriver on every entry with what DriverController reports for the
        /// matched device. Deduplication and SetUpdateStatus depend on this value.
        /// </summary>
        private void PickDrivers(IReadOnlyCollection<AvailableSoftware> availableSoftware)
        {
            TraceMethodStart($"{nameof(availableSoftware)}.Count: {availableSoftware.Count}");
            var driverController = new DriverController();

            foreach (var availableUpdate in availableSoftware)
            {
                DsaUtility.Logging.TraceInformation($"Picking driver for {availableUpdate}", GetType(),
                    functionName: nameof(PickDrivers));
                availableUpdate.MatchedDriver = driverController.GetMostRecentDriver(availableUpdate.MatchedDevice);
            }
            TraceMethodEnd(functionName: nameof(PickDrivers));
        }

        /// <summary>
        /// If the same device was found more than once, use the most recent record, so that we are
        /// displaying only a single update to install for each device
        /// </summary>
        /// <param name="availableSoftware"></param>
        public List<AvailableSoftware> DeduplicateDownloadCenterRecords(List<AvailableSoftware> availableSoftware)
        {
            // Entries are grouped by RecordId, not by device. Within a group, an entry with a
            // matched driver beats one without, and a newer driver release date beats an older
            // one. Example: X and Y share a record, X has no driver and Y has one, so Y replaces
            // X.
            TraceMethodStart($"{nameof(availableSoftware)}.Count: {availableSoftware.Count}");
            var deduplicatedAvailableSoftwareForThisComputer = new List<AvailableSoftware>();

            foreach (var software in availableSoftware)
            {
                var matchingDeviceRecord = deduplicatedAvailableSoftwareForThisComputer.Find(s => s.RecordId == software.RecordId);

                if (matchingDeviceRecord == null)
                {
                    deduplicatedAvailableSoftwareForThisComputer.Add(software);
                }
                else
                {
                    // Keep driver update if an update was found
                    if (matchingDeviceRecord.MatchedDriver == null)
                    {
                        if (software.MatchedDriver != null)
                        {
                            // Remove then Add moves the replacement to the end, so output order
                            // can differ from input order.
                            deduplicatedAvailableSoftwareForThisComputer.Remove(matchingDeviceRecord);
                            deduplicatedAvailableSoftwareForThisComputer.Add(software);
                        }
                    }
                    else if (software.MatchedDriver != null &&
                        software.MatchedDriver.ReleaseDate > matchingDeviceRecord.MatchedDriver.ReleaseDate)
                    {
                        deduplicatedAvailableSoftwareForThisComputer.Remove(matchingDeviceRecord);
                        deduplicatedAvailableSoftwareForThisComputer.Add(software);
                    }
                }
            }
            TraceMethodEnd($"De-duplicated count: {deduplicatedAvailableSoftwareForThisComputer.Count}");
            return deduplicatedAvailableSoftwareForThisComputer;
        }

        /// <summary>
        /// Primary signatures decide which device an entry belongs to. CompatibleHardwareSignatures
        /// is a second filter checked against all devices.
        /// </summary>
        public bool DoesComponentMatchDevice(ManifestComponent component, Device device)
        {
            // Is the hardware on this device one that this component supports?
            return DoHardwareIdsMatchDevice(component.HardwareSignatures, device);
        }

        /// <summary>
        /// Keeps entries in input order. An entry with no compatible signatures is kept as is.
        /// Otherwise it is kept when any device on the machine, not only its matched device,
        /// matches one of those signatures.
        /// </summary>
        public List<AvailableSoftware> SelectCompatibleDrivers(List<AvailableSoftware> potentialAvailableSoftwareForThisComputer, List<Models.Device> devices)
        {
            var driversOnThisComputer = new List<AvailableSoftware>();
            foreach (var potentialDriverForThisComputer in potentialAvailableSoftwareForThisComputer)
            {
                if (potentialDriverForThisComputer.Component.CompatibleHardwareSignatures == null ||
                    !potentialDriverForThisComputer.Component.CompatibleHardwareSignatures.Any())
                {
                    // this DC record has no compatible hardware signatures. 
                    // this driver may be acceptable for any machine with a matching device
                    driversOnThisComputer.Add(potentialDriverForThisComputer);
                }
                else
                {
                    // are the compatible hardware signatures present on this computer?
                    foreach (var device in devices)
                    {
                        if (DoComponentCompatibleIdsMatchDevice(potentialDriverForThisComputer.Component, device))
                        {
                            driversOnThisComputer.Add(potentialDriverForThisComputer);
                            break;
                        }
                    }
                }
            }
            return driversOnThisComputer;
        }

        /// <summary>
        /// Reached from SelectCompatibleDrivers only after it confirms the compatible list is
        /// non-null and non-empty.
        /// </summary>
        public bool DoComponentCompatibleIdsMatchDevice(ManifestComponent component, Device device)
        {
            // Are there hardware signatures that this device supports?
            return DoHardwareIdsMatchDevice(component.CompatibleHardwareSignatures, device);
        }

        /// <summary>
        /// hardwareIds must be non-null, because foreach over null throws. An id that looks like a
        /// pattern is tried as a regex first. If that fails, including for a pattern that did not
        /// match, it falls back to a case-insensitive exact comparison. The first hit returns true,
        /// and an empty list returns false.
        /// </summary>
        private bool DoHardwareIdsMatchDevice(List<string> hardwareIds, Device device)
        {
            // Is the hardware on this device one that this component supports?
            foreach (var hardwareId in hardwareIds)
            {
                // Some Hardware IDs may be regex that match more than 1 physical ID
                // e.g. DEV_A1[0-9A-F] - which can match a number of IDs
                if (DownloadCenterRecordHelper.IsComponentHardwareIdRegex(hardwareId) &&
                    DownloadCenterRecordHelper.IsHardwareIdRegexMatch(device.HardwareIdsForComparison, hardwareId))
                {
                    DsaUtility.Logging.TraceInformation($"Component compatible hardware id pattern {hardwareId} matches device {device.DeviceId}", GetType(),
                        functionName: nameof(DoHardwareIdsMatchDevice));
                    return true; // the component supports this device
                }
                else
                {
                    if (device.HardwareIdsForComparison.Any((match) => match.Equals(hardwareId, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        DsaUtility.Logging.TraceInformation($"Component copmpatible hardware id {hardwareId} matches device {device.DeviceId}", GetType(),
                            functionName: nameof(DoHardwareIdsMatchDevice));
                        return true; // the component supports this device
                    }
                }
            }
            return false;
        }
    }
}
