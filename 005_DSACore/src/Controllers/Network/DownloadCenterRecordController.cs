/*
 * Builds lists of download center records for drivers, programs, Optane/RST storage software and a
 * BIOS update by joining records with their manifests and filtering them for the running system.
 * Each public method runs on a thread-pool task and takes the same path: fetch the record
 * dictionary, fetch the manifest dictionary, attach manifests by record id, keep one category with
 * a Select helper, then pass the result through FilterDownloadCenterRecords. Records and manifests
 * are fetched lazily and kept in per-instance dictionaries, each guarded by its own lock, so later
 * calls reuse the first non-null result. The LTSB flag the filter reads is computed whenever
 * SystemInformation is assigned.
 */
namespace DSACore.Controllers.Network
{
    using DSACore.Controllers.Computer;
    using DSACore.Interfaces;
    using DSADownloadCenter;
    using static DSACore.DsaApp;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>Gets DownloadCenterRecord from the sources.</summary>
    public class DownloadCenterRecordController : IDownloadCenterRecord
    {
        /// <summary>
        /// Source of both the record and manifest dictionaries; it is queried again only while the
        /// matching cached dictionary is still null.
        /// </summary>
        private readonly IDownloadCenterRecordSource _downloadCenterRecordSource;

        /// <summary>
        /// Compared with ordinal, case-sensitive string equality against each component's
        /// VersionDetectionQuery in SelectOptaneRst.
        /// </summary>
        private const string OPTANE = "Optane";
        private const string RST = "RST";

        /// <summary>
        /// Cached result of IsOsLtsb, refreshed only through the SystemInformation setter;
        /// FilterDownloadCenterRecords reads it to drop unique-package records.
        /// </summary>
        private bool _isOsLtsb;
        private ISystemInformation _systemInformation;

        /// <summary>
        /// Manifests keyed by record id, filled on first use by GetManifests and never cleared or
        /// reassigned once non-null.
        /// </summary>
        private Dictionary<int, Manifest> _manifestsById;
        /// <summary>
        /// Records from the osId/language query; once filled, later calls with a different osId,
        /// language or settings still get this first result.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> _recordsById;
        /// <summary>
        /// Records from the product-specific query, cached apart from _recordsById so the two
        /// GetRecords overloads do not overwrite each other.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> _intelRecordsById;

        /// <summary>
        /// One lock per cache, so a slow fetch of one dictionary does not block callers waiting on
        /// another.
        /// </summary>
        private readonly object _getManifestsLock = new object();
        private readonly object _getRecordsLock = new object();
        private readonly object _getIntelRecordsLock = new object();

        /// <summary>Gets and sets ISystemInformation.</summary>
        public ISystemInformation SystemInformation
        {
            get
            {
                return _systemInformation;
            }

            set
            {
                _systemInformation = value;
                // Reads back through the getter, so assigning null throws here; the flag is
                // computed once at assignment rather than on each filter pass.
                _isOsLtsb = SystemInformation.IsOsLtsb();
            }
        }

        /// <summary>Initializes a new instance of the DownloadCenterRecordController class.</summary>
        public DownloadCenterRecordController()
        {
            _downloadCenterRecordSource = new DownloadCenterSourceController();
            // Assigning through the property rather than the field makes sure _isOsLtsb is
            // computed during construction.
            SystemInformation = new SystemInformationController();
        }

        /// <summary>Initializes a new instance of the DownloadCenterRecordController class.</summary>
        /// <param name="downloadCenterRecordSource">IDownloadCenterRecordSource.</param>
        public DownloadCenterRecordController(IDownloadCenterRecordSource downloadCenterRecordSource)
        {
            // The source is not checked here; a null source only fails when a cache is first
            // filled.
            _downloadCenterRecordSource = downloadCenterRecordSource;
            SystemInformation = new SystemInformationController();
        }

