/*
 * WCF contract for install queries and extract paths, keyed by session id and record id; Dsa
 * forwards both operations to a new Install.
 */
namespace DSACommunicationService
{
    using System.ServiceModel;
    using DSAUtility;
    using DSACore;
    using DSACore.WcfModels;

    [ServiceContract]
    public interface IInstall
    {

        [OperationContract]
        InstallDetail GetInstallDetail(ulong sessionId, int recordId);

        [OperationContract]
        void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath);
    }
}
