/*
 * Install outcomes as a data contract enum; the numbers are sparse, and Failed and Cancelled reuse
 * the 1 and 9 of DownloadState.
 */
using System.Runtime.Serialization;

namespace DSACore
{
    [DataContract]
    public enum InstallationState
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Failed = 1,

        [EnumMember]
        Cancelled = 9,

        [EnumMember]
        AwaitingReboot = 12,

        [EnumMember]
        Success = 13
    }
}
