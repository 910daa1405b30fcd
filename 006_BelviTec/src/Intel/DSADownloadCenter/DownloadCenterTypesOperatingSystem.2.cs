/*
 * Operating systems listed with their numeric ids from the download center, plus Unknown at zero.
 * The ids are not in release order: WindowsVista_64bit is 42016 but WindowsVista_32bit is 42031,
 * and WindowsServer2012R2 is lower than WindowsServer2012, so never compare them to judge which is
 * newer.
 */
using System.Runtime.Serialization;

namespace Intel.DSADownloadCenter
{
    /// <summary>
    /// The Name setting makes serialized data carry DownloadCenterTypes.OperatingSystem rather than
    /// the C# enum name.
    /// </summary>
    [DataContract(Name = "DownloadCenterTypes.OperatingSystem")]
    public enum DownloadCenterTypesOperatingSystem
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        WindowsVista_32bit = 42031,

        [EnumMember]
        WindowsVista_64bit = 42016,

        [EnumMember]
        Windows7_32bit = 42655,

        [EnumMember]
        Windows7_64bit = 42656,

        [EnumMember]
        Windows8_32bit = 66975,

        [EnumMember]
        Windows8_64bit = 66976,

        [EnumMember]
        Windows81_32bit = 75237,

        [EnumMember]
        Windows81_64bit = 75941,

        [EnumMember]
        Windows10_32bit = 88001,

        [EnumMember]
        Windows10_64bit = 88002,

        [EnumMember]
        WindowsServer2008R2 = 66857,

        [EnumMember]
        WindowsServer2012 = 78186,

        [EnumMember]
        WindowsServer2012R2 = 77654,

        [EnumMember]
        WindowsServer2016 = 95957
    }
}
