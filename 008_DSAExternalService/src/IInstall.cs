/*
 * Service contract for installs in a session: start them by record id, poll each record's status,
 * and cancel one record.
 */
using DSARestService.ClientModels;
using System.Collections.Generic;
using System.ServiceModel;


namespace DSAExternalService
{
    [ServiceContract]
    public interface IInstall
    {
        [OperationContract]
        void StartInstall(ulong sessionId, List<int> downloadIds);

        [OperationContract]
        List<InstallStatus> InstallProgress(ulong sessionId);

        [OperationContract]
        void CancelInstall(ulong sessionId, int downloadId);
    }
}
