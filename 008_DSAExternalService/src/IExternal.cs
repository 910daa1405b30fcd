using System.ServiceModel;

namespace DSAExternalService
{
    /// <summary>
    /// The contract that External serves: its operations keep the names and actions of the
    /// contracts they are declared in (e.g. http://tempuri.org/IDetection/GetProductsAndDownloads).
    /// </summary>
    [ServiceContract]
    public interface IExternal : IDetection, IDownload, IInstall, ISelfUpdate
    {
    }
}
