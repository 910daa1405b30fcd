using System;
using System.Collections.Generic;

namespace DSADownloadCenter
{
    /// <summary>
    /// One driver or program of a manifest and the hardware it is for.
    /// </summary>
    public class ManifestComponent
    {
        public int Id { get; set; }
        public ManifestTypes.ComponentType Type { get; set; }
        /// <summary>
        /// Hardware ids the component installs for; an id may be a pattern (see
        /// DownloadCenterRecordHelper in DSACore).
        /// </summary>
        public List<string> HardwareSignatures { get; set; } = new List<string>();
        /// <summary>
        /// When not empty, one of these must also be present on the computer.
        /// </summary>
        public List<string> CompatibleHardwareSignatures { get; set; } = new List<string>();
        public ManifestTypes.DetectionType VersionDetectionType { get; set; }
        public string VersionDetectionQuery { get; set; }
        public string VersionDetectionMask { get; set; }
        public string VersionDisplayMask { get; set; }
        public string Version { get; set; }
        public DateTime? FileDate { get; set; }
        /// <summary>
        /// When not empty, the component is only for these operating systems.
        /// </summary>
        public List<DownloadCenterTypes.OperatingSystem> OsOverrides { get; set; } = new List<DownloadCenterTypes.OperatingSystem>();
    }
}
