namespace DSACommunicationService
{
    using System.ServiceModel;

    /// <summary>
    /// The contract that Dsa serves: its operations keep the names and actions of the contracts
    /// they are declared in (e.g. http://tempuri.org/ISettings/SetLogDirectorySetting).
    /// </summary>
    [ServiceContract]
    public interface IDsa : ISettings, IDownload, IInstall, INotification
    {
    }
}
