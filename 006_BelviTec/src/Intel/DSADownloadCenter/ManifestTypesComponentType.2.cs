/*
 * Driver component categories as a data contract enum, with Unknown at zero as the default for an
 * unset value.
 */
using System.Runtime.Serialization;

namespace Intel.DSADownloadCenter
{
    /// <summary>
    /// The Name setting makes serialized data carry ManifestTypes.ComponentType instead of the C#
    /// enum name.
    /// </summary>
    [DataContract(Name = "ManifestTypes.ComponentType")]
    public enum ManifestTypesComponentType
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Audio = 1,

        [EnumMember]
        BIOS = 2,

        [EnumMember]
        Bluetooth = 3,

        [EnumMember]
        Chipset = 4,

        [EnumMember]
        Graphics = 5,

        [EnumMember]
        Infrared = 6,

        [EnumMember]
        LAN = 7,

        [EnumMember]
        ME = 8,

        [EnumMember]
        RAID = 9,

        [EnumMember]
        USB = 10,

        [EnumMember]
        Wireless = 11,

        [EnumMember]
        OtherDrivers = 12,

        [EnumMember]
        OtherDownloads = 13,
    }
}
