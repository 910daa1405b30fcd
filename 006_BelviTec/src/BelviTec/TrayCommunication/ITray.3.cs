/*
 * WCF service contract with two operations: open the settings view and start an automatic scan.
 */
using System.ServiceModel;

namespace BelviTec.TrayCommunication
{
    [ServiceContract]
    public interface ITray
    {
        [OperationContract]
        void ShowSettings();

        [OperationContract]
        void StartAutoScan();    
    }
}
