using System.Collections.Generic;

namespace DSADownloadCenter
{
    /// <summary>
    /// How DSA detects, picks and installs the download of RecordId.
    /// </summary>
    public class Manifest
    {
        public int? RecordId { get; set; }
        public List<ManifestComponent> Components { get; set; } = new List<ManifestComponent>();
        public bool OnlyForIntelSystems { get; set; }
        /// <summary>
        /// Names of the record's files that are never offered.
        /// </summary>
        public List<string> ExcludedFiles { get; set; } = new List<string>();
        public ManifestTypes.RebootType Reboot { get; set; }
        public string CommandParameters { get; set; }
    }
}
