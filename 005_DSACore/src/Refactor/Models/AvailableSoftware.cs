/*
 * AvailableSoftware pairs one download-center record and one manifest component with what was
 * found on the system, and exposes their data as properties. It also derives display and
 * comparison forms of both the offered and the installed version through masks. Setting
 * MatchedDriver copies that driver's version into InstalledVersion, which the display and
 * comparison readers then mask. ApplyComparisonMask turns a version string into an int array,
 * using either the component's detection mask or a generated one, and AvailableSoftwareComparer
 * orders items by those arrays and then by release date. Several properties dereference
 * DownloadCenterRecord or Component without a null check, so both must be set before those
 * properties are read.
 */
using DSADownloadCenter;
using System.Linq;
using System.IO;
using DSAUtility;
using System;
using System.Collections.Generic;
using System.Text;
using DSACore.Controllers.Network;
using DSACore.Helpers;

namespace DSACore.Models
{
    public class AvailableSoftware
    {
        #region "Public Declarations"

        public string ArchiveExtractPath { get; set; }
        /// <summary>
        /// Like Details, ExtendedDetails, Name and RecordId, this reads DownloadCenterRecord
        /// directly, so it throws while no record is assigned.
        /// </summary>
        public string CommandParameters => DownloadCenterRecord.Manifest.CommandParameters;
        public ManifestComponent Component { get; set; }
        public ManifestTypes.ComponentType ComponentType => Component.Type;
        /// <summary>
        /// Component.Type is read with no null check, so this property and ComponentType need
        /// Component to be set.
        /// </summary>
        public SystemReportCategory Category => SystemReportHelper.CategoryFromComponentType(Component.Type);
        public DownloadCenterRecord DownloadCenterRecord { get; set; }
        public string DownloadUrl => File?.Url;
        public string DcRecordUrl => $"https://downloads.example/download/{RecordId}";
        public string Details => DownloadCenterRecord.Details;
        public string DeviceName => MatchedDevice?.Name;
        public string DeviceHardwareId => MatchedDevice?.HardwareIds?.FirstOrDefault();
        public string DisplayInstalledVersion
        {
            get
            {
                // With no display mask, the raw installed version is returned as is, and it may be
                // null.
                if (Component?.VersionDisplayMask == null)
                {
                    return InstalledVersion;
                }

                if (InstalledVersion == null)
                {
                    DsaUtility.Logging.TraceWarning($"Cannot apply display mask {Component.VersionDisplayMask} to null.", GetType(), nameof(ApplyDisplayMask), nameof(DisplayInstalledVersion));
                    return null;
                }

                // The "None" marker is passed through unmasked so it is never treated as a
                // version.
                if (InstalledVersion == "None")
                {
                    return InstalledVersion;
                }

                return ApplyDisplayMask(InstalledVersion);
            }
        }
        /// <summary>
        /// A null Version is turned into an empty string by ApplyDisplayMask, so it displays as ""
        /// rather than null.
        /// </summary>
        public string DisplayVersion => ApplyDisplayMask(Version);
        public string ExtendedDetails => DownloadCenterRecord.ExtendedDetails;
        public string FileName => File?.Name;
        public string FileHash => File?.Hash;
        /// <summary>
        /// FileSize reads 0 when no file is attached.
        /// </summary>
        public long FileSize => File != null ? File.Size : 0;
        /// <summary>
        /// The component's own file date wins, then the record's, and DateTime.MinValue is used
        /// when neither has one.
        /// </summary>
        public DateTime FileDate =>
            Component?.FileDate != null
                ? Component.FileDate.Value
                : DownloadCenterRecord?.FileDate ?? DateTime.MinValue;
        public string InstalledVersion { get; set; }
        /// <summary>
        /// True only for a software component that has no matched device, or whose matched device
        /// has a null DeviceId.
        /// </summary>
        public bool IsSoftwareUpdate =>
            ComponentType == ManifestTypes.ComponentType.Software &&
            MatchedDevice?.DeviceId == null;