        /// <summary>Gets all drivers from the sources.</summary>
        /// <param name="osId">The OS identifier.</param>
        /// <param name="language">The language.</param>
        /// <param name="settings">The settings containing offline source paths.</param>
        /// <returns>A list of download center records.</returns>
        public Task<List<DownloadCenterRecord>> GetDrivers(int osId, string language, ISettings settings)
        {
            // The work, including the blocking waits on the source, runs on the thread pool; the
            // exceptions thrown below fault the returned task instead of escaping this call.
            return Task.Run(() =>
            {
                var records = GetRecords(osId, language, settings);
                // Only a null dictionary counts as missing; an empty one flows through and yields
                // an empty list.
                if (records == null)
                {
                    throw new Exception($"No downloads found for osId: {osId}, language: {language}");
                }

                var manifests = GetManifests();
                if (manifests == null)
                {
                    throw new Exception("No manifests found");
                }

                // Records with no matching manifest are dropped here, before category selection,
                // because every selector dereferences Manifest.
                var downloadCenterRecords = AddManifestToDownloadCenterRecords(records, manifests);
                downloadCenterRecords = SelectDrivers(downloadCenterRecords);
                // Passing false treats the system as not an Intel motherboard, so BIOS records and
                // Intel-only records are removed.
                return FilterDownloadCenterRecords(downloadCenterRecords, false, osId);
            });
        }

        /// <summary>Gets all drivers from the sources.</summary>
        /// <param name="osId">The OS identifier.</param>
        /// <param name="productId">The Intel product identifier.</param>
        /// <param name="language">The language.</param>
        /// <param name="settings">The settings containing offline source paths.</param>
        /// <returns>A list of download center records.</returns>
        public Task<List<DownloadCenterRecord>> GetDrivers(int osId, int productId, string language, ISettings settings)
        {
            return Task.Run(() =>
            {
                // Uses the product-specific cache, so the productId of the first call that fills
                // it fixes the records for every later call on this instance.
                var records = GetRecords(osId, productId, language, settings);
                if (records == null)
                {
                    throw new Exception($"No downloads found for osId: {osId}, productId: {productId}, language: {language}");
                }

                var manifests = GetManifests();
                if (manifests == null)
                {
                    throw new Exception("No manifests found");
                }

                var downloadCenterRecords = AddManifestToDownloadCenterRecords(records, manifests);
                downloadCenterRecords = SelectDrivers(downloadCenterRecords);
                // Passing true lets BIOS and Intel-only records through the filter.
                return FilterDownloadCenterRecords(downloadCenterRecords, true, osId);
            });
        }

        /// <summary>Gets all programs from the sources.</summary>
        /// <param name="osId">The OS identifier.</param>
        /// <param name="language">The language.</param>
        /// <param name="settings">The settings containing offline source paths.</param>
        /// <returns>A list of download center records.</returns>
        public Task<List<DownloadCenterRecord>> GetPrograms(int osId, string language, ISettings settings)
        {
            return Task.Run(() =>
            {
                var records = GetRecords(osId, language, settings);
                if (records == null)
                {
                    throw new Exception($"No downloads found for osId: {osId}, language: {language}");
                }

                var manifests = GetManifests();
                if (manifests == null)
                {
                    throw new Exception("No manifests found");
                }

                var downloadCenterRecords = AddManifestToDownloadCenterRecords(records, manifests);
                downloadCenterRecords = SelectPrograms(downloadCenterRecords);
                return FilterDownloadCenterRecords(downloadCenterRecords, false, osId);
            });
        }

        /// <summary>Gets all Optane and RST drivers from the sources.</summary>
        /// <param name="osId">The OS identifier.</param>
        /// <param name="language">The language.</param>
        /// <param name="settings">The settings containing offline source paths.</param>
        /// <returns>A list of download center records.</returns>
        public Task<List<DownloadCenterRecord>> GetOptaneRst(int osId, string language, ISettings settings)
        {
            return Task.Run(() =>
            {
                var records = GetRecords(osId, language, settings);
                if (records == null)
                {
                    throw new Exception($"No downloads found for osId: {osId}, language: {language}");
                }

                var manifests = GetManifests();
                if (manifests == null)
                {
                    throw new Exception("No manifests found");
                }

                var downloadCenterRecords = AddManifestToDownloadCenterRecords(records, manifests);
                downloadCenterRecords = SelectOptaneRst(downloadCenterRecords);
                return FilterDownloadCenterRecords(downloadCenterRecords, false, osId);
            });
        }

