/*
 * WCF contract of setters for application-wide settings, each taking one value and returning
 * nothing. The Dsa implementation logs and drops any exception, so a call that returns normally
 * does not prove the setting was stored.
 */
namespace DSACommunicationService
{
    using System.ServiceModel;
    using DSAUtility;
    using DSACore;
    using DSACore.WcfModels;

    [ServiceContract]
    public interface ISettings
    {

        [OperationContract]
        void SetLogDirectorySetting(string value);

        [OperationContract]
        void SetDownloadDirectorySetting(string value);

        [OperationContract]
        void SetConcurrentDownloadsSetting(int value);

        [OperationContract]
        void SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency value);

        [OperationContract]
        void SetLanguageSetting(LanguageSetting value);

        [OperationContract]
        void SetSourceEnvironmentSetting(SourceEnvironment value);

        [OperationContract]
        void SetOverrideIntelDetectionSetting(bool value);
    }
}