        public bool IsUpdate { get; internal set; }
        public bool IsBlockedByDependency { get; internal set; }
        public bool RunDism { get; set; }
        public AvailableSoftwareType Type { get; set; }
        public bool IsOptaneCapable { get; set; }
        /// <summary>
        /// A dependency block always forbids the update. For graphics, the update is allowed only
        /// when the matched driver is not OEM customized. In every other case it is allowed.
        /// Reading Driver.IsOemCustomized may run driver detection the first time it is read.
        /// </summary>
        public bool UpdateAllowed =>
            IsBlockedByDependency ? false
            : IsMatchedInstalledGraphicsDriverOemCustomized.HasValue ? !IsMatchedInstalledGraphicsDriverOemCustomized.Value
            : true;

        public bool? IsMatchedInstalledGraphicsDriverOemCustomized =>
            ComponentType == ManifestTypes.ComponentType.Graphics
                ? MatchedDriver?.IsOemCustomized
                : null;

        /// <summary>
        /// Gets DownloadCenterRecord.RecordId.
        /// </summary>
        public int RecordId => DownloadCenterRecord.RecordId; 

        public int LearnMoreRecordId { get; set; }
        public string Name => DownloadCenterRecord.Name;
        /// <summary>
        /// With no record date this falls back to the current time, so the value changes between
        /// reads.
        /// </summary>
        public DateTime ReleaseDate => DownloadCenterRecord.ReleaseDate ?? DateTime.Now;
        public bool PreviouslyDownloaded { get; set; }
        /// <summary>
        /// The component's version takes precedence over the record's version.
        /// </summary>
        public string Version => Component?.Version ?? DownloadCenterRecord?.Version;

        #endregion "Public Declarations"

        #region "Internal Declarations"

        public ThreadedDownloadRestController ThreadedDownload { get; set; }

        #endregion "Internal Declarations"

        #region "Private Declarations"

        private Driver _matchedDriver;

        #endregion "Private Declarations"

        #region "Device Driver"

        public Device MatchedDevice { get; set; }

        public Driver MatchedDriver
        {
            get => _matchedDriver;
            // Assigning a driver overwrites InstalledVersion with the driver's version, and
            // assigning null clears it. A later direct set of InstalledVersion wins.
            set
            {
                _matchedDriver = value;
                InstalledVersion = MatchedDriver?.Version?.ToString();
            }
        }

        #endregion "Device Driver"

        #region "Rest API Implementation"

        public DownloadCenterFile File { get; set; }

        #endregion "Rest API Implementation"

        #region "DCApp"
        internal InstallationInfo InstallationInfo { get; set; }

        public InstallationStatus InstallationStatus { get; set; }
        #endregion "DCApp"

        /// <summary>
        /// Gets the version masked for comparison.
        /// </summary>
        internal int[] ComparisonVersionArray => ApplyComparisonMask(Version);

        /// <summary>
        /// Like ComparisonVersionArray, this re-runs the mask on every read.
        /// </summary>
        internal int[] ComparisonInstalledVersionArray => ApplyComparisonMask(InstalledVersion);

        /// <summary>
        /// The result is "RecordId:Type/Id", "RecordId:No Component", or "No DownloadCenterRecord".
        /// </summary>
        public override string ToString()
        {
            if (DownloadCenterRecord != null && Component != null)
            {
                return $"{DownloadCenterRecord.RecordId}:{Component.Type}/{Component.Id}";
            }
            else if (DownloadCenterRecord != null && Component == null)
            {
                return $"{DownloadCenterRecord.RecordId}:No Component";
            }
            else
            {
                return $"No DownloadCenterRecord";
            }
        }

        public AvailableSoftware()
        {
            InstallationInfo = new InstallationInfo();
        }

