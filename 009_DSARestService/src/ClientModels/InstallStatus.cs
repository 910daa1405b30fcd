using System.Runtime.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// Progress of one install of a session.
    /// </summary>
    [DataContract]
    public class InstallStatus
    {
        /// <summary>
        /// The download center record id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The value of DSACore.InstallationStatus.
        /// </summary>
        [DataMember]
        public int Status { get; set; }
    }
}
