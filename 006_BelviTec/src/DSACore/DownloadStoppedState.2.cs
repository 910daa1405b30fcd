using System.Runtime.Serialization;

namespace DSACore
{
    /// <summary>
    /// Why a download stopped. Only Partial and NetworkTimeoutProgressPartial describe preserved
    /// progress.
    /// </summary>
    [DataContract]
    public enum DownloadStoppedState
    {
        [EnumMember]
        Complete = 0,

        [EnumMember]
        Partial = 1,

        [EnumMember]
        Canceled = 2,

        [EnumMember]
        StoppedWithError = 3,

        // IE 'time-out' that happens when download is paused for too long and server connection is lost. Progress for partial
        // downloads is preserved and resume is possible.
        [EnumMember]
        NetworkTimeoutProgressPartial = 4,

        // IE 'time-out' that happens when download is paused for too long and server connection is lost. All progress is
        // lost and resume is not possible.
        [EnumMember]
        NetworkTimeoutProgressCleared = 5,

        // A persisted download that was not queued by the manager and was found not to be partially downloaded.
        [EnumMember]
        Unavailable = 6,

        /// <summary>
        /// Separate from the two NetworkTimeout members, and carries no detail on whether progress
        /// survived.
        /// </summary>
        [EnumMember]
        Timeout = 7
    }
}
