/*
 * Data contract for component categories, serialized under the name "ManifestTypes.ComponentType".
 * Its values run consecutively from Unknown = 0 to OtherDownloads = 13.
 */
using System.Runtime.Serialization;

namespace Intel.DSADownloadCenter
{
    [DataContract(Name = "ManifestTypes.ComponentType")]
    public enum ManifestTypesComponentType 
    {
        /// <summary>
        /// Unknown is 0, so it is the value any uninitialized field of this enum holds.
        /// </summary>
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
        LAN =7 ,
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
        OtherDownloads = 13
    }
}
