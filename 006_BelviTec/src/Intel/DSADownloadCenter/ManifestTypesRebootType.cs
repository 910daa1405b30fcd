/*
 * Data contract named "ManifestTypes.RebootType", numbered implicitly: None = 0, Deferred = 1,
 * Immediate = 2.
 */
using System.Runtime.Serialization;

namespace Intel.DSADownloadCenter
{
    [DataContract(Name = "ManifestTypes.RebootType")]
    public enum ManifestTypesRebootType
    {
        [EnumMember]
        None,

        [EnumMember]
        Deferred,

        [EnumMember]
        Immediate
    }

}
