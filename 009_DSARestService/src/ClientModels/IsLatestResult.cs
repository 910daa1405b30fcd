using System.Runtime.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// Whether the running version is the latest one released.
    /// </summary>
    [DataContract]
    public class IsLatestResult
    {
        [DataMember]
        public bool IsLatest { get; set; }

        [DataMember]
        public string InstalledVersion { get; set; }
    }
}
