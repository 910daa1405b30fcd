/*
 * Automatic scan schedule choices, from never to monthly, as a data contract enum that can cross
 * WCF.
 */
using System.Runtime.Serialization;

namespace DSACore
{
    [DataContract]
    public enum AutoCheckScanFrequency
    {
        [EnumMember]
        Never = 0,

        [EnumMember]
        Daily = 1,

        [EnumMember]
        Weekly = 2,

        [EnumMember]
        Monthly = 3
    }
}
