/*
 * Declares the WCF contract for setting a session's download directory, which Dsa forwards to a
 * new Download.
 */
namespace DSACommunicationService
{
    using System.ServiceModel;
    using DSAUtility;
    using DSACore;
    using DSACore.WcfModels;

    [ServiceContract]
    public interface IDownload
    {

        [OperationContract]
        void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory);
    }
}
