namespace DSACore {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AutoCheckScanFrequency", Namespace="http://schemas.datacontract.org/2004/07/DSACore")]
    public enum AutoCheckScanFrequency : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Never = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Daily = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weekly = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Monthly = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SourceEnvironment", Namespace="http://schemas.datacontract.org/2004/07/DSACore")]
    public enum SourceEnvironment : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Production = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Test = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Dev = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LanguageSetting", Namespace="http://schemas.datacontract.org/2004/07/DSACore")]
    public enum LanguageSetting : int {
        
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
}


[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IDsa")]
public interface IDsa {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/GetLogDirectorySettingResponse")]
    string GetLogDirectorySetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/GetLogDirectorySettingResponse")]
    System.Threading.Tasks.Task<string> GetLogDirectorySettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetLogDirectorySettingResponse")]
    void SetLogDirectorySetting(string value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetLogDirectorySettingResponse")]
    System.Threading.Tasks.Task SetLogDirectorySettingAsync(string value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/GetDownloadDirectorySettingResponse")]
    string GetDownloadDirectorySetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/GetDownloadDirectorySettingResponse")]
    System.Threading.Tasks.Task<string> GetDownloadDirectorySettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetDownloadDirectorySettingResponse")]
    void SetDownloadDirectorySetting(string value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetDownloadDirectorySettingResponse")]
    System.Threading.Tasks.Task SetDownloadDirectorySettingAsync(string value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/GetConcurrentDownloadsSettingResponse")]
    System.Nullable<int> GetConcurrentDownloadsSetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/GetConcurrentDownloadsSettingResponse")]
    System.Threading.Tasks.Task<System.Nullable<int>> GetConcurrentDownloadsSettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/SetConcurrentDownloadsSettingResponse")]
    void SetConcurrentDownloadsSetting(int value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/SetConcurrentDownloadsSettingResponse")]
    System.Threading.Tasks.Task SetConcurrentDownloadsSettingAsync(int value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
    DSACore.AutoCheckScanFrequency GetAutoCheckScanFrequencySetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
    System.Threading.Tasks.Task<DSACore.AutoCheckScanFrequency> GetAutoCheckScanFrequencySettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
    void SetAutoCheckScanFrequencySetting(DSACore.AutoCheckScanFrequency value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
    System.Threading.Tasks.Task SetAutoCheckScanFrequencySettingAsync(DSACore.AutoCheckScanFrequency value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/GetLanguageSettingResponse")]
    DSACore.LanguageSetting GetLanguageSetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/GetLanguageSettingResponse")]
    System.Threading.Tasks.Task<DSACore.LanguageSetting> GetLanguageSettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/SetLanguageSettingResponse")]
    void SetLanguageSetting(DSACore.LanguageSetting value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/SetLanguageSettingResponse")]
    System.Threading.Tasks.Task SetLanguageSettingAsync(DSACore.LanguageSetting value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/GetSourceEnvironmentSettingResponse")]
    DSACore.SourceEnvironment GetSourceEnvironmentSetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/GetSourceEnvironmentSettingResponse")]
    System.Threading.Tasks.Task<DSACore.SourceEnvironment> GetSourceEnvironmentSettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/SetSourceEnvironmentSettingResponse")]
    void SetSourceEnvironmentSetting(DSACore.SourceEnvironment value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/SetSourceEnvironmentSettingResponse")]
    System.Threading.Tasks.Task SetSourceEnvironmentSettingAsync(DSACore.SourceEnvironment value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/GetOverrideIntelDetectionSettingResponse")]
    bool GetOverrideIntelDetectionSetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/GetOverrideIntelDetectionSettingResponse")]
    System.Threading.Tasks.Task<bool> GetOverrideIntelDetectionSettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/SetOverrideIntelDetectionSettingResponse")]
    void SetOverrideIntelDetectionSetting(bool value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/SetOverrideIntelDetectionSettingResponse")]
    System.Threading.Tasks.Task SetOverrideIntelDetectionSettingAsync(bool value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/IsLatestDsa", ReplyAction="http://tempuri.org/ISelfUpdate/IsLatestDsaResponse")]
    bool IsLatestDsa();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/IsLatestDsa", ReplyAction="http://tempuri.org/ISelfUpdate/IsLatestDsaResponse")]
    System.Threading.Tasks.Task<bool> IsLatestDsaAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/GetVersionDetails", ReplyAction="http://tempuri.org/ISelfUpdate/GetVersionDetailsResponse")]
    DSACore.WcfModels.DsaVersionDetails GetVersionDetails();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/GetVersionDetails", ReplyAction="http://tempuri.org/ISelfUpdate/GetVersionDetailsResponse")]
    System.Threading.Tasks.Task<DSACore.WcfModels.DsaVersionDetails> GetVersionDetailsAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/SetSessionDownloadDirectory", ReplyAction="http://tempuri.org/IDownload/SetSessionDownloadDirectoryResponse")]
    void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/SetSessionDownloadDirectory", ReplyAction="http://tempuri.org/IDownload/SetSessionDownloadDirectoryResponse")]
    System.Threading.Tasks.Task SetSessionDownloadDirectoryAsync(ulong sessionId, string downloadDirectory);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
    DSACore.WcfModels.InstallDetail GetInstallDetail(ulong sessionId, int recordId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
    System.Threading.Tasks.Task<DSACore.WcfModels.InstallDetail> GetInstallDetailAsync(ulong sessionId, int recordId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/SetArchiveExtractPath", ReplyAction="http://tempuri.org/IInstall/SetArchiveExtractPathResponse")]
    void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/SetArchiveExtractPath", ReplyAction="http://tempuri.org/IInstall/SetArchiveExtractPathResponse")]
    System.Threading.Tasks.Task SetArchiveExtractPathAsync(ulong sessionId, int recordId, string extractPath);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
    DSACore.WcfModels.AutoDetectDetails GetLastScanDetails();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
    System.Threading.Tasks.Task<DSACore.WcfModels.AutoDetectDetails> GetLastScanDetailsAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocalization/GetCultureFromLanguageSetting", ReplyAction="http://tempuri.org/ILocalization/GetCultureFromLanguageSettingResponse")]
    string GetCultureFromLanguageSetting(DSACore.LanguageSetting languageSetting, string currentCultureName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocalization/GetCultureFromLanguageSetting", ReplyAction="http://tempuri.org/ILocalization/GetCultureFromLanguageSettingResponse")]
    System.Threading.Tasks.Task<string> GetCultureFromLanguageSettingAsync(DSACore.LanguageSetting languageSetting, string currentCultureName);
}
