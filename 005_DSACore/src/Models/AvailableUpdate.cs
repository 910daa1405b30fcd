/*
 * Wraps one candidate update by combining a download record, a manifest component, a detected
 * device and driver, and a file, and exposes most of their values as pass-through properties.
 * Version strings go through masks: ApplyComparisonMask turns a version into an int array for
 * ordering, and ApplyDisplayMask formats it for showing. On null, "None" or a mask failure, both
 * log and return an empty array or the unmasked string instead of throwing.
 * AvailableUpdateComparer orders updates by those comparison arrays and then by release date.
 * Several properties read DownloadCenterRecord or Component without null checks, so both must be
 * assigned before those properties are read.
 */
using System;
using System.Linq;
using DSAUtility;
using System.Collections.Generic;
using DSADownloadCenter;
using Newtonsoft.Json;
using DSADownloadCenter.ManifestTypes;

namespace DSACore.Models
{
    public class AvailableUpdate
    {
        /// <summary>
        /// Unlike Version and FileDate, this reads Component without a null check, so Component
        /// must be set first.
        /// </summary>
        public ComponentType ComponentType => Component.Type;
        public SystemReportTypes.Category Category => SystemReportTypes.
                    CategoryFromComponentType(Component.Type);
        public bool IsSelectedForDownload { get; internal set; }
        public string Name => DownloadCenterRecord.Name;
        public int RecordId => DownloadCenterRecord.RecordId;
        public int LearnMoreRecordId { get; set; }
        public string Details => DownloadCenterRecord.Details;
        public string ExtendedDetails => DownloadCenterRecord.ExtendedDetails;
        /// <summary>
        /// An undated record reports the time of the read, so in AvailableUpdateComparer it ranks
        /// later than any dated past release.
        /// </summary>
        public DateTime ReleaseDate => DownloadCenterRecord.ReleaseDate ?? DateTime.Now;
        public string DeviceName => Device?.Name;
        public string HardwareSignature => Device?.Signature;
        public bool UpdateAllowed
        {
            get
            {
                // A dependency block overrides everything else. Otherwise a BIOS component whose
                // driver reports Is4Id gives false, and any other case gives true.
                if (IsBlockedByDependency)
                {
                    return false;
                }
                return ComponentType != ComponentType.BIOS || !Is4Id;
            }
        }
        public bool Is4Id
        {
            get
            {
                // The presense of this info is dependent upon SystemReportManager::CompleteDriverDetection.
                return (Driver?.Is4Id ?? false) && Component.Type == ComponentType.BIOS;
            }
        }
        public long FileSize => File?.Size ?? 0;
        public DateTime FileDate
        {
            get
            {
                // Prefers the component's own date, then the record's date, and falls back to
                // DateTime.MinValue when neither has one.
                if (Component?.FileDate.HasValue == true)
                {
                    return Component.FileDate.Value;
                }
                return DownloadCenterRecord?.FileDate ?? DateTime.MinValue;
            }
        }
        public string FileName => File?.Name;
        public string FileHash => File?.Hash;
        public string DisplayVersion => ApplyDisplayMask(Version);
        /// <summary>
        /// The component's version wins over the record's, and this value feeds both DisplayVersion
        /// and ComparisonVersionArray.
        /// </summary>
        public string Version => Component?.Version ?? DownloadCenterRecord?.Version;
        public string DisplayInstalledVersion
        {
            get
            {
                // With no display mask the raw installed version is returned, even when it is null
                // or "None". With a mask, null logs a warning and returns null, and "None" passes
                // through unmasked.
                if (Component?.VersionDisplayMask == null)
                {
                    return InstalledVersion;
                }
                if (InstalledVersion == null) {
                    DsaUtility.Logging.TraceWarning(
                        $"Cannot apply display mask {Component.VersionDisplayMask} to null.", GetType());
                    return null;
                }
                return InstalledVersion != "None" ? ApplyDisplayMask(InstalledVersion) : InstalledVersion;
            }
        }
        private string _installedVersion;
        /// <summary>
        /// A value set explicitly overrides the driver-detected version, and assigning null brings
        /// the fallback back.
        /// </summary>
        public string InstalledVersion {
            get => _installedVersion ?? Driver?.Version;
            set => _installedVersion = value;
        }
        public bool IsBlockedByDependency { get; internal set; }
        public string CommandParameters => DownloadCenterRecord.Manifest.CommandParameters;
        [JsonIgnore]
        public string ArchiveExtractPath { get; set; }
        [JsonIgnore]
        public bool PreviouslyDownloaded { get; set; }
        [JsonIgnore]
        public bool IsSoftwareUpdate => ComponentType == ComponentType.Utility && HardwareSignature == null;
        [JsonIgnore]
        public bool RunDism { get; set; }
        [JsonIgnore]
        public string DownloadUrl => File?.Url;
        [JsonIgnore]
        public string DcRecordUrl => $"https://downloadcenter.intel.com/download/{RecordId}";
        [JsonIgnore]
        public ManifestComponent Component { get; set; }
        [JsonIgnore]
        internal DownloadCenterRecord DownloadCenterRecord { get; set; }
        [JsonIgnore]
        internal Device Device { get; set; }
        [JsonIgnore]
        internal Driver Driver { get; set; }
        [JsonIgnore]
        internal DownloadCenterFile File { get; set; }
        [JsonIgnore]
        internal InstallationInfo InstallationInfo { get; set; }
        [JsonIgnore]
        internal InstallationStatus InstallationStatus { get; set; }
        [JsonIgnore]
        internal int[] ComparisonVersionArray => ApplyComparisonMask(Version);
        [JsonIgnore]
        internal int[] ComparisonInstalledVersionArray => ApplyComparisonMask(InstalledVersion);
        [JsonIgnore]
        internal ThreadedDownloadRestController ThreadedDownload { get; set; }

