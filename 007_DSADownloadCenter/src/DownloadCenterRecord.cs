using System;
using System.Collections.Generic;

namespace DSADownloadCenter
{
    /// <summary>
    /// One download of the download center with its files; the manifest of the same RecordId
    /// comes from the manifest list.
    /// </summary>
    public class DownloadCenterRecord
    {
        public int RecordId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public DateTime? FileDate { get; set; }
        public string Details { get; set; }
        public string ExtendedDetails { get; set; }
        /// <summary>
        /// The language the record was asked for in.
        /// </summary>
        public string Language { get; set; }
        public List<DownloadCenterFile> Files { get; set; } = new List<DownloadCenterFile>();
        public Manifest Manifest { get; set; }
    }
}