        /// <summary>Gets the BIOS update from the sources.</summary>
        /// <param name="osId">The OS identifier.</param>
        /// <param name="productId">The Intel product identifier.</param>
        /// <param name="language">The language.</param>
        /// <param name="settings">The settings containing offline source paths.</param>
        /// <returns>The BIOS download center record, or null if none is found.</returns>
        public Task<DownloadCenterRecord> GetBios(int osId, int productId, string language, ISettings settings)
        {
            return Task.Run(() =>
            {
                var records = GetRecords(osId, productId, language, settings);
                if (records == null)
                {
                    throw new Exception($"No downloads found for osId: {osId}, language: {language}");
                }

                var manifests = GetManifests();
                if (manifests == null)
                {
                    throw new Exception("No manifests found");
                }

                var downloadCenterRecords = AddManifestToDownloadCenterRecords(records, manifests);
                downloadCenterRecords = SelectBios(downloadCenterRecords);
                downloadCenterRecords = FilterDownloadCenterRecords(downloadCenterRecords, true, osId);
                // When several BIOS records survive, the first in the filtered list, which follows
                // the dictionary's enumeration, is returned; an empty list gives null.
                var bios = downloadCenterRecords.FirstOrDefault();
                if (bios != null)
                {
                    // This writes to the manifest object held in the manifest cache, so the
                    // Asynchronous reboot type also shows on later results that include that
                    // manifest.
                    bios.Manifest.Reboot = ManifestTypes.RebootType.Asynchronous;
                }

                return bios;
            });
        }

        /// <summary>
        /// A record qualifies only if every component has at least one hardware signature and
        /// registry version detection. All returns true for an empty component list, so
        /// component-less records pass here and are removed later by FilterDownloadCenterRecords.
        /// </summary>
        private static List<DownloadCenterRecord> SelectDrivers(IEnumerable<DownloadCenterRecord> downloadRecords)
        {
            return downloadRecords.Where((record) => 
                record.Manifest.Components.All(c =>
                    c.HardwareSignatures.Count > 0 && 
                    c.VersionDetectionType == ManifestTypes.DetectionType.Registry)).ToList();
        }

        /// <summary>
        /// Mirror of the driver rule: every component needs zero hardware signatures and
        /// file-version detection.
        /// </summary>
        private static List<DownloadCenterRecord> SelectPrograms(IEnumerable<DownloadCenterRecord> downloadRecords)
        {
            return downloadRecords.Where((record) => 
                record.Manifest.Components.All(c =>
                    c.HardwareSignatures.Count == 0 && 
                    c.VersionDetectionType == ManifestTypes.DetectionType.FileVersion)).ToList();
        }

        private static List<DownloadCenterRecord> SelectOptaneRst(IEnumerable<DownloadCenterRecord> downloadRecords)
        {
            return downloadRecords.Where((record) => 
                record.Manifest.Components.All(c =>
                    c.VersionDetectionType == ManifestTypes.DetectionType.Service &&
                    (c.VersionDetectionQuery == OPTANE || c.VersionDetectionQuery == RST))).ToList();
        }

        /// <summary>
        /// A record counts as BIOS only when all of its components are BIOS components.
        /// </summary>
        private static List<DownloadCenterRecord> SelectBios(IEnumerable<DownloadCenterRecord> downloadRecords)
        {
            return downloadRecords.Where((record) => 
                record.Manifest.Components.All(c => 
                    c.Type == ManifestTypes.ComponentType.Bios)).ToList();
        }