        public override string ToString()
        {
            if(DownloadCenterRecord != null && Component != null)
            {
                return $"{DownloadCenterRecord.RecordId}:{Component.Type}/{Component.Id}";
            }
            if(DownloadCenterRecord != null && Component == null)
            {
                return $"{DownloadCenterRecord.RecordId}:No Component";
            }
            return $"No DownloadCenterRecord";
        }
        public AvailableUpdate()
        {
            // Only InstallationInfo is created here. Every other reference starts null until a
            // caller assigns it.
            InstallationInfo = new InstallationInfo();
        }

        /// <summary>
        /// Returns an empty array for "None", for input with no acceptable token when there is no
        /// detection mask, and on any masking failure. Null input becomes an empty string before
        /// any masking.
        /// </summary>
        public int[] ApplyComparisonMask(string versionNoMask)
        {
            if(versionNoMask == null){
                versionNoMask = String.Empty;
                DsaUtility.Logging.TraceWarning("Null version; changed to empty string", GetType());
            }
            else if(versionNoMask == "None"){
                return new int[0]; // comparison gives upgrade for N/A to proper version
            }

            string mask = null;
            // Only a mask built here from the version itself uses case-insensitive matching. A
            // detection mask taken from the component does not.
            bool caseInsensitve = false;
            if (Component?.VersionDetectionMask == null)
            {
                // If we don't have a mask, custom build one for our version number.
                foreach (string testMask in versionNoMask.Split(' ')) {
                    // The first space-separated token that IsValidInput accepts decides the mask
                    // shape. For "Build 1.2.3", if only "1.2.3" is accepted, the mask becomes
                    // "O.O.O".
                    if (new MaskController().IsValidInput(testMask)) {
                        // The aggregate appends "O." once per dot-separated segment, and the
                        // result selector then drops the trailing dot.
                        mask = (testMask.Split('.').Aggregate(
                            new System.Text.StringBuilder(),
                            (sb, element) => sb.Append("O."),
                            sb => sb.Remove(sb.Length - 1, 1).ToString()));
                        caseInsensitve = true;
                        break;
                    }
                }
                if (mask == null) {
                    return new int[0];
                }
            }
            else
            {
                // The Component.VersionDetectionMask can have multiple masks hack for broken DC Sept 2014 brakes (both for storage devices)
                // Broken mask case:		2.5
                //							9.2.7.1008.13
                // This bad format was causing the update detection to fail in DSA. Please put it back to your format of :
                // Working mask case:		2.5.0.0.0
                //							9.2.7.1008.13.0
                mask = Component.VersionDetectionMask;
            }
            // A null result and a thrown exception are both only logged, and both fall through to
            // the empty array at the end.
            try
            {
            
                // Return version info while also applying given mask
                int[] intMask = new MaskController().ApplyMaskForComparison(versionNoMask, mask, caseInsensitve);
                if (intMask != null)
                {
                    return intMask;
                }
                else
                {
                    DsaUtility.Logging.TraceError(
                        $"Failed to apply comparison mask {mask} to {versionNoMask}",
                        GetType());
                }
            }
            catch (System.Exception e)
            {
                DsaUtility.Logging.TraceError(
                    $"Failed to apply comparison mask {mask} to {versionNoMask}", e,
                    GetType());
            }

            return new int[0];
        }

        /// <summary>
        /// Returns the input unchanged when there is no display mask, when masking yields null, or
        /// when masking throws. A null input therefore comes back as an empty string, not null.
        /// </summary>
        public string ApplyDisplayMask(string versionNoMask)
        {
            if (versionNoMask == null)
            {
                versionNoMask = String.Empty;
                DsaUtility.Logging.TraceWarning("Null version; changed to empty string", GetType());
            }
            else if (versionNoMask == "None")
            {
                // Returning "None" untouched keeps it readable as a marker instead of pushing it
                // through the mask.
                return versionNoMask;
            }

            try
            {
                if (Component?.VersionDisplayMask != null)
                {

                    // Return version info while also applying given mask
                    string displayVersion = new MaskController().ApplyMaskForDisplay(versionNoMask,
                        Component.VersionDisplayMask, "x");
                    if (displayVersion != null)
                    {
                        return displayVersion;
                    }
                    else
                    {
                        DsaUtility.Logging.TraceError(
                            $"Failed to apply display mask {Component.VersionDisplayMask} to {versionNoMask}",
                            GetType());
                    }
                }
            }
            catch (System.Exception e)
            {
                DsaUtility.Logging.TraceError(
                    $"Failed to apply display mask {Component?.VersionDisplayMask} to {versionNoMask}", e,
                    GetType());
            }

            return versionNoMask;
        }
    }

    internal class AvailableUpdateComparer : IComparer<AvailableUpdate>
    {
        /// <summary>
        /// Treats a null on either side as equal to anything, so nulls keep no defined position in
        /// a sort.
        /// </summary>
        public int Compare(AvailableUpdate au1, AvailableUpdate au2)
        {
            if ( (au1 == null) || (au2 == null) )
                return 0;

            // Release date decides only when the version arrays compare equal. DateTime.CompareTo
            // then puts the earlier release first in an ascending sort.
            int compare = DetectionFlowController.CompareVersionsViaArray(au1.ComparisonVersionArray, au2.ComparisonVersionArray);
	        if (compare != 0)
		        return compare;
	        else
		        return au1.ReleaseDate.CompareTo(au2.ReleaseDate);
        }
    }
}
