namespace DSACommunicationServiceProxy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AutoCheckScanFrequency", Namespace="http://schemas.datacontract.org/2004/07/DSAUtility")]
    public enum AutoCheckScanFrequency : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Never = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Daily = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weekly = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Monthly = 3,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSACommunicationServiceProxy.IDsa")]
    public interface IDsa
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetLogDirectorySettingResponse")]
        void SetLogDirectorySetting(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetLogDirectorySettingResponse")]
        System.Threading.Tasks.Task SetLogDirectorySettingAsync(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetDownloadDirectorySettingResponse")]
        void SetDownloadDirectorySetting(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetDownloadDirectorySettingResponse")]
        System.Threading.Tasks.Task SetDownloadDirectorySettingAsync(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/SetConcurrentDownloadsSettingResponse")]
        void SetConcurrentDownloadsSetting(int value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/SetConcurrentDownloadsSettingResponse")]
        System.Threading.Tasks.Task SetConcurrentDownloadsSettingAsync(int value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
        void SetAutoCheckScanFrequencySetting(DSACommunicationServiceProxy.AutoCheckScanFrequency value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
        System.Threading.Tasks.Task SetAutoCheckScanFrequencySettingAsync(DSACommunicationServiceProxy.AutoCheckScanFrequency value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/SetLanguageSettingResponse")]
        void SetLanguageSetting(DSACommunicationServiceProxy.LanguageSetting value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/SetLanguageSettingResponse")]
        System.Threading.Tasks.Task SetLanguageSettingAsync(DSACommunicationServiceProxy.LanguageSetting value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/SetSourceEnvironmentSettingResponse")]
        void SetSourceEnvironmentSetting(DSACommunicationServiceProxy.SourceEnvironment value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/SetSourceEnvironmentSettingResponse")]
        System.Threading.Tasks.Task SetSourceEnvironmentSettingAsync(DSACommunicationServiceProxy.SourceEnvironment value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/SetOverrideIntelDetectionSettingResponse")]
        void SetOverrideIntelDetectionSetting(bool value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/SetOverrideIntelDetectionSettingResponse")]
        System.Threading.Tasks.Task SetOverrideIntelDetectionSettingAsync(bool value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/SetSessionDownloadDirectory", ReplyAction="http://tempuri.org/IDownload/SetSessionDownloadDirectoryResponse")]
        void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/SetSessionDownloadDirectory", ReplyAction="http://tempuri.org/IDownload/SetSessionDownloadDirectoryResponse")]
        System.Threading.Tasks.Task SetSessionDownloadDirectoryAsync(ulong sessionId, string downloadDirectory);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        DSACommunicationServiceProxy.InstallDetail GetInstallDetail(ulong sessionId, int recordId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        System.Threading.Tasks.Task<DSACommunicationServiceProxy.InstallDetail> GetInstallDetailAsync(ulong sessionId, int recordId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/SetArchiveExtractPath", ReplyAction="http://tempuri.org/IInstall/SetArchiveExtractPathResponse")]
        void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/SetArchiveExtractPath", ReplyAction="http://tempuri.org/IInstall/SetArchiveExtractPathResponse")]
        System.Threading.Tasks.Task SetArchiveExtractPathAsync(ulong sessionId, int recordId, string extractPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
        DSACommunicationServiceProxy.AutoDetectDetails GetLastScanDetails();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
        System.Threading.Tasks.Task<DSACommunicationServiceProxy.AutoDetectDetails> GetLastScanDetailsAsync();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LanguageSetting", Namespace="http://schemas.datacontract.org/2004/07/DSAUtility")]
    public enum LanguageSetting : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemDefault = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        En = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fr = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        De = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Es = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        It = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PtBr = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ja = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ru = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ko = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZhCn = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZhTw = 10,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SourceEnvironment", Namespace="http://schemas.datacontract.org/2004/07/DSAUtility")]
    public enum SourceEnvironment : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Production = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Test = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Dev = 2,
    }
}
