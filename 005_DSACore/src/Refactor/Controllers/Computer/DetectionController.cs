/*
 * Runs a full driver and software scan for the current computer and returns what can be installed
 * or updated. DetectProductsAndDrivers clears the WMI search cache, starts a DirectX report in the
 * background, then calls DetectDriversAndSoftware and builds a system inventory from its result.
 * That scan gathers devices and installed drivers, queries Download Center for the operating
 * system (plus the Intel board when one is found and not overridden), attaches manifests, and
 * filters the records. It then matches the records against devices, drivers and detected software,
 * marks updates, picks one file per entry and sorts by category. On success it writes the update
 * count, the scan origin and the scan time to DsaApp.Settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using DSACore.Models;
using DSACore.Refactor.Interfaces;
using DSACore.Refactor.Models;
using DSAUtility;
using DSADownloadCenter;
using System.Threading.Tasks;
using DownloadCenterRecord = DSADownloadCenter.DownloadCenterRecord;

namespace DSACore.Refactor.Controllers.Computer
{
    /// <summary>
    /// Its only state is the two injected sources, so every call builds fresh helper controllers.
    /// </summary>
    public class DetectionController : LoggingBaseClass
    {
        /// <summary>
        /// The device list from this source feeds driver lookup, availability matching and the
        /// Optane/RST checks.
        /// </summary>
        private readonly IDevices _devices;
        private readonly IDrivers _drivers;

        /// <summary>
        /// Arguments are stored as given, so a null one only surfaces when DetectDriversAndSoftware
        /// first calls it.
        /// </summary>
        public DetectionController(IDevices devices, IDrivers drivers)
        {
            _devices = devices;
            _drivers = drivers;
        }

        // Determines what drivers and software are needed for the system, returns a DetectionResult
        public DetectionResult DetectProductsAndDrivers(UserLanguage userLanguage, bool userInitiated = true)
        {
            TraceMethodStart($"userInitiated: {userInitiated}, userLanguage: {userLanguage}");

            // Cleared first, so lookups during this scan are not answered from a previous scan's
            // cached results.
            WmiSearchController.GetInstance().ClearCache();

            // Start detecting DirectX report
            DirectXController.GetInstance().StartDirectXReportAsync();

            // Detection must finish first because the inventory is built from its
            // AvailableSoftware; if detection throws, no inventory is attempted.
            var detectionResult = DetectDriversAndSoftware(userLanguage, userInitiated);

            // PopulateSystemInventory returns null when loading or populating fails, which leaves
            // AvailableSoftware set but SystemInventory null.
            detectionResult.SystemInventory = PopulateSystemInventory(detectionResult.AvailableSoftware);

            TraceMethodEnd($"{detectionResult}");

            return detectionResult;
        }

        /// <summary>
        /// Callable on its own when no inventory or report is wanted; unlike
        /// DetectProductsAndDrivers it neither clears the WMI cache nor starts the DirectX report.
        /// </summary>
        public DetectionResult DetectDriversAndSoftware(UserLanguage userLanguage, bool userInitiated = true)
        {
            TraceMethodStart($"userInitiated: {userInitiated}, userLanguage: {userLanguage}");

            // Declared outside the try so the catch can log whatever drivers were found; it is
            // still null if the failure happens before driver lookup.
            List<Driver> listOfDrivers = null;

            try
            {
                var result = new DetectionResult(); // This will be the output of this API

                // The same language string is used for both Download Center queries and the error
                // texts.
                var stringLanguage = DsaApp.Settings.GetSupportedLanguageString(userLanguage);

                // This will be the operating system we pass to Download Center to get downloads for this computer
                var operatingSystemVersion = DsaApp.OperatingSystems.GetDownloadCenterOS(DsaApp.OperatingSystems.GetOperatingSystem());

                // An unsupported OS stops the whole scan; the catch below logs the exception and
                // rethrows it.
                if (operatingSystemVersion == null)
                {
                    throw (new Exception("Operating System is not supported"));
                }

                DsaUtility.Logging.TraceInformation($"Running driver detection on {operatingSystemVersion.Name} ({operatingSystemVersion.Id}) with build {DsaApp.Settings.DsaVersionString}");

                // Get the Devices attached to this computer
                var devicesOnComputer = _devices.GetDevices().Result;

                // Get any drivers installed on this computer
                var driversInstalledOnThisComputer = _drivers.GetDriversOld(devicesOnComputer).Result;
                // Kept so the catch block can log the drivers even when a later step fails.
                listOfDrivers = driversInstalledOnThisComputer;

                // Check if this computer is an Intel Motherboard
                var motherboardController = new MotherboardController();
                // The board lookup always uses "en", whatever userLanguage is; IntelMotherboard is
                // read on the next lines without a null check.
                result.IntelMotherboard = motherboardController.GetIntelMotherboard("en");

                //// Check to see if we are overriding Intel detection from a user preference 
                var useIntelMotherboardForDetection = !DsaApp.Settings.OverrideIntelDetection && result.IntelMotherboard.IsIntel;

                // This gets all of the software available for this OS and motherboard
                var downloadsForOperatingSystemAndIntelMotherboard = DsaApp.DownloadCenterHelper.DownloadCenter.GetDownloads(
                    operatingSystemVersion.Id,
                    useIntelMotherboardForDetection ? (int?)result.IntelMotherboard.Id : null,
                    stringLanguage,
                    out var downloadCenterWarnings,
                    DsaApp.DownloadCenterHelper.Environment());

                // A null answer to the first query is fatal; the message shows "(null)" as the
                // motherboard when the board Id was not used, and includes the flattened warnings.
                if (downloadsForOperatingSystemAndIntelMotherboard == null)
                {
                    throw (new Exception($"No downloads found for OS {operatingSystemVersion.Name} ({operatingSystemVersion.Id}), " +
                                            $"Motherboard {(useIntelMotherboardForDetection ? result.IntelMotherboard.Id.ToString() : "(null)")}, " +
                                            $"LanguageSetting ({stringLanguage}): " +
                                            $"{downloadCenterWarnings.FlattenList()}"));
                }

                // Warnings do not stop the scan and are logged one per line.
                if (downloadCenterWarnings.Count > 0)
                {
                    foreach (var warning in downloadCenterWarnings)
                    {
                        DsaUtility.Logging.TraceWarning($"Warning getting downloads for OS {operatingSystemVersion.Name} ({operatingSystemVersion.Id}), " +
                                                            $"Motherboard {(useIntelMotherboardForDetection ? result.IntelMotherboard.Id.ToString() : "(null)")}, " +
                                                            $"LanguageSetting ({stringLanguage}): " +
                                                            $"{warning}");

                    }
                }

                // Only the board-specific query gets its full record list written to the log.
                if (useIntelMotherboardForDetection)
                {
                    DsaUtility.Logging.TraceInformation($"Found {downloadsForOperatingSystemAndIntelMotherboard.Count} records for {result.IntelMotherboard.Model} ({result.IntelMotherboard.Id})");
                    foreach (var record in downloadsForOperatingSystemAndIntelMotherboard)
                    {
                        DsaUtility.Logging.TraceInformation($"{record.Name} ({record.RecordId}) {record.ReleaseDate} {record.Version}");
                    }
                }

                // Populate the Manifest for each record
                var manifestController = new DetectionFlowController();
                // Manifests must be attached before filtering, because the records kept here are
                // later read through Manifest.Components in
                // FindIntelSoftwareOnThisComputerByManifest.
                manifestController.AddManifestToDownloadCenterRecords(downloadsForOperatingSystemAndIntelMotherboard);

                // This will filter the list of downloads to the ones that apply to this computer
                var downloadRecordsForThisComputer = manifestController.FilterDownloadCenterRecords(
                    downloadsForOperatingSystemAndIntelMotherboard,
                    useIntelMotherboardForDetection,
                    operatingSystemVersion.Id);

                // The same controller instance is reused below for SetUpdateStatus and
                // SetGraphicsDependencies.
                var availableSoftwareController = new AvailableSoftwareController();

                // This will populate AvailableSoftware with the drivers relevant to this computer
                var availableSoftwareForThisComputer = availableSoftwareController.GetAvailableSoftwareDriversOnThisComputer(
                    devicesOnComputer,
                    driversInstalledOnThisComputer,
                    downloadRecordsForThisComputer,
                    useIntelMotherboardForDetection, operatingSystemVersion.Id);

                // Detect software installed on this device that is on Download Center
                if (useIntelMotherboardForDetection)
                {
                    // When the board query was used, a second query without a board Id fetches the
                    // OS-wide records. They are merged after device matching has already run, so
                    // they only feed software detection and manifest matching.
                    downloadsForOperatingSystemAndIntelMotherboard = DsaApp.DownloadCenterHelper.DownloadCenter.GetDownloads(
                        operatingSystemVersion.Id,
                        null,
                        stringLanguage,
                        out downloadCenterWarnings,
                        DsaApp.DownloadCenterHelper.Environment());

                    // Unlike the first query, a null result here is only logged, and the scan
                    // continues with the board-specific records alone.
                    if (downloadsForOperatingSystemAndIntelMotherboard == null)
                    {
                        DsaUtility.Logging.TraceError($"No downloads found for OS {operatingSystemVersion.Name} ({operatingSystemVersion.Id}), Motherboard (null) , " +
                                                       $"LanguageSetting ({stringLanguage}): " +
                                                       $"{downloadCenterWarnings.FlattenList()}");
                    }
                    else
                    {
                        // Same non-fatal warning logging as the first query.
                        if (downloadCenterWarnings.Count > 0)
                        {
                            foreach (var warning in downloadCenterWarnings)
                            {
                                DsaUtility.Logging.TraceWarning($"Warning getting downloads for OS {operatingSystemVersion.Name} ({operatingSystemVersion.Id}), " +
                                                                $"Motherboard (null), " +
                                                                $"LanguageSetting ({stringLanguage}): " +
                                                                $"{warning}");
                            }
                        }

                        // Populate the Manifest for each download
                        manifestController.AddManifestToDownloadCenterRecords(downloadsForOperatingSystemAndIntelMotherboard);
                        // Filtered with the Intel flag set to false, because these records came
                        // from the query made without a board.
                        var list =
                            manifestController.FilterDownloadCenterRecords(downloadsForOperatingSystemAndIntelMotherboard, false, operatingSystemVersion.Id);
                        foreach (var downloadRecord in list)
                        {
                            // Deduplicated by RecordId, so the board-specific record is kept. For
                            // example, if RecordId 123 comes back from both queries, only the copy
                            // from the first query stays.
                            if (!downloadRecordsForThisComputer.Exists(dr => dr.RecordId == downloadRecord.RecordId))
                            {
                                downloadRecordsForThisComputer.Add(downloadRecord);
                            }
                        }
                    }
                }


                // this gets the software installed on this computer including Intel Graphics WMI-based detections
                var softwareList = DsaApp.SoftwareDetection.DetectSoftware(downloadRecordsForThisComputer);

                // DSA-1209 DSA to Detect and Update Intel RST/Optane
                var isOptaneCapable = CustomOptaneAndRstDetectionController.GetInstance().IsOptaneCapable(devicesOnComputer);
                // The custom RST/Optane results are appended to softwareList, so they go through
                // the same manifest matching below as the other detected software.
                var customDrivers =
                    CustomOptaneAndRstDetectionController.GetInstance().DetectCustomRstOptane(downloadRecordsForThisComputer, isOptaneCapable, devicesOnComputer, driversInstalledOnThisComputer);
                softwareList.AddRange(customDrivers);

                // Match software on this computer based on Download Center data - used to find Intel Software Framework for updates
                foreach (var availableSoftwareUpdate in FindIntelSoftwareOnThisComputerByManifest(softwareList, downloadRecordsForThisComputer, operatingSystemVersion.Id))
                {
                    // Entries from device matching take precedence. Because each added item joins
                    // the list, a record with two components that both pass the OS check adds only
                    // its first component's item.
                    if (!availableSoftwareForThisComputer.Exists(au => au.RecordId == availableSoftwareUpdate.RecordId))
                    {
                        availableSoftwareForThisComputer.Add(availableSoftwareUpdate);
                    }
                }

                // Check which software is the latest available currently
                availableSoftwareController.SetUpdateStatus(availableSoftwareForThisComputer);

                // Set graphics dependency strings
                availableSoftwareController.SetGraphicsDependencies(availableSoftwareForThisComputer);

                // Must come before the logging below, which prints the chosen File's Url.
                PickDownloadRecordFile(availableSoftwareForThisComputer);

                // Runs after update status is set, so it changes only the reboot behaviour of BIOS
                // entries, not whether they are selected.
                ForceBiosToImmediateReboot(availableSoftwareForThisComputer);

                // Sort our final results by Category
                result.AvailableSoftware = availableSoftwareForThisComputer
                    .OrderBy(o => o.Category)
                    .ToList();

                // Log the software for debug
                DsaUtility.Logging.TraceInformation($"Found {availableSoftwareForThisComputer.Count} records that apply to this computer");
                // Iterates the unsorted list, so the log order differs from the category order of
                // result.AvailableSoftware.
                foreach (var availableSoftwareDetails in availableSoftwareForThisComputer)
                {
                    // File is null-guarded because an entry whose files are all of Unknown type
                    // never gets one.
                    DsaUtility.Logging.TraceInformation($"{availableSoftwareDetails.DownloadCenterRecord.Name} " +
                                                        $"({availableSoftwareDetails.DownloadCenterRecord.RecordId}) " +
                                                        $"{availableSoftwareDetails.FileDate} " +
                                                        $"{availableSoftwareDetails.Version} ({availableSoftwareDetails.DisplayVersion}) " +
                                                        $"{availableSoftwareDetails.InstalledVersion} ({availableSoftwareDetails.DisplayInstalledVersion}) " +
                                                        $"{availableSoftwareDetails.File?.Url} " +
                                                        $"({(availableSoftwareDetails.IsUpdate ? "selected" : "NOT selected")})");
                }

                // Log the detection data
                DcaIntegrationController.GetInstance().LogDetectionData(result.AvailableSoftware, "appdata-iduu.xml");

                // Driver logging is not awaited, so its exceptions never reach the catch below.
                Task.Run(() => { DriverController.LogDrivers(driversInstalledOnThisComputer); });
                // Counts only entries that are both updates and allowed. For example, 5 entries, 3
                // of them updates, 2 of those allowed, gives 2.
                DsaApp.Settings.NumberUpdatesAvailable = result.AvailableSoftware.Count(dr => dr.IsUpdate == true && dr.UpdateAllowed == true);
                DsaApp.Settings.UserInitiatedScan = userInitiated;
                // Written only when the scan succeeds, and stored in UTC.
                DsaApp.Settings.AutoCheckScanLastScan = DateTime.UtcNow;

                return result;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError($"DetectDriversAndSoftware exception", ex);
                // listOfDrivers may still be null here if the failure happened before driver
                // lookup.
                DriverController.LogDrivers(listOfDrivers);
                // Rethrown with "throw;" so callers see the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Failures to load the gather data or to populate the inventory are only logged and give
        /// null. Exceptions are logged and rethrown, so they escape DetectProductsAndDrivers even
        /// after detection has succeeded.
        /// </summary>
        private SystemInventory PopulateSystemInventory(IReadOnlyList<AvailableSoftware> availableSoftware)
        {
            TraceMethodStart("", "PopulateSystemInventory");
            SystemInventory systemInventory = null;
            try
            {
                var systemGatherController = new SystemGatherController();
                if (systemGatherController.LoadFromXmlFile())
                {
                    var systemInventoryController = new SystemInventoryController(systemGatherController);
                    // Only entries that are not software updates make up the inventory.
                    if (systemInventoryController.PopulateInventory(availableSoftware
                        .Where(au => !au.IsSoftwareUpdate)
                        .ToList()))
                    {
                        systemInventory = systemInventoryController.SystemInventory;

                        // A failed report is only logged; the populated inventory is still
                        // returned.
                        if (!SystemReportController.GetInstance().GenerateReport(systemInventory))
                        {
                            DsaUtility.Logging.TraceError("Error generating System Report");
                        }
                    }
                    else
                    {
                        DsaUtility.Logging.TraceError("Error populating System Inventory");
                    }
                }
                else
                {
                    DsaUtility.Logging.TraceError("Error loading System Gather");
                }
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e);
                throw;
            }

            // Reached only on the non-exception path, whether or not the inventory was built.
            TraceMethodEnd();

            return systemInventory;
        }

        /// <summary>
        /// For each detected software item it takes the first download record with the same
        /// RecordId, and skips the item if there is none. It then emits one AvailableSoftware per
        /// manifest component that is not excluded for osId. For example, a record with 3
        /// components, one excluded, gives 2 entries. Every matched record must already have a
        /// Manifest.
        /// </summary>
        private List<AvailableSoftware> FindIntelSoftwareOnThisComputerByManifest(
            IReadOnlyCollection<DetectedSoftware> detectedSoftware,
            IReadOnlyCollection<DownloadCenterRecord> downloadRecords, int osId)
        {
            TraceMethodStart($"Processing {detectedSoftware.Count} software records");

            var availableSoftware = new List<AvailableSoftware>();

            // This instance is used only for the OS-override check.
            var detectionFlowController = new DetectionFlowController();

            foreach (var software in detectedSoftware)
            {
                // Find the corresponding download record with that RecordId
                var downloadRecord = downloadRecords.FirstOrDefault(dr => dr.RecordId == software.RecordId);
                if (downloadRecord == null)
                {
                    DsaUtility.Logging.TraceWarning($"{software.RecordId} not found in downloadRecords");
                    continue;
                }

                // Use the Manifest to check if the update we are recommending is for this OS
                foreach (var component in downloadRecord.Manifest.Components)
                {
                    // A true result drops only this component; the record's other components are
                    // still checked.
                    if (detectionFlowController.SkipBecauseOsOverride(component.OsOverrides, osId))
                    {
                        DsaUtility.Logging.TraceInformation(
                            $"Download record component {downloadRecord.RecordId}:{component.Type}/{component.Id} skipped because current OS did not match any Oses in OsOverride");
                        continue;
                    }

                    // No real device matched this software, so MatchedDevice is built from the
                    // record's name, and the installed version comes from the detected software.
                    var availableSoftwareItem = new AvailableSoftware
                    {
                        DownloadCenterRecord = downloadRecord,
                        Component = component,
                        InstalledVersion = software.Version,
                        MatchedDevice = new Device { Name = downloadRecord.Name },
                        RunDism = software.RunDism,
                        LearnMoreRecordId = software.LearnMoreRecordId,
                    };

                    // We found a qualifying download 
                    availableSoftware.Add(availableSoftwareItem);
                    DsaUtility.Logging.TraceInformation($"Added software ({availableSoftwareItem}) to list of software for this computer");
                }
            }

            TraceMethodEnd($"Found {availableSoftware.Count} updates for this computer");

            return availableSoftware;
        }

        /// <summary>
        /// Walks each entry's files in order. The first known-type file is taken (or the File
        /// already set is kept), and later files can replace it: EXE by any known type, CAB by CAB
        /// or ZIP, ZIP only by ZIP, and any other type never. Files [EXE, CAB, ZIP] end on ZIP;
        /// files [ZIP, CAB] keep the ZIP.
        /// </summary>
        private void PickDownloadRecordFile(List<AvailableSoftware> availableSoftware)
        {
            TraceMethodStart($"availableSoftware: {availableSoftware}");

            foreach (var software in availableSoftware)
            {
                foreach (var file in software.DownloadCenterRecord.Files)
                {
                    // Unknown-type files are never chosen, so an entry whose files are all Unknown
                    // keeps a null File.
                    if (file.FileExtension == DownloadCenterFile.FileExtensionType.Unknown)
                    {
                        continue;
                    }

                    if (software.File == null)
                    {
                        software.File = file;
                    }
                    else
                    {
                        // Pick that if this file is better than the current File

                        bool betterFile = false;

                        var existing = software.File.FileExtension;
                        var candidate = file.FileExtension;

                        // A current EXE is replaced by any later known-type file, so an EXE only
                        // survives when it is the last qualifying file.
                        if (existing == DownloadCenterFile.FileExtensionType.EXE)
                        {
                            betterFile = true;
                        }

                        // A CAB is never replaced by an EXE, but a later CAB or ZIP replaces it,
                        // so the last such file wins.
                        if (existing == DownloadCenterFile.FileExtensionType.CAB)
                        {
                            // Only upgrade to something equivalent to a cab
                            if (candidate == DownloadCenterFile.FileExtensionType.CAB ||
                                candidate == DownloadCenterFile.FileExtensionType.ZIP)
                            {
                                betterFile = true;
                            }
                        }

                        // Only a later ZIP replaces a current ZIP.
                        if (existing == DownloadCenterFile.FileExtensionType.ZIP)
                        {
                            if (candidate == DownloadCenterFile.FileExtensionType.ZIP) // We already check for Unknown so will not have two UNKNOWN
                            {
                                betterFile = true;
                            }
                        }

                        if (betterFile)
                        {
                            software.File = file;
                        }
                    }
                }
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// The null-conditional operators skip null entries and entries without a Component; the
        /// record's Manifest itself is not null-checked.
        /// </summary>
        private void ForceBiosToImmediateReboot(List<AvailableSoftware> availableSoftwareForThisComputer)
        {
            foreach (var availableSoftware in availableSoftwareForThisComputer)
            {
                //DSA-476
                if (availableSoftware?.Component?.Type == ManifestTypes.ComponentType.BIOS)
                {
                    // Overwrites the reboot type on the record's manifest, whatever the manifest
                    // specified before.
                    availableSoftware.DownloadCenterRecord.Manifest.Reboot = ManifestTypes.RebootType.Immediate;
                }
            }
        }
    }
}
