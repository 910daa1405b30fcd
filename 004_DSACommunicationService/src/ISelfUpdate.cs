/*
 * WCF service contract exposing two remote calls: a boolean "is latest" check and version details.
 */
using System.ServiceModel;
using DSACore.WcfModels;
namespace DSACommunicationService
{
    [ServiceContract]
    public interface ISelfUpdate
    {
        [OperationContract]
        bool IsLatestDsa();
        [OperationContract]
        DsaVersionDetails GetVersionDetails();
    }
}
