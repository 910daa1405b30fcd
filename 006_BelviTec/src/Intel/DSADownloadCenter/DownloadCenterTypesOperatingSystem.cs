/*
 * Data contract that maps operating system variants to fixed numeric ids, with Unknown as 0. The
 * DataContract name is set to "DownloadCenterTypes.OperatingSystem", so serialized data carries
 * that contract name rather than the enum's own name.
 */
using System.Runtime.Serialization;

namespace Intel.DSADownloadCenter
{
    [DataContract(Name = "DownloadCenterTypes.OperatingSystem")]
    public enum DownloadCenterTypesOperatingSystem
    {
        [EnumMember]
        Unknown = 0,
        
        /// <summary>
        /// Ids are set explicitly and are not in ascending order (Vista 32-bit is 42031 but Vista
        /// 64-bit is 42016), so comparing members by value does not rank versions.
        /// </summary>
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

        //Windows 8.1
        [EnumMember]
        Windows81_32bit = 75237,

        [EnumMember]
        Windows81_64bit = 75941,

        //Windows 10
        [EnumMember]
        Windows10_32bit = 88001,

        [EnumMember]
        Windows10_64bit = 88002,

        //Windows Server 2008 R2
        [EnumMember]
        WindowsServer2008R2 = 66857,

        //Windows Server 2012
        [EnumMember]
        WindowsServer2012 = 78186,

        //Windows Server 2012 R2
        [EnumMember]
        WindowsServer2012R2 = 77654,

        //Windows Server 2016
        [EnumMember]
        WindowsServer2016 = 95957,
    }
}
