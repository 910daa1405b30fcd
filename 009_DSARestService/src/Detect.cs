/*
 * Runs a system scan for a session and turns its result into the dictionary returned to the
 * client. GetProductsAndDownloads scans, stores the result on the session and sets each entry's
 * previously-downloaded state. It then hands off to CreateProductsAndDownloadsResponse, which
 * reads and clears registry data left by an earlier scan to decide whether this is a post-reboot
 * scan and whether the allowed update list changed. PopulateDevices maps each available software
 * entry to a client device, and manufacturer details are added only when some device is flagged
 * Is4Id. A static lock serializes the registry read-and-clear across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSACore.Controllers;
using DSACore.Controllers.Computer;
using DSACore.Controllers.Flow;
using DSACore.Controllers.Network;
using DSACore.Models;
using DSARestService.ClientModels;
using DSAUtility;
using Microsoft.Win32;
using Device = DSARestService.ClientModels.Device;

namespace DSARestService
{
    public class Detect : LoggingBaseClass
    {
        /// <summary>
        /// Static so every instance shares it; without it two concurrent scans could both read the
        /// stored data before either deletes it.
        /// </summary>
        private static readonly object _rebootScanLock = new object();

        /// <summary>
        /// Main call for performing detection.
        /// </summary>
        /// <param name="session">Current user session</param>
        /// <param name="userLanguage"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetProductsAndDownloads(UserLanguage userLanguage, Session session)
        {
            TraceMethodStart($"session: {session}, userLanguage: {userLanguage}");
            DsaUtility.Localization.SetThreadCulture(userLanguage);
            var scanFlowController = new ScanFlowController();
            // The result is stored on the session before the directory check, so it stays there
            // even when the check below throws.
            session.SessionData.DetectionResult = scanFlowController.Scan(userLanguage, true);
            if (string.IsNullOrWhiteSpace(session.SessionData.SessionDownloadDirectory))
            {
                throw new ArgumentException("unknown session download directory");
            }
            // Uses the download directory checked above to set each entry's previously-downloaded
            // state before the response is built.
            new AvailableSoftwareController().SetPreviouslyDownloadedState(session.SessionData.DetectionResult.AvailableSoftware, session.SessionData.SessionDownloadDirectory);
            TraceMethodEnd();
            return CreateProductsAndDownloadsResponse(session, userLanguage);
        }

        /// <summary>
        /// Populate a Device object based on its corresponding AvailableSoftware entry.
        /// </summary>
        /// <param name="availableSoftware"></param>
        /// <param name="userLanguage"></param>
        /// <param name="isIntelSystem"></param>
        /// <returns></returns>
        public List<Device> PopulateDevices(List<AvailableSoftware> availableSoftware, UserLanguage userLanguage, bool isIntelSystem)
        {
            var devices = new List<Device>();
            // The pattern comes from the user's language and is applied to every release date
            // below.
            var dateFormat = DsaUtility.Localization.CleanLongDatePattern(userLanguage);
            foreach (var software in availableSoftware)
            {
                // A null device name falls back to a localized placeholder. Is4Id is true only
                // when the passed system flag is false and the nullable customization flag is
                // explicitly true, so null counts as false.
                var device = new Device
                {
                    CurrentDriverVersion = software.DisplayInstalledVersion,
                    UnmodifiedCurrentDriverVersion = software.InstalledVersion,
                    Category = software.Category.ToString(),
                    Id = software.RecordId,
                    Name = software.DeviceName ?? Resources.Resources.UnknownDeviceName,
                    UpdatedDriver = new AvailableUpdate
                    {
                        Id = software.RecordId,
                        Name = software.Name,
                        Description = software.Details,
                        ExtendedDescription = software.ExtendedDetails,
                        Version = software.DisplayVersion,
                        FileSize = software.FileSize,
                        IsUpdate = software.IsUpdate,
                        UpdateAllowed = software.UpdateAllowed,
                        Is4Id = !isIntelSystem && software.IsMatchedInstalledGraphicsDriverOemCustomized != null && (bool)software.IsMatchedInstalledGraphicsDriverOemCustomized,
                        ReleaseDate = software.ReleaseDate.ToString(dateFormat),
                        IsBlockedByDependency = software.IsBlockedByDependency,
                        PreviouslyDownloaded = software.PreviouslyDownloaded,
                        LearnMoreRecordId = software.LearnMoreRecordId,
                        DownloadUrl = software.DownloadUrl
                    }
                };

                // Entries flagged RunDism get a pre-install message key and require the user to
                // opt in before installing.
                if (software.RunDism)
                {
                    device.UpdatedDriver.ShowMessagePreInstall = true;
                    device.UpdatedDriver.PreInstallMessage = "Optane16";
                    device.UpdatedDriver.RequirePreInstallOptIn = true;
                }
                devices.Add(device);
            }
            return devices;
        }

        /// <summary>
        /// Creates the products and downloads response needed for download API calls.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="userLanguage"></param>
        /// <returns></returns>
        private Dictionary<string, object> CreateProductsAndDownloadsResponse(Session session, UserLanguage userLanguage)
        {
            TraceMethodStart($"session: {session}, userLanguage: {userLanguage}");
            var availableSoftware = session.SessionData.DetectionResult.AvailableSoftware;
            Dictionary<int, string> previousScanData;
            // Reading and deleting the stored state under one lock means only one concurrent call
            // can see a given previous scan. A failed delete is only logged and the response is
            // still built.
            lock (_rebootScanLock)
            {
                previousScanData = GetPreviousScanData();
                try
                {
                    RegistryController.GetInstance().DeleteInstallStates();
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceError("Failed to delete install states", ex, GetType());
                }
            }
            // Null means no registry key, no values or a read error. An empty dictionary, where
            // values exist but none has a numeric name, still counts as post-reboot.
            var isPostReboot = previousScanData != null;
            var updateListChanged = false;
            if (isPostReboot)
            {
                // Only updates that are allowed are compared, keyed by record id with the file
                // hash as value.
                updateListChanged = UpdateListChanged(
                    availableSoftware.Where(u => u.IsUpdate && u.UpdateAllowed).ToDictionary(x => x.RecordId, x => x.FileHash),
                    previousScanData);
            }

            var devices = PopulateDevices(availableSoftware, userLanguage, session.SessionData.DetectionResult.IsIntelSystem);

            // Manufacturer keys start null so the client receives them even when no lookup
            // happens.
            var responseData = new Dictionary<string, object>
            {
                { "sessionId", session.Id.ToString() },
                { "isRestart", isPostReboot },
                { "updateListChanged", updateListChanged },
                { "Inventory", session.SessionData.DetectionResult.SystemInventory.RootNode },
                { "Devices", devices },
                { "ManufacturerName", null },
                { "ManufacturerSupportLink", null },
                { "ManufacturerSoftwareLink", null }
            };
            // The lookup runs only when some device is flagged Is4Id. It uses the system and
            // motherboard manufacturer from the stored inventory, and a null result leaves the
            // keys null.
            if (devices.Any(device => device.UpdatedDriver.Is4Id))
            {
                var oemSupportController = new OemSupportController();
                var systemInventoryController = new SystemInventoryController(new SystemGatherController())
                {
                    SystemInventory = session.SessionData.DetectionResult.SystemInventory
                };
                var manufacturer = oemSupportController.GetManufacturer(
                    systemInventoryController.GetSystemManufacturer(),
                    systemInventoryController.GetMotherboardManufacturer());
                if (manufacturer != null)
                {
                    responseData["ManufacturerName"] = manufacturer.ManufacturerName;
                    responseData["ManufacturerSupportLink"] = manufacturer.SupportLink;
                    responseData["ManufacturerSoftwareLink"] = manufacturer.SoftwareLink;
                }
            }

            TraceMethodEnd();
            return responseData;
        }

        /// <summary>
        /// Gets the record id and file hash of updates stored in the registry.
        /// This is the previous scan data which can be compared with the current scan data loaded by the Results page.
        /// </summary>
        /// <returns>Dictionary of record id and file hash</returns>
        private Dictionary<int, string> GetPreviousScanData()
        {
            try
            {
                var registry = RegistryController.GetInstance().GetRegistryKey(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Available Updates", false, false);
                // A missing key or one with no values gives null, which the caller reads as no
                // prior scan.
                if (registry == null || registry.ValueCount <= 0)
                {
                    return null;
                }
                var names = registry.GetValueNames();
                var previousScanData = new Dictionary<int, string>();
                foreach (var name in names)
                {
                    var value = registry.GetValue(name).ToString();
                    // Value names that are not integers are skipped; any exception here is logged
                    // and turns into a null result.
                    if (int.TryParse(name, out var recordId))
                    {
                        previousScanData.Add(recordId, value);
                    }
                }
                return previousScanData;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to get previous scan data", ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Returns true if the current scan data doesn't match the previous scan data.
        /// This will only be true for post-reboot scans.
        /// </summary>
        /// <param name="currentScanData">New scan data</param>
        /// <param name="previousScanData">Previously stored registry scan data</param>
        /// <returns></returns>
        private static bool UpdateListChanged(Dictionary<int, string> currentScanData, Dictionary<int, string> previousScanData)
        {
            // Only current ids are checked: an id missing from the previous data, or one whose
            // hash differs, means changed, while ids found only in the previous data do not. E.g.
            // current {5:"a"} against previous {5:"a",7:"b"} gives false, and current {5:"b"}
            // gives true.
            var updateListChanged = false;
            foreach (var recordId in currentScanData.Keys)
            {
                if (!previousScanData.ContainsKey(recordId))
                {
                    updateListChanged = true;
                    break;
                }
                if (previousScanData[recordId] != currentScanData[recordId])
                {
                    updateListChanged = true;
                    break;
                }
            }
            return updateListChanged;
        }
    }
}
