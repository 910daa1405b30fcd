/*
 * Groups operating systems and download records into one serializable result. Both lists remain
 * null until they are assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DSACore.Models
{
    [DataContract]
    public class ManualSearchResult
    {
        [DataMember]
        public List<DownloadCenterOperatingSystem> OperatingSystems { get; set; }
        [DataMember]
        public List<DownloadRecord> DownloadRecords { get; set; }
    }
}