        /// <summary>
        /// Comparing uneven arrays and/or with empty values or non-number values can yield unexpected results, so this
        /// function always returns masked arrays made up of nothing but numbers.
        /// 
        /// The system inventory info doesn't have any masks, so mask the incoming version as well.
        /// </summary>
        /// <param name="versionNoMask"> any version string.</param>
        /// <returns>masked array as explained above.  </returns>
        public int[] ApplyComparisonMask(string versionNoMask)
        {
            // A null version is masked as an empty string, while "None" yields an empty array at
            // once.
            if (versionNoMask == null)
            {
                versionNoMask = string.Empty;
                DsaUtility.Logging.TraceWarning("Null version; changed to empty string", GetType(), "", nameof(ApplyComparisonMask));
            }
            else if (versionNoMask == "None")
            {
                return new int[0];
            }

            string mask = null;
            bool isGeneratedMask = false;

            if (Component?.VersionDetectionMask == null)
            {
                // No mask given, so build one from the first valid version part
                MaskController maskController = new MaskController();
                // Parts are split on spaces, and the first part that IsValidInput accepts sets the
                // mask shape. For example, "27.20.100.8681" has four dot-separated parts, so it
                // gets "O." four times, and removing the final dot gives "O.O.O.O".
                foreach (string versionPart in versionNoMask.Split(' '))
                {
                    if (maskController.IsValidInput(versionPart))
                    {
                        mask = versionPart.Split('.').Aggregate(
                            new StringBuilder(),
                            (sb, element) => sb.Append("O."),
                            sb => sb.Remove(sb.Length - 1, 1).ToString());
                        isGeneratedMask = true;
                        break;
                    }
                }

                // If no part is valid, for example with an empty input, no mask can be built, so
                // an empty array is returned.
                if (mask == null)
                {
                    return new int[0];
                }
            }
            else
            {
                mask = Component.VersionDetectionMask;
            }

            try
            {
                // Mask as requested
                int[] maskedArray = new MaskController().ApplyMaskForComparison(versionNoMask, mask, isGeneratedMask);
                // A null result is logged and falls through to the empty array below.
                if (maskedArray != null)
                {
                    return maskedArray;
                }

                DsaUtility.Logging.TraceError($"Failed to apply comparison mask {mask} to {versionNoMask}", GetType(), "", nameof(ApplyComparisonMask));
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError($"Failed to apply comparison mask {mask} to {versionNoMask}", ex, GetType(), "", nameof(ApplyComparisonMask));
            }

            // Every failure path ends here, so callers always get a non-null array and the
            // comparer never sees null.
            return new int[0];
        }

        /// <summary>
        /// Display the overridden version
        /// </summary>
        /// <param name="versionNoMask">Any version string.</param>
        /// <returns>the masked version, or the input when no mask applies.</returns>
        public string ApplyDisplayMask(string versionNoMask)
        {
            // A null version becomes an empty string, so a null input returns "".
            if (versionNoMask == null)
            {
                versionNoMask = string.Empty;
                DsaUtility.Logging.TraceWarning("Null version; changed to empty string", GetType(), "", nameof(ApplyDisplayMask));
            }
            else if (versionNoMask == "None")
            {
                return versionNoMask;
            }

            try
            {
                // Without a display mask the method returns the input unchanged.
                if (Component?.VersionDisplayMask != null)
                {
                    // Mask for DSA to show to the user
                    string maskedVersion = new MaskController().ApplyMaskForDisplay(versionNoMask, Component.VersionDisplayMask, "x");
                    if (maskedVersion != null)
                    {
                        return maskedVersion;
                    }

                    DsaUtility.Logging.TraceError($"Failed to apply display mask {Component.VersionDisplayMask} to {versionNoMask}", GetType(), "", nameof(ApplyDisplayMask));
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError($"Failed to apply display mask {Component?.VersionDisplayMask} to {versionNoMask}", ex, GetType(), "", nameof(ApplyDisplayMask));
            }

            // The unmasked input is returned when there is no mask, when the mask returns null, or
            // when it throws.
            return versionNoMask;
        }
    }

	/// <summary>
	/// Compares available software by masked version, then by release date.
	/// </summary>
	class AvailableSoftwareComparer : IComparer<AvailableSoftware>
	{
		/// <summary>
		/// Items sort ascending by masked version, and equal versions sort by earlier release date
		/// first.
		/// </summary>
		public int Compare(AvailableSoftware au1, AvailableSoftware au2)
		{
			// A null on either side counts as equal, so such items keep no defined order.
			if (au1 == null || au2 == null)
			{
				return 0;
			}

			// The arrays are never null, because ApplyComparisonMask returns an empty array on any
			// failure.
			var comparison = Common.CompareVersionsViaArray(au1.ComparisonVersionArray, au2.ComparisonVersionArray);
			if (comparison != 0)
			{
				return comparison;
			}
			else
			{
				// Versions are the same, so compare by release date.
				return au1.ReleaseDate.CompareTo(au2.ReleaseDate);
			}
		}
	}
}
