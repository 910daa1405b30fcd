/*
 * Data contract for install outcomes. Its explicit values are not consecutive, for example
 * Cancelled = 9 and Success = 13.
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