        /// <summary>
        /// Applies the system-specific exclusions in order and returns the survivors, overwriting
        /// the component and file lists of records in place. isIntelMotherboard gates BIOS and
        /// Intel-only records; osId selects components by their OS overrides.
        /// </summary>
        private List<DownloadCenterRecord> FilterDownloadCenterRecords(IEnumerable<DownloadCenterRecord> downloadRecords, bool isIntelMotherboard, int osId)
        {
            var downloadCenterRecords = new List<DownloadCenterRecord>();
            foreach (var record in downloadRecords)
            {
                // Records that the helper flags by id are skipped before any manifest check.
                if (DownloadCenterHelper.IsIdsaDownloadRecord(record.RecordId))
                {
                    continue;
                }

                // Exclude any DownloadCenterRecords that have no components or components that have different types: BIOS, Firmware, Driver
                if (record.Manifest.Components.Count == 0 || record.Manifest.Components.Any(c => record.Manifest.Components.First().Type != c.Type))
                {
                    // Every type is compared with the first component's, so a record mixing, say,
                    // BIOS and Driver components is dropped; Count is tested first, so First()
                    // never runs on an empty list.
                    continue;
                }

                // Exclude BIOS DownloadCenterRecords if system is not an intel motherboard.
                if (record.Manifest.Components.First().Type == ManifestTypes.ComponentType.Bios && !isIntelMotherboard)
                {
                    continue;
                }

                // Exclude any DownloadCenterRecords of unique components if OS is the unique OS.
                if (record.Manifest.Components.First().Type == ManifestTypes.ComponentType.UniquePackage && _isOsLtsb)
                {
                    // _isOsLtsb reflects the SystemInformation last assigned, not a fresh read on
                    // each call.
                    continue;
                }

                // Exclude DownloadCenterRecords that are not supported on intel desktop motherboard.
                if (!isIntelMotherboard && record.Manifest.OnlyForIntelSystems)
                {
                    continue;
                }

                // Get Manifest Components with no OS overrides or with an OS override matching the OS.
                var components = record.Manifest.Components.Where(c =>
                    c.OsOverrides.Count <= 0 ||
                    !c.OsOverrides.All(x => x != (DownloadCenterTypes.OperatingSystem)osId)).ToList();
                // Example: a component with overrides for two OS values is kept only if osId, cast
                // to OperatingSystem, equals one of them, while a component with no overrides is
                // always kept. If none remain, the record is skipped before anything on it is
                // changed.
                if (components.Count == 0)
                {
                    continue;
                }

                // Update record with matching Manifest Components and remove Excluded files.
                record.Manifest.Components = components;
                // A file is kept unless its Name exactly equals an excluded name, using
                // case-sensitive comparison.
                record.Files = record.Files.Where(file =>
                    record.Manifest.ExcludedFiles.All(excludedFilename =>
                        excludedFilename != file.Name)).ToList();
                // A record whose files were all excluded is dropped, although its Components and
                // Files have already been overwritten on the cached object.
                if (record.Files.Count == 0)
                {
                    continue;
                }

                downloadCenterRecords.Add(record);
            }
            
            return downloadCenterRecords;
        }

        /// <summary>
        /// Attaches each record's manifest by matching RecordId to the manifest key and returns
        /// only records that now have one. Manifest is never reset, so a record given a manifest on
        /// an earlier call stays included.
        /// </summary>
        private static List<DownloadCenterRecord> AddManifestToDownloadCenterRecords(
            Dictionary<int, DownloadCenterRecord> downloadRecords, 
            IReadOnlyDictionary<int, Manifest> manifests)
        {
            foreach (var record in downloadRecords.Values)
            {
                if (manifests.ContainsKey(record.RecordId))
                {
                    record.Manifest = manifests[record.RecordId];
                }
            }

            // Order follows the dictionary's value enumeration, which the later FirstOrDefault in
            // GetBios relies on.
            return downloadRecords.Values
                .Where(dcr => dcr.Manifest != null)
                .ToList();
        }

        /// <summary>
        /// Loads manifests at most once per success. Result blocks this thread-pool thread inside
        /// the lock, so concurrent callers wait for a single fetch; a failed fetch throws
        /// AggregateException and a null result leaves the field null, so the next call tries
        /// again.
        /// </summary>
        private Dictionary<int, Manifest> GetManifests()
        {
            lock (_getManifestsLock)
            {
                if (_manifestsById == null)
                {
                    _manifestsById = _downloadCenterRecordSource.GetManifests().Result;
                }
            }

            // Read outside the lock; once non-null the field is never reassigned, so later callers
            // skip the fetch entirely.
            return _manifestsById;
        }

        /// <summary>
        /// Same lazy pattern as GetManifests; the arguments only matter on the call that fills the
        /// cache.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> GetRecords(int osId, string language, ISettings settings)
        {
            lock (_getRecordsLock)
            {
                if (_recordsById == null)
                {
                    _recordsById = _downloadCenterRecordSource.GetDownloadCenterRecords(osId, language, settings).Result;
                }
            }

            return _recordsById;
        }

        /// <summary>
        /// Product-specific counterpart of the other GetRecords, with its own cache field and lock.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> GetRecords(int osId, int productId, string language, ISettings settings)
        {
            lock (_getIntelRecordsLock)
            {
                if (_intelRecordsById == null)
                {
                    _intelRecordsById = _downloadCenterRecordSource.GetDownloadCenterRecords(osId, productId, language, settings).Result;
                }
            }

            return _intelRecordsById;
        }
    }
}
