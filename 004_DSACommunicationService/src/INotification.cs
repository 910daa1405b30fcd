/*
 * WCF contract through which clients read the details of the last automatic scan.
 */
namespace DSACommunicationService
{
    using System.ServiceModel;
    using DSAUtility;
    using DSACore;
    using DSACore.WcfModels;

    [ServiceContract]
    public interface INotification
    {

        [OperationContract]
        AutoDetectDetails GetLastScanDetails();
    }
}
