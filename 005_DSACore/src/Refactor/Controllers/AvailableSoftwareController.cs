/*
 * Matches the computer's devices and installed drivers against download center records to build a
 * list of AvailableSoftware entries. It then marks which entries are updates, which are blocked by
 * a graphics dependency and which were already downloaded.
 * GetAvailableSoftwareDriversOnThisComputer builds the list: each included device is paired with
 * the records whose hardware signatures fit it, plus every record that has a BIOS component. The
 * newest matching installed non-Microsoft driver is attached to each entry, and when one device
 * name ends up with several entries, only the best-ranked record survives. SetUpdateStatus must
 * run on that list before SetGraphicsDependencies and SetPreviouslyDownloadedState, because both
 * only look at entries whose IsUpdate flag it has set.
 */
namespace DSACore.Refactor.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using DSACore.Refactor.Controllers.Computer;
    using DSACore.Refactor.Controllers.Network;
    using DSACore.Refactor.Models;
    using DSADownloadCenter;
    using DSAUtility;

    /// <summary>
    /// Holds no fields: each method creates the controllers it needs, so an instance carries no
    /// state from one call to the next.
    /// </summary>
    public class AvailableSoftwareController : LoggingBaseClass
    {
        /// <summary>
        /// Sets the IsUpdate flag when ever update found for software
        /// </summary>
        /// <param name="availableSoftware">collection of <see cref="AvailableSoftware"/> object candidate to be update software</param>
        public void SetUpdateStatus(List<AvailableSoftware> availableSoftware)
        {
            const string MethodName = "SetUpdateStatus";
            this.TraceMethodStart(
                $"availableSoftware.Count: {availableSoftware.Count}",
                MethodName);

            // Counts the entries marked during this call; it is used only for the closing trace.
            int count = 0;
            foreach (var availableUpdate in availableSoftware)
            {
                DsaUtility.Logging.TraceInformation(
                    $"Hardware/Driver found for DC Record {availableUpdate}, Hardware Id {availableUpdate.MatchedDevice?.DeviceId}, Current Driver Version {availableUpdate.InstalledVersion}, Graphics OEM customized Detected {availableUpdate.IsMatchedInstalledGraphicsDriverOemCustomized?.ToString() ?? "N/A"}",
                    this.GetType(),
                    string.Empty,
                    MethodName);

                // A known installed version takes priority. The release-date comparison is used
                // only when no installed version string is present, and an entry with neither is
                // left unmarked.
                if (!string.IsNullOrWhiteSpace(availableUpdate.InstalledVersion))
                {
                    // An entry is an update only when the comparison returns a negative value, so
                    // a zero result (equal versions) leaves it unmarked.
                    if (Common.CompareVersionsViaArray(availableUpdate.ComparisonInstalledVersionArray, availableUpdate.ComparisonVersionArray) < 0)
                    {
                        // IsUpdate is only ever set to true in this method, never cleared, so a
                        // flag that was already set before the call stays set.
                        availableUpdate.IsUpdate = true;
                        DsaUtility.Logging.TraceInformation(
                            $"Marking {availableUpdate} as update",
                            this.GetType(),
                            string.Empty,
                            MethodName);
                        count++;
                    }
                }
                else if (availableUpdate.MatchedDriver?.ReleaseDate != null)
                {
                    DsaUtility.Logging.TraceInformation(
                        $"Comparing availableUpdate.FileDate {availableUpdate.FileDate} vs availableUpdate.MatchedDriver.ReleaseDate {availableUpdate.MatchedDriver.ReleaseDate.Value}",
                        this.GetType(),
                        string.Empty,
                        MethodName);
                    // The package's file date must be strictly later than the installed driver's
                    // release date. A package dated the same day as the installed driver is not
                    // treated as an update.
                    if (availableUpdate.FileDate > availableUpdate.MatchedDriver.ReleaseDate.Value)
                    {
                        availableUpdate.IsUpdate = true;
                        DsaUtility.Logging.TraceInformation(
                            $"Marking {availableUpdate} as update",
                            this.GetType(),
                            string.Empty,
                            MethodName);
                        count++;
                    }
                }
                else
                {
                    DsaUtility.Logging.TraceInformation(
                        $"Not marking {availableUpdate} as update (no InstalledVersion or MatchedInstalledDriverReleaseDate)",
                        this.GetType(),
                        string.Empty,
                        MethodName);
                }
            }

            this.TraceMethodEnd($"Marked {count} records as updates", MethodName);
        }

        public List<AvailableSoftware> GetAvailableSoftwareDriversOnThisComputer(
            IReadOnlyCollection<Device> devices,
            IReadOnlyCollection<Driver> drivers,
            IReadOnlyCollection<DownloadCenterRecord> downloadRecords,
            bool isIntelMotherboard,
            int osId)
        {
            const string MethodName = "GetAvailableSoftwareDriversOnThisComputer";
            this.TraceMethodStart(
                $"devices: {devices.Count}, drivers: {drivers.Count}, downloadRecords: {downloadRecords.Count}, isIntelMotherboard: {isIntelMotherboard}, osId: {osId}",
                MethodName);
            // Maps record id, then manifest component id, to an entry. One record can yield
            // several entries, one per matched component, and the returned list is flattened from
            // these inner dictionaries.
            var availableSoftware = new Dictionary<int, Dictionary<int, AvailableSoftware>>();
            // Maps a device name to the entries attributed to that device. After the device loop
            // it is used to keep only the best record per device name, and an entry moves between
            // keys when a newer driver re-attributes it to another device.
            var multipleMatches = new Dictionary<string, List<AvailableSoftware>>();
            var detectionFlowController = new DetectionFlowController();
            var deviceController = new DeviceController();
            // Read once before the loop. When true, graphics components are skipped for every
            // device.
            var isThisAnLtsbInstall = DsaApp.OperatingSystems.OsIsLtsb();
            var downloadCenterRecordController = new DownloadCenterRecordController();
            foreach (var device in devices)
            {
                DsaUtility.Logging.TraceInformation(
                    $"Processing {device.ClassGuid} {device.DeviceId}",
                    this.GetType(),
                    string.Empty,
                    MethodName);

                // IncludeDevice filters the device and hands back the hardware ids that all
                // matching below uses. A device it rejects contributes nothing.
                if (!deviceController.IncludeDevice(device, out var matchedHardwareIds))
                {
                    DsaUtility.Logging.TraceInformation(
                        "Skipping device because it didn't match any hardware id patterns.",
                        this.GetType(),
                        string.Empty,
                        MethodName);
                    continue;
                }

                // Collects the records whose hardware signatures fit this device's ids.
                var matchedRecords = downloadRecords
                    .Where(record => downloadCenterRecordController.DoesDownloadCenterRecordMatchHardwareIds(record, matchedHardwareIds))
                    .ToList();

                // Every record with a BIOS component is appended for each device, whatever its
                // hardware ids. The count check below therefore skips a device only when nothing
                // matched and no BIOS record exists. A BIOS record that also matched by hardware
                // id appears twice, and the record-id check further down keeps it from being added
                // twice.
                matchedRecords.AddRange(downloadRecords
                    .Where(x => x.Manifest.Components.Any(y => y.Type == ManifestTypes.ComponentType.Bios))
                    .ToList());

                if (matchedRecords.Count == 0)
                {
                    DsaUtility.Logging.TraceInformation(
                        "Skipping device because it didn't match any download center records.",
                        this.GetType(),
                        string.Empty,
                        MethodName);
                    continue;
                }

                foreach (var downloadRecord in matchedRecords)
                {
                    // Records that the download center helper flags by id are never offered,
                    // whichever way they matched.
                    if (DsaApp.DownloadCenterHelper.IsIdsaDownloadRecord(downloadRecord.RecordId))
                    {
                        continue;
                    }

                    // A record with any BIOS component is handled as a whole and never reaches the
                    // per-component matching, so its other components are not considered.
                    if (downloadRecord.Manifest.Components.Any(x => x.Type == ManifestTypes.ComponentType.Bios))
                    {
                        // Because BIOS records are appended for every device, only the first
                        // included device to reach a record creates its entry. Later devices find
                        // the record id already present.
                        if (!availableSoftware.Keys.Contains(downloadRecord.RecordId))
                        {
                            var biosAvailableSoftware = this.CreateBiosAvailableSoftware(device, downloadRecord);
                            var newSoftware = new List<AvailableSoftware> { biosAvailableSoftware };
                            // The BIOS entry also joins the per-device-name grouping, so it
                            // competes with other entries for the same device name in the pruning
                            // step after the loop.
                            if (multipleMatches.ContainsKey(biosAvailableSoftware.MatchedDevice.Name))
                            {
                                multipleMatches[biosAvailableSoftware.MatchedDevice.Name].AddRange(newSoftware);
                            }
                            else
                            {
                                multipleMatches.Add(
                                    biosAvailableSoftware.MatchedDevice.Name,
                                    newSoftware);
                            }

                            // The inner key is the id of the manifest's first component, whatever
                            // that component's type.
                            var firstComponentInManifest = downloadRecord.Manifest.Components.First();
                            availableSoftware.Add(
                                biosAvailableSoftware.RecordId,
                                new Dictionary<int, AvailableSoftware>
                                    {
                                        {
                                            firstComponentInManifest.Id,
                                            biosAvailableSoftware
                                        }
                                    });
                            DsaUtility.Logging.TraceInformation(
                                $"Added software ({biosAvailableSoftware}) to list of updates applicable to this computer",
                                this.GetType(),
                                string.Empty,
                                MethodName);
                        }

                        continue;
                    }

                    // Components are matched signature by signature. The break after a hit means a
                    // component is added at most once, even when several of its signatures match.
                    var matchedComponents = new List<ManifestComponent>();
                    foreach (var manifestComponent in downloadRecord.Manifest.Components)
                    {
                        foreach (var hardwareSignature in manifestComponent.HardwareSignatures)
                        {
                            // Signatures in regex form are tested as patterns against the device's
                            // ids. Other signatures need an exact, case-sensitive string match.
                            if (DownloadCenterRecordController.IsComponentHardwareIdRegex(hardwareSignature))
                            {
                                if (!DownloadCenterRecordController.IsHardwareIdRegexMatch(matchedHardwareIds, hardwareSignature))
                                {
                                    continue;
                                }

                                matchedComponents.Add(manifestComponent);
                                break;
                            }
                            else if (matchedHardwareIds.Any(match => match == hardwareSignature))
                            {
                                matchedComponents.Add(manifestComponent);
                                break;
                            }
                        }
                    }

                    foreach (var manifestComponent in matchedComponents)
                    {
                        if (manifestComponent.Type == ManifestTypes.ComponentType.Bios
                            && !isIntelMotherboard)
                        {
                            DsaUtility.Logging.TraceInformation(
                                $"BIOS update for non-Intel system is not supported. Skipping {downloadRecord.RecordId}:{manifestComponent.Type}/{manifestComponent.Id}",
                                this.GetType(),
                                string.Empty,
                                MethodName);
                            continue;
                        }

                        // On an LTSB install, graphics components are skipped, so no device gets a
                        // graphics entry there.
                        if (manifestComponent.Type == ManifestTypes.ComponentType.Graphics
                            && isThisAnLtsbInstall)
                        {
                            DsaUtility.Logging.TraceInformation(
                                $"Graphics update on LTSB operating system is not supported. Skipping {downloadRecord.RecordId}:{manifestComponent.Type}/{manifestComponent.Id}",
                                this.GetType(),
                                string.Empty,
                                MethodName);
                            continue;
                        }

                        // Drops components whose OsOverrides exclude the osId passed in.
                        if (detectionFlowController.SkipBecauseOsOverride(manifestComponent.OsOverrides, osId))
                        {
                            DsaUtility.Logging.TraceInformation(
                                    $"Download record component {downloadRecord.RecordId}:{manifestComponent.Type}/{manifestComponent.Id} skipped because current OS did not match any Oses in OsOverride",
                                    this.GetType(),
                                    string.Empty,
                                    MethodName);
                            continue;
                        }

                        DsaUtility.Logging.TraceInformation(
                            $"Found device that matches download record component ({downloadRecord.RecordId}:{manifestComponent.Type}/{manifestComponent.Id}) with device id {device.DeviceId}",
                            this.GetType(),
                            string.Empty,
                            MethodName);

                        // The stored entry is reused when this record and component already have
                        // one, so a later device with a newer driver updates the same object
                        // rather than a duplicate. Otherwise a fresh entry bound to this device is
                        // started. The condition reduces to: the record is missing, or the record
                        // is present without this component.
                        AvailableSoftware currentAvailableSoftware;
                        if (!availableSoftware.ContainsKey(downloadRecord.RecordId)
                            || availableSoftware.ContainsKey(downloadRecord.RecordId)
                            && !availableSoftware[downloadRecord.RecordId].ContainsKey(manifestComponent.Id))
                        {
                            currentAvailableSoftware = new AvailableSoftware
                                                           {
                                                               MatchedDevice = device,
                                                               DownloadCenterRecord = downloadRecord,
                                                               Component = manifestComponent
                                                           };
                        }
                        else
                        {
                            currentAvailableSoftware = availableSoftware[downloadRecord.RecordId][manifestComponent.Id];
                        }

                        // Candidates are the installed drivers whose hardware ids match this
                        // device, excluding any whose Manufacturer is exactly "Microsoft".
                        IList<Driver> pendingMatchedDrivers = drivers
                            .Where(d => deviceController.MatchDeviceHardwareIdsWithDriverHardwareIds(device, d.HardwareIds)
                                        && d.Manufacturer != "Microsoft")
                            .ToList();

                        // With no candidate, a placeholder driver named "None" still lets the
                        // entry be stored. The placeholder sets no ReleaseDate, so a dated driver
                        // met later for the same entry replaces it.
                        if (!pendingMatchedDrivers.Any())
                        {
                            pendingMatchedDrivers.Add(new Driver
                                                          {
                                                              Description = "None",
                                                              VersionAsString = "None"
                                                          });
                        }

                        foreach (var matchedDriver in pendingMatchedDrivers)
                        {
                            DsaUtility.Logging.TraceInformation(
                                $"Found driver {matchedDriver.Description} ({matchedDriver.ReleaseDate?.ToString("d", CultureInfo.InvariantCulture) ?? "No date found"}) on this computer that matches hardware id {device.DeviceId} for download record {downloadRecord.RecordId}",
                                this.GetType(),
                                string.Empty,
                                MethodName);

                            // Set only when the newer driver belongs to a device with a different
                            // name. That is what triggers the move between multipleMatches groups
                            // below.
                            string previousMatchedDeviceName = null;
                            // Keeps the newest release date. The first driver is taken when none
                            // is held; a dated driver replaces an older dated one or an undated
                            // one; an equal or older date, or an undated candidate once a driver
                            // is held, is skipped. Example: drivers dated one year and then the
                            // next for one device: the first is taken and stored, then replaced by
                            // the later one.
                            if (currentAvailableSoftware.MatchedDriver == null)
                            {
                                currentAvailableSoftware.MatchedDriver = matchedDriver;
                            }
                            else if (matchedDriver.ReleaseDate.HasValue
                                     && currentAvailableSoftware.MatchedDriver.ReleaseDate != null
                                     && matchedDriver.ReleaseDate.Value > currentAvailableSoftware.MatchedDriver.ReleaseDate.Value)
                            {
                                currentAvailableSoftware.MatchedDriver = matchedDriver;
                                // Attribution follows the driver: the entry moves to the device
                                // that owns the newer driver. Devices are compared by Name only.
                                if (currentAvailableSoftware.MatchedDevice.Name != device.Name)
                                {
                                    previousMatchedDeviceName = currentAvailableSoftware.MatchedDevice.Name;
                                    currentAvailableSoftware.MatchedDevice = device;
                                }
                            }
                            else if (matchedDriver.ReleaseDate.HasValue
                                     && currentAvailableSoftware.MatchedDriver.ReleaseDate == null)
                            {
                                currentAvailableSoftware.MatchedDriver = matchedDriver;
                                if (currentAvailableSoftware.MatchedDevice.Name != device.Name)
                                {
                                    previousMatchedDeviceName = currentAvailableSoftware.MatchedDevice.Name;
                                    currentAvailableSoftware.MatchedDevice = device;
                                }
                            }
                            else
                            {
                                DsaUtility.Logging.TraceInformation(
                                    $"Skipping driver {matchedDriver.Description} because newer driver has already been found",
                                    this.GetType(),
                                    string.Empty,
                                    MethodName);
                                // A skipped driver changes neither the entry nor either
                                // dictionary.
                                continue;
                            }

                            // Runs for the first accepted driver of an entry that is not yet
                            // stored: the entry is stored and grouped under its device name. For
                            // an entry already stored, the else branch only re-groups it, and only
                            // when its device changed.
                            if (!availableSoftware.ContainsKey(downloadRecord.RecordId)
                                || !availableSoftware[downloadRecord.RecordId].ContainsKey(manifestComponent.Id))
                            {
                                DsaUtility.Logging.TraceInformation(
                                    $"Added software ({currentAvailableSoftware}) to list of updates for this computer",
                                    this.GetType(),
                                    string.Empty,
                                    MethodName);
                                // A second component of an already stored record is added to
                                // that record's inner dictionary; the catch only logs an
                                // unexpected duplicate.
                                try
                                {
                                    if (availableSoftware.ContainsKey(downloadRecord.RecordId))
                                    {
                                        availableSoftware[downloadRecord.RecordId].Add(manifestComponent.Id, currentAvailableSoftware);
                                    }
                                    else
                                    {
                                        availableSoftware.Add(
                                            downloadRecord.RecordId,
                                            new Dictionary<int, AvailableSoftware>
                                                {
                                                    {
                                                        manifestComponent.Id,
                                                        currentAvailableSoftware
                                                    }
                                                });
                                    }
                                }
                                catch (Exception exception)
                                {
                                    DsaUtility.Logging.TraceError(
                                        exception,
                                        this.GetType(),
                                        $"{downloadRecord.RecordId}",
                                        MethodName);
                                }

                                // The entry is grouped under the device name it holds after the
                                // driver choice above.
                                if (multipleMatches.ContainsKey(currentAvailableSoftware.MatchedDevice.Name))
                                {
                                    multipleMatches[currentAvailableSoftware.MatchedDevice.Name].Add(currentAvailableSoftware);
                                }
                                else
                                {
                                    var newSoftware = new List<AvailableSoftware> { currentAvailableSoftware };
                                    multipleMatches.Add(
                                        currentAvailableSoftware.MatchedDevice.Name,
                                        newSoftware);
                                }
                            }
                            else
                            {
                                DsaUtility.Logging.TraceInformation(
                                    $"Updated Driver in existing software ({currentAvailableSoftware}) because newer driver was found",
                                    this.GetType(),
                                    string.Empty,
                                    MethodName);
                                // Runs only when the entry changed device. It leaves the old
                                // name's group, and an emptied group is dropped so it does not
                                // reach the pruning step.
                                if (previousMatchedDeviceName != null)
                                {
                                    multipleMatches[previousMatchedDeviceName].Remove(currentAvailableSoftware);
                                    if (multipleMatches[previousMatchedDeviceName].Count == 0)
                                    {
                                        multipleMatches.Remove(previousMatchedDeviceName);
                                    }

                                    try
                                    {
                                        if (multipleMatches.ContainsKey(currentAvailableSoftware.MatchedDevice.Name))
                                        {
                                            multipleMatches[currentAvailableSoftware.MatchedDevice.Name].Add(currentAvailableSoftware);
                                        }
                                        else
                                        {
                                            multipleMatches.Add(
                                                currentAvailableSoftware.MatchedDevice.Name,
                                                new List<AvailableSoftware> { currentAvailableSoftware });
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        DsaUtility.Logging.TraceError(exception, this.GetType(), currentAvailableSoftware.MatchedDevice.Name, MethodName);
                                    }

                                    DsaUtility.Logging.TraceInformation(
                                        $"Moved existing software ({currentAvailableSoftware}) from {previousMatchedDeviceName} to {currentAvailableSoftware.MatchedDevice.Name}",
                                        this.GetType(),
                                        string.Empty,
                                        MethodName);
                                }
                            }
                        }
                    }
                }
            }

            // Pruning step. A device name with one entry keeps it; with several, one best entry is
            // chosen and every other entry's whole record is removed.
            foreach (var key in multipleMatches.Keys)
            {
                if (multipleMatches[key].Count == 1)
                {
                    continue;
                }

                DsaUtility.Logging.TraceInformation(
                    $"Multiple software found for device {key}",
                    this.GetType(),
                    string.Empty,
                    MethodName);
                // AvailableSoftwareComparer decides the ranking. Sorting descending and taking the
                // first picks the entry it ranks highest, and because the LINQ sort is stable, the
                // earliest-added of equally ranked entries wins.
                AvailableSoftware bestMatch = multipleMatches[key]
                    .OrderByDescending(software => software, new AvailableSoftwareComparer())
                    .First();

                DsaUtility.Logging.TraceInformation(
                    $"{bestMatch.RecordId} picked as the latest software for {key}",
                    this.GetType(),
                    string.Empty,
                    MethodName);

                foreach (var matchedSoftware in multipleMatches[key])
                {
                    // Entries of the winning record are kept, even when they are other components
                    // of that record.
                    if (matchedSoftware.RecordId == bestMatch.RecordId)
                    {
                        continue;
                    }

                    // Removes the whole record id from the outer dictionary, so every component of
                    // a losing record goes, including entries grouped under other device names.
                    // Removing an id that is already gone does nothing.
                    availableSoftware.Remove(matchedSoftware.RecordId);
                    DsaUtility.Logging.TraceInformation(
                        $"Removing {matchedSoftware.RecordId} from available software",
                        this.GetType(),
                        string.Empty,
                        MethodName);
                }
            }

            DsaUtility.Logging.TraceInformation(
                "Finished finding Intel drivers that match this computer's hardware",
                this.GetType(),
                string.Empty,
                MethodName);

            // Flattens every remaining component entry into one list, in dictionary enumeration
            // order.
            var availableSoftwareToReturn = availableSoftware.Values
                .SelectMany(componentDictionary => componentDictionary.Values)
                .ToList();

            this.TraceMethodEnd(
                $"{availableSoftwareToReturn}",
                MethodName);
            
            return availableSoftwareToReturn;
        }

        /// <summary>
        /// Needs IsUpdate already set by SetUpdateStatus, and throws ArgumentNullException on a
        /// null list. When at least two graphics entries are updates and the first one whose device
        /// name contains "Intel" has UpdateAllowed set, every non-Intel graphics update is flagged
        /// IsBlockedByDependency. Example: an Intel adapter and another vendor's adapter both have
        /// updates and the Intel one is allowed, so only the other vendor's entry is blocked.
        /// </summary>
        public void SetGraphicsDependencies(List<AvailableSoftware> availableSoftware)
        {
            if (availableSoftware == null)
            {
                throw new ArgumentNullException(nameof(availableSoftware));
            }

            var availableGraphicDrivers = availableSoftware
                .Where(s => s.ComponentType == ManifestTypes.ComponentType.Graphics && s.IsUpdate)
                .ToList();

            // A single graphics update has nothing to depend on.
            if (availableGraphicDrivers.Count < 2)
            {
                return;
            }

            var intelDriverAllowed = false;
            // Only the first entry whose device name contains "Intel" (case-sensitive) decides.
            // With no such entry, the flag stays false.
            foreach (var availableGraphicDriver in availableGraphicDrivers)
            {
                if (availableGraphicDriver.MatchedDevice.Name.Contains("Intel"))
                {
                    intelDriverAllowed = availableGraphicDriver.UpdateAllowed;
                    break;
                }
            }

            // Nothing is blocked unless the Intel update itself may be applied.
            if (!intelDriverAllowed)
            {
                return;
            }

            foreach (var availableGraphicDriver in availableGraphicDrivers)
            {
                // IsBlockedByDependency is only ever set here, never cleared, so blocking from an
                // earlier call remains.
                if (!availableGraphicDriver.MatchedDevice.Name.Contains("Intel"))
                {
                    availableGraphicDriver.IsBlockedByDependency = true;
                }
            }
        }

        /// <summary>
        /// Asks DownloadFlowController whether each update is already present in downloadDirectory
        /// and sets PreviouslyDownloaded on those. Entries not flagged IsUpdate are not checked,
        /// and the flag is never cleared.
        /// </summary>
        public void SetPreviouslyDownloadedState(List<AvailableSoftware> availableSoftware, string downloadDirectory)
        {
            const string MethodName = "SetPreviouslyDownloadedState";
            this.TraceMethodStart(
                $"availableSoftware: {availableSoftware}",
                MethodName);

            DownloadFlowController downloadFlowController = new DownloadFlowController();
            foreach (
                var availableUpdate in availableSoftware.Where(availableUpdate => availableUpdate.IsUpdate))
            {
                if (downloadFlowController.IsUpdateAlreadyDownloaded(availableUpdate, downloadDirectory))
                {
                    availableUpdate.PreviouslyDownloaded = true;
                    DsaUtility.Logging.TraceInformation(
                        $"Marking {availableUpdate} as previously downloaded",
                        this.GetType(),
                        string.Empty,
                        MethodName);
                }
            }

            this.TraceMethodEnd(string.Empty, MethodName);
        }
        /// <summary>
        /// Builds a BIOS entry for the record's first BIOS component. First throws if there is
        /// none, and the only caller passes only records that have a BIOS component. The
        /// placeholder driver sets no ReleaseDate, so SetUpdateStatus can mark this entry through
        /// InstalledVersion, which is filled in from the BIOS reading.
        /// </summary>
        private AvailableSoftware CreateBiosAvailableSoftware(Device device, DownloadCenterRecord downloadRecord)
        {
            var firstComponentInManifest = downloadRecord.Manifest.Components.First(x => x.Type == ManifestTypes.ComponentType.Bios);

            var matchedDriver = new Driver
                                    {
                                        Description = "None",
                                        VersionAsString = "None"
                                    };

            var biosAvailableSoftware = new AvailableSoftware
                                            {
                                                MatchedDevice = device,
                                                DownloadCenterRecord = downloadRecord,
                                                Component = firstComponentInManifest,
                                                MatchedDriver = matchedDriver
                                            };

            // The BIOS is read anew on each call.
            var biosController = new BiosController();
            var intelBiosVersion = biosController.GetBios().IntelVersion;
            // When the reading is "UNKNOWN", InstalledVersion keeps whatever value the entry
            // already had.
            if (intelBiosVersion != "UNKNOWN")
            {
                DsaUtility.Logging.TraceInformation(
                    $"Setting software {biosAvailableSoftware.RecordId} InstalledVersion {biosAvailableSoftware.InstalledVersion} to {intelBiosVersion}",
                    this.GetType(),
                    string.Empty,
                    nameof(this.CreateBiosAvailableSoftware));

                biosAvailableSoftware.InstalledVersion = intelBiosVersion;
            }

            return biosAvailableSoftware;
        }
    }
}
