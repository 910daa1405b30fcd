/*
 * Data contracts for WCF calls: auto-scan results, the details needed to install a downloaded
 * file, and the details of a DSA release. DataContractSerializer writes only the members marked
 * DataMember.
 */
using System;
using System.Runtime.Serialization;

namespace DSACore.WcfModels
{
    [DataContract]
    public class AutoDetectDetails
    {
        /// <summary>
        /// Number of Ticks since AutoScan ran.
        /// </summary>
        [DataMember]
        public long Ticks { get; set; }

        /// <summary>
        /// Number of Available Updates.
        /// </summary>
        [DataMember]
        public int AvailableUpdates { get; set; }

        /// <summary>
        /// Was the Last AutoScan from a UserInitiated Scan.
        /// </summary>
        [DataMember]
        public bool UserInitiatedScan { get; set; }
    }

    /// <summary>
    /// Pairs the folder, name, size and hash of a downloaded file with a hardware signature and the
    /// command parameters.
    /// </summary>
    [DataContract]
    public class InstallDetail
    {
        [DataMember]
        public string DownloadDirectory { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public string FileHash { get; set; }

        [DataMember]
        public string HardwareSignature { get; set; }

        [DataMember]
        public string CommandParameters { get; set; }
    }

    [DataContract]
    public class DsaVersionDetails
    {
        [DataMember]
        public Version VersionNumber { get; set; }

        [DataMember]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Held as an int, so its range ends at int.MaxValue, unlike the long FileSize of
        /// InstallDetail.
        /// </summary>
        [DataMember]
        public int DownloadSize { get; set; }

        [DataMember]
        public string DownloadHash { get; set; }

        [DataMember]
        public DateTime ReleaseDate { get; set; }
    }
}
