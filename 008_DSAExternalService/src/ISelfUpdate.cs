/*
 * Service contract with a single operation for the self-update latest-version check.
 */
using DSARestService.ClientModels;
using System.ServiceModel;


namespace DSAExternalService
{
    [ServiceContract]
    public interface ISelfUpdate
    {
        [OperationContract]
        IsLatestResult IsLatest();
    }
}
