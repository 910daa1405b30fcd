/*
 * Service contract for downloads in a session: start them by record id, poll each record's size,
 * bytes and status, and cancel one.
 */
using DSARestService.ClientModels;
using System.Collections.Generic;
using System.ServiceModel;


namespace DSAExternalService
{
    [ServiceContract]
    public interface IDownload
    {
        [OperationContract]
        void StartDownload(ulong sessionId, List<int> downloadIds);

        [OperationContract]
        List<DownloadStatus> DownloadProgress(ulong sessionId);

        [OperationContract]
        void CancelDownload(ulong sessionId, int downloadId);
    }
}
