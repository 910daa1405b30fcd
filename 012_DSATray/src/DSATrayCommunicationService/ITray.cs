using System.ServiceModel;

namespace DSATrayCommunicationService
{
    /// <summary>
    /// WCF contract of the tray's own service, hosted by the tray at Common.TRAY_SERVICE_ENDPOINT;
    /// the service helper's stoptray calls it through DSATrayCommunicationServiceProxy.ITray, so
    /// both ends must match it.
    /// </summary>
    [ServiceContract]
    public interface ITray
    {
        /// <summary>
        /// Ends the tray application.
        /// </summary>
        [OperationContract]
        void Stop();
    }
}
