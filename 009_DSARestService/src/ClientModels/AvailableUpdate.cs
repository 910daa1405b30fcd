using System.Runtime.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// An update offered to the client for one device or program.
    /// </summary>
    [DataContract]
    public class AvailableUpdate
    {
        /// <summary>
        /// The download center record id; download and install calls name the update by it.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ExtendedDescription { get; set; }

        /// <summary>
        /// The version as shown to the user.
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string UnmodifiedVersion { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public bool IsUpdate { get; set; }

        [DataMember]
        public bool UpdateAllowed { get; set; }

        /// <summary>
        /// True when the installed graphics driver is customized by the computer's maker.
        /// </summary>
        [DataMember]
        public bool Is4Id { get; set; }

        /// <summary>
        /// Formatted with the user's long date pattern.
        /// </summary>
        [DataMember]
        public string ReleaseDate { get; set; }

        [DataMember]
        public bool IsBlockedByDependency { get; set; }

        [DataMember]
        public bool PreviouslyDownloaded { get; set; }

        [DataMember]
        public int LearnMoreRecordId { get; set; }

        [DataMember]
        public string DownloadUrl { get; set; }

        [DataMember]
        public bool ShowMessagePreInstall { get; set; }

        /// <summary>
        /// A message key of the client, not a text.
        /// </summary>
        [DataMember]
        public string PreInstallMessage { get; set; }

        [DataMember]
        public bool RequirePreInstallOptIn { get; set; }
    }
}
