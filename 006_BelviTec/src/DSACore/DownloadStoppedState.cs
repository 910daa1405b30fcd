/*
 * Data contract listing the ways a download can stop: completion, cancellation, error, timeouts or
 * unavailability.
 */
using System.Runtime.Serialization;

namespace DSACore
{
    [DataContract]
    public enum DownloadStoppedState
    {
        [EnumMember]
        Complete = 0,
        /// <summary>
        /// No member has the value 1, so the numbering jumps from Complete (0) to Canceled (2).
        /// </summary>
        [EnumMember]
        Canceled = 2,
        [EnumMember]
        StoppedWithError = 3,
        [EnumMember]
        NetworkTimeoutProgressPartial = 4,
        [EnumMember]
        NetworkTimeoutProgressCleared = 5,
        [EnumMember]
        Unavailable = 6,
        [EnumMember]
        Timeout = 7
    }
}
