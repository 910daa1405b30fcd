/*
 * WCF contract exposing one self-update operation that returns a SelfUpdateResult outcome.
 */
using DSACore;
using DSACore.WcfModels;
using System.ServiceModel;

namespace DSAUpdateCommunicationService
{
    [ServiceContract]
    public interface ISelfUpdate
    {
        [OperationContract]
        SelfUpdateResult SelfUpdate();
    }
}
