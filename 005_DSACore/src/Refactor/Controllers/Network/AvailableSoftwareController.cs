/*
 * Turns the raw download-center catalogue into filtered lists of installable records for one
 * category: drivers, programs, software matched by two detection-query constants, or BIOS. Each
 * public Get method runs the same pipeline. It fetches all records for a language from the
 * IAvailableSoftwareSource, attaches manifests by RecordId, keeps the records whose manifest
 * components fit the category, and then keeps executable files for the requested OS. The selectors
 * and the filter change the DownloadCenterRecord objects in place (Manifest, Manifest.Components
 * and Files), so the source's records are altered by each call. A record with no manifest never
 * appears in any result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSAUtility;
using DSACore.Refactor.Interfaces;
using Manifest = DSADownloadCenter.Manifest;
using DownloadCenterRecord = DSADownloadCenter.DownloadCenterRecord;
using DownloadCenterTypes = DSADownloadCenter.DownloadCenterTypes;

namespace DSACore.Refactor.Controllers.Network
{
    public class AvailableSoftwareController : IAvailableSoftware
    {
        /// <summary>
        /// Supplies raw records and manifests. The parameterless constructor uses
        /// DownloadCenterController, which fetches them over the network.
        /// </summary>
        private readonly IAvailableSoftwareSource _availableSoftwareSource;
        /// <summary>
        /// Exact, case-sensitive VersionDetectionQuery values that SelectOptaneRst accepts.
        /// </summary>
        private const string OPTANE = "Optane";
        private const string RST = "RST";

        public AvailableSoftwareController()
        {
            _availableSoftwareSource = new DownloadCenterController();
        }

        /// <summary>
        /// Lets a caller supply its own record and manifest source, for example one with no network
        /// access.
        /// </summary>
        public AvailableSoftwareController(IAvailableSoftwareSource availableSoftwareSource)
        {
            _availableSoftwareSource = availableSoftwareSource;
        }

        /// <summary>
        /// Records are requested by language alone; osId is used only by the final file filter and
        /// in the error message. The false flag drops records whose manifest sets the
        /// system-restriction flag.
        /// </summary>
        public List<DownloadCenterRecord> GetDrivers(int osId, string language, ISettings settings)
        {
            // A null result stops the pipeline before manifests are fetched.
            var downloadedRecords = _availableSoftwareSource.GetDownloadCenterRecords(language, settings);
            if (downloadedRecords == null)
            {
                throw new Exception($"No downloads found for osid: {osId}, language: {language}");
            }

            var manifests = _availableSoftwareSource.GetManifests();
            downloadedRecords = AddManifestToDownloadCenterRecords(downloadedRecords, manifests);
            downloadedRecords = SelectDrivers(downloadedRecords);
            return FilterDownloadCenterRecords(downloadedRecords, false, osId);
        }

        /// <summary>
        /// Same pipeline as the other GetDrivers, but it passes true to
        /// FilterDownloadCenterRecords, so records with system-restricted manifests are kept.
        /// </summary>
        public List<DownloadCenterRecord> GetDrivers(int osId, int productId, string language, ISettings settings)
        {
            var downloadedRecords = _availableSoftwareSource.GetDownloadCenterRecords(language, settings);
            if (downloadedRecords == null)
            {
                throw new Exception($"No downloads found for osid: {osId}, productId: {productId}, language: {language}");
            }

            var manifests = _availableSoftwareSource.GetManifests();
            downloadedRecords = AddManifestToDownloadCenterRecords(downloadedRecords, manifests);
            downloadedRecords = SelectDrivers(downloadedRecords);
            return FilterDownloadCenterRecords(downloadedRecords, true, osId);
        }

        /// <summary>
        /// Programs are records in which no component has hardware signatures and none uses
        /// OtherFile detection; see SelectPrograms.
        /// </summary>
        public List<DownloadCenterRecord> GetPrograms(int osId, string language, ISettings settings)
        {
            var downloadedRecords = _availableSoftwareSource.GetDownloadCenterRecords(language, settings);
            if (downloadedRecords == null)
            {
                throw new Exception($"No downloads found for osid: {osId}, language: {language}");
            }

            var manifests = _availableSoftwareSource.GetManifests();
            downloadedRecords = AddManifestToDownloadCenterRecords(downloadedRecords, manifests);
            downloadedRecords = SelectPrograms(downloadedRecords);
            return FilterDownloadCenterRecords(downloadedRecords, false, osId);
        }

        /// <summary>
        /// Keeps only components detected through OtherFile whose query is one of the two
        /// constants, then filters files by OS.
        /// </summary>
        public List<DownloadCenterRecord> GetOptaneRst(int osId, string language, ISettings settings)
        {
            var downloadedRecords = _availableSoftwareSource.GetDownloadCenterRecords(language, settings);
            if (downloadedRecords == null)
            {
                throw new Exception($"No downloads found for osid: {osId}, language: {language}");
            }

            var manifests = _availableSoftwareSource.GetManifests();
            downloadedRecords = AddManifestToDownloadCenterRecords(downloadedRecords, manifests);
            downloadedRecords = SelectOptaneRst(downloadedRecords);
            return FilterDownloadCenterRecords(downloadedRecords, false, osId);
        }

        /// <summary>
        /// Like the productId overload of GetDrivers, this passes true, so records with
        /// system-restricted manifests stay in.
        /// </summary>
        public List<DownloadCenterRecord> GetBios(int osId, int productId, string language, ISettings settings)
        {
            var downloadedRecords = _availableSoftwareSource.GetDownloadCenterRecords(language, settings);
            if (downloadedRecords == null)
            {
                throw new Exception($"No downloads found for osid: {osId}, language: {language}");
            }

            var manifests = _availableSoftwareSource.GetManifests();
            downloadedRecords = AddManifestToDownloadCenterRecords(downloadedRecords, manifests);
            downloadedRecords = SelectBios(downloadedRecords);
            return FilterDownloadCenterRecords(downloadedRecords, true, osId);
        }

        /// <summary>
        /// Keeps a record when at least one component lists hardware signatures, and trims
        /// Components to those components. For example, components A (2 signatures) and B (0) leave
        /// Components = [A]; a record with only B is dropped. Keys are RecordId, as in the input
        /// dictionary, so Add meets no duplicates when the source is keyed by RecordId.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> SelectDrivers(
            Dictionary<int, DownloadCenterRecord> downloadRecords)
        {
            var selectedDownloadRecords = new Dictionary<int, DownloadCenterRecord>();
            foreach (var record in downloadRecords.Values)
            {
                if (record.Manifest != null)
                {
                    var selectedComponents = new List<DSADownloadCenter.ManifestComponent>();
                    foreach (var manifestComponent in record.Manifest.Components)
                    {
                        if (manifestComponent.HardwareSignatures.Count > 0)
                        {
                            selectedComponents.Add(manifestComponent);
                        }
                    }

                    if (selectedComponents.Count > 0)
                    {
                        record.Manifest.Components = selectedComponents;
                        selectedDownloadRecords.Add(record.RecordId, record);
                    }
                }
            }

            return selectedDownloadRecords;
        }

        /// <summary>
        /// The opposite of the driver test: a record is kept only when no component has hardware
        /// signatures and none uses OtherFile detection. Components is not replaced, so kept
        /// records keep all their components; selectedComponents is used only for its count.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> SelectPrograms(
            Dictionary<int, DownloadCenterRecord> downloadRecords)
        {
            var selectedDownloadRecords = new Dictionary<int, DownloadCenterRecord>();
            foreach (var record in downloadRecords.Values)
            {
                if (record.Manifest != null)
                {
                    var selectedComponents = new List<DSADownloadCenter.ManifestComponent>();
                    foreach (var manifestComponent in record.Manifest.Components)
                    {
                        if (manifestComponent.HardwareSignatures.Count > 0 ||
                            manifestComponent.VersionDetectionType ==
                            DSADownloadCenter.ManifestTypes.DetectionType.OtherFile)
                        {
                            selectedComponents.Add(manifestComponent);
                        }
                    }

                    if (selectedComponents.Count == 0)
                    {
                        selectedDownloadRecords.Add(record.RecordId, record);
                    }
                }
            }

            return selectedDownloadRecords;
        }

        /// <summary>
        /// Accepts components with OtherFile detection whose query equals OPTANE or RST exactly.
        /// Components is trimmed to those matches, so a record that mixes them with other
        /// components keeps only the matches.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> SelectOptaneRst(Dictionary<int, DownloadCenterRecord> downloadRecords)
        {
            var selectedDownloadRecords = new Dictionary<int, DownloadCenterRecord>();
            foreach (var record in downloadRecords.Values)
            {
                if (record.Manifest != null)
                {
                    var selectedComponents = new List<DSADownloadCenter.ManifestComponent>();
                    foreach (var manifestComponent in record.Manifest.Components)
                    {
                        if (manifestComponent.VersionDetectionType == DSADownloadCenter.ManifestTypes.DetectionType.OtherFile)
                        {
                            if (manifestComponent.VersionDetectionQuery == OPTANE ||
                                manifestComponent.VersionDetectionQuery == RST)
                            {
                                selectedComponents.Add(manifestComponent);
                            }
                        }
                    }

                    if (selectedComponents.Count > 0)
                    {
                        record.Manifest.Components = selectedComponents;
                        selectedDownloadRecords.Add(record.RecordId, record);
                    }
                }
            }

            return selectedDownloadRecords;
        }

        /// <summary>
        /// Keeps components whose Type is BIOS and trims the manifest to them; records with no BIOS
        /// component are dropped.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> SelectBios(Dictionary<int, DownloadCenterRecord> downloadRecords)
        {
            var selectedDownloadRecords = new Dictionary<int, DownloadCenterRecord>();
            foreach (var record in downloadRecords.Values)
            {
                if (record.Manifest != null)
                {
                    var selectedComponents = new List<DSADownloadCenter.ManifestComponent>();
                    foreach (var manifestComponent in record.Manifest.Components)
                    {
                        if (manifestComponent.Type == DSADownloadCenter.ManifestTypes.ComponentType.BIOS)
                        {
                            selectedComponents.Add(manifestComponent);
                        }
                    }

                    if (selectedComponents.Count > 0)
                    {
                        record.Manifest.Components = selectedComponents;
                        selectedDownloadRecords.Add(record.RecordId, record);
                    }
                }
            }

            return selectedDownloadRecords;
        }

        /// <summary>
        /// Final pass used by every Get method. A record stays only if it has a manifest, passes
        /// the restriction check, and has at least one file that is an Exe, is not named in
        /// ExcludedFiles and lists osId among its OSes. Its Files list is then replaced with those
        /// files. For example, with osId 10, files setup.exe (OS 10), notes.pdf and old.exe
        /// (excluded) leave Files = [setup.exe].
        /// </summary>
        private List<DownloadCenterRecord> FilterDownloadCenterRecords(Dictionary<int, DownloadCenterRecord> downloadRecords, bool isIntelMotherboard, int osId)
        {
            var filteredDownloadRecords = new List<DownloadCenterRecord>();
            foreach (var record in downloadRecords.Values)
            {
                // the manifest is required
                if (record.Manifest == null) continue;

                // If the system is not an intel motherboard and the 
                // OnlyForIntelSystems flag is true then skip it
                if (!isIntelMotherboard && record.Manifest.OnlyForIntelSystems) continue;

                List<DSADownloadCenter.DownloadCenterFile> filteredFiles = new List<DSADownloadCenter.DownloadCenterFile>();
                foreach (var file in record.Files)
                {
                    if (file.FileType != DownloadCenterTypes.FileType.Exe)
                    {
                        continue;
                    }

                    // Exact, case-sensitive comparison with the file names in the manifest's
                    // ExcludedFiles.
                    if (record.Manifest?.ExcludedFiles.Any(excludedFilename => excludedFilename == file.Name) == true)
                    {
                        continue;
                    }

                    // Each OS enum value is cast to int, so osId must use the same numbering as
                    // the download-center OS enum.
                    if (file.OSes.Any(os => (int)os == osId))
                    {
                        filteredFiles.Add(file);
                    }
                }

                // Are there any supported downloads for this?
                if (filteredFiles.Any())
                {
                    record.Files = filteredFiles;
                    filteredDownloadRecords.Add(record);
                }
            }

            return filteredDownloadRecords;
        }

        /// <summary>
        /// Sets each record's Manifest by looking up its RecordId. The manifest is cleared when
        /// there is no match, or when manifests is null, which ParseManifestsXmlDocument returns
        /// for an empty document. The method returns the same dictionary it received, changed in
        /// place.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> AddManifestToDownloadCenterRecords(
            Dictionary<int, DownloadCenterRecord> downloadRecords, Dictionary<int, Manifest> manifests)
        {

            foreach (var record in downloadRecords.Values)
            {
                // Checked for each record. A null map clears every manifest, so every selector
                // then returns nothing.
                if (manifests == null)
                {
                    record.Manifest = null;
                }
                else if (manifests.ContainsKey(record.RecordId))
                {
                    record.Manifest = manifests[record.RecordId];
                    DsaUtility.Logging.TraceInformation($"Added manifest to DC record {record.RecordId}", GetType());
                }
                else
                {
                    DsaUtility.Logging.TraceWarning($"No manifest for DC record {record.RecordId}", GetType());
                    record.Manifest = null;
                }
            }

            return downloadRecords;
        }
    }
}
