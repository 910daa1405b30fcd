/*
 * Service contract for the two detection operations. Each one returns the session id used by later
 * calls.
 */
using System.ServiceModel;

namespace DSAExternalService
{
    [ServiceContract]
    public interface IDetection
    {
        [OperationContract]
        DetectionResult GetProductsAndDownloads(string language, string country);

        [OperationContract]
        DetectionResult GetDownloads(string language, string country);
    }
}
