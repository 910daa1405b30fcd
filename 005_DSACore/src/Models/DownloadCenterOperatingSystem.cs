using System.Runtime.Serialization;

namespace DSACore.Models
{
    /// <summary>
    /// An operating system of the download center: its id, name and what it is matched by
    /// (Version "major.minor", bitness, server or not).
    /// </summary>
    [DataContract]
    public class DownloadCenterOperatingSystem
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public bool Is64Bit { get; set; }

        [DataMember]
        public bool IsServer { get; set; }
    }
}
