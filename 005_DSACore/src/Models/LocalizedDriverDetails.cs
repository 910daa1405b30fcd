/*
 * Name and short description of a driver in one language, stored per language code by
 * DownloadRecord.
 */
using System.Runtime.Serialization;

namespace DSACore.Models
{
    [DataContract]
    public class LocalizedDriverDetails
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ShortDescription { get; set; }
    }
}
