/*
 * WCF service contract with two parameterless operations: one shows settings, the other starts an
 * automatic scan.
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
