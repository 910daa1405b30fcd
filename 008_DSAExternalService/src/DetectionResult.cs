/*
 * Data contract returned by both detection operations: the session id for later calls, the system
 * inventory root and the devices found.
 */
using DSACore;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DSAExternalService
{


    [DataContract]
    public class DetectionResult
    {
        [DataMember]
        public ulong SessionId { get; set; }
        [DataMember]
        public SystemInventoryNode Inventory { get; set; }
        [DataMember]
        public List<DSARestService.ClientModels.Device> Devices { get; set; }
    }
}
