/*
 * Data contract for install results, numbered implicitly from Success = 0 to Canceled = 4.
 */
using System.Runtime.Serialization;

namespace DSACore
{
    [DataContract]
    public enum InstallationStatus
    {
        [EnumMember]
        Success,
        [EnumMember]
        Failed,
        [EnumMember]
        MissingPrerequisite,
        /// <summary>
        /// AwaitingReboot is 3 here but 12 in InstallationState, so these two enums can't be
        /// converted by number.
        /// </summary>
        [EnumMember]
        AwaitingReboot,
        [EnumMember]
        Canceled
    }
}
