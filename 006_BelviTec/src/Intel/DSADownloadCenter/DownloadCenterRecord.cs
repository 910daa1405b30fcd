/*
 * Four data contracts whose DataMember properties alone are serialized; their default contract
 * namespace comes from Intel.DSADownloadCenter, so moving them changes what they match.
 */
using System;
using System.Runtime.Serialization;

// The download-center parts of an AvailableUpdate (DSACore.Models), as the client receives them, with the
// members its callers use.
namespace Intel.DSADownloadCenter
{
    [DataContract]
    public class DownloadCenterRecord
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Details { get; set; }

        /// <summary>
        /// Nullable, so a record without a release date arrives as null rather than
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? ReleaseDate { get; set; }

        [DataMember]
        public Manifest Manifest { get; set; }
    }

    [DataContract]
    public class DownloadCenterFile
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public string Hash { get; set; }

        /// <summary>
        /// The operating systems this file applies to; the array is null when the service omits it.
        /// </summary>
        [DataMember]
        public DownloadCenterTypesOperatingSystem[] OSes { get; set; }
    }

    [DataContract]
    public class Manifest
    {
        [DataMember]
        public ManifestTypesRebootType Reboot { get; set; }
    }

    [DataContract]
    public class ManifestComponent
    {
        [DataMember]
        public ManifestTypesComponentType Type { get; set; }
    }
}
