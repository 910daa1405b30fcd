using System.Runtime.Serialization;

namespace DSACore
{
    /// <summary>
    /// Numbering skips 7 and 8. Cancelled shares 9 with InstallationState.Cancelled.
    /// </summary>
    [DataContract]
    public enum DownloadState
    {
        [EnumMember]
        Unstarted = 0,

        // The driver failed to download.
        [EnumMember]
        Failed = 1,
        
        // The driver is waiting to download.
        [EnumMember]
        Queued = 2,

        // The driver is in the middle of downloading.
        [EnumMember]
        Downloading = 3,

        // The driver has been paused while downloading.
        [EnumMember]
        Paused = 4,
        
        // The driver has finished downloading.
        [EnumMember]
        Downloaded = 5,

        // The driver only partially downloaded.
        [EnumMember]
        Partial = 6,

        // The driver download was cancelled.
        [EnumMember]
        Cancelled = 9,

        // A persisted download that was not queued by the manager and was found not to be partially downloaded.
        [EnumMember]
        Unavailable = 10,

        /// <summary>
        /// Has counterparts in DownloadStoppedState.Timeout and DownloadDriverStatus.Timeout.
        /// </summary>
        [EnumMember]
        Timeout = 11
    }
}
