using System.Runtime.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// One device of the scan as the client shows it: its installed driver and the update found for it.
    /// </summary>
    [DataContract]
    public class Device
    {
        /// <summary>
        /// The download center record id of the update.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// The installed version as shown to the user.
        /// </summary>
        [DataMember]
        public string CurrentDriverVersion { get; set; }

        /// <summary>
        /// The installed version as detected.
        /// </summary>
        [DataMember]
        public string UnmodifiedCurrentDriverVersion { get; set; }

        [DataMember]
        public AvailableUpdate UpdatedDriver { get; set; }
    }
}
