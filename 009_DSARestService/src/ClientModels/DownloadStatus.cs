using System.Runtime.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// Progress of one download of a session.
    /// </summary>
    [DataContract]
    public class DownloadStatus
    {
        /// <summary>
        /// The download center record id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public long BytesDownloaded { get; set; }

        /// <summary>
        /// The value of DSACore.DownloadState.
        /// </summary>
        [DataMember]
        public int Status { get; set; }
    }
}
