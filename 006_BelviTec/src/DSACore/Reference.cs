namespace DSACore {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <summary>
    /// Specifies the frequency of DSA Auto Check functionality
    /// </summary>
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
    
    /// <summary>
    /// The current state of a given download. 
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DownloadState", Namespace="http://schemas.datacontract.org/2004/07/DSACore")]
    public enum DownloadState : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unstarted = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Queued = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Downloading = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Paused = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Downloaded = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Partial = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unavailable = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Timeout = 11,
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IDsa")]
public interface IDsa {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetStringSetting", ReplyAction="http://tempuri.org/ISettings/GetStringSettingResponse")]
    string GetStringSetting(string setting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetStringSetting", ReplyAction="http://tempuri.org/ISettings/GetStringSettingResponse")]
    System.Threading.Tasks.Task<string> GetStringSettingAsync(string setting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetIntSetting", ReplyAction="http://tempuri.org/ISettings/GetIntSettingResponse")]
    System.Nullable<int> GetIntSetting(string setting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetIntSetting", ReplyAction="http://tempuri.org/ISettings/GetIntSettingResponse")]
    System.Threading.Tasks.Task<System.Nullable<int>> GetIntSettingAsync(string setting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetBoolSetting", ReplyAction="http://tempuri.org/ISettings/GetBoolSettingResponse")]
    System.Nullable<bool> GetBoolSetting(string setting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetBoolSetting", ReplyAction="http://tempuri.org/ISettings/GetBoolSettingResponse")]
    System.Threading.Tasks.Task<System.Nullable<bool>> GetBoolSettingAsync(string setting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
    DSACore.AutoCheckScanFrequency GetAutoCheckScanFrequencySetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
    System.Threading.Tasks.Task<DSACore.AutoCheckScanFrequency> GetAutoCheckScanFrequencySettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/GetLanguageSettingResponse")]
    DSACore.LanguageSetting GetLanguageSetting();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/GetLanguageSettingResponse")]
    System.Threading.Tasks.Task<DSACore.LanguageSetting> GetLanguageSettingAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetCultureFromLanguageSetting", ReplyAction="http://tempuri.org/ISettings/GetCultureFromLanguageSettingResponse")]
    string GetCultureFromLanguageSetting(DSACore.LanguageSetting languageSetting, string currentCultureName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetCultureFromLanguageSetting", ReplyAction="http://tempuri.org/ISettings/GetCultureFromLanguageSettingResponse")]
    System.Threading.Tasks.Task<string> GetCultureFromLanguageSettingAsync(DSACore.LanguageSetting languageSetting, string currentCultureName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetSupportedLanguageString", ReplyAction="http://tempuri.org/ISettings/GetSupportedLanguageStringResponse")]
    string GetSupportedLanguageString(DSACore.UserLanguage languageSetting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetSupportedLanguageString", ReplyAction="http://tempuri.org/ISettings/GetSupportedLanguageStringResponse")]
    System.Threading.Tasks.Task<string> GetSupportedLanguageStringAsync(DSACore.UserLanguage languageSetting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetSupportedLanguage", ReplyAction="http://tempuri.org/ISettings/GetSupportedLanguageResponse")]
    DSACore.UserLanguage GetSupportedLanguage(DSACore.LanguageSetting languageSetting, string currentCultureName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetSupportedLanguage", ReplyAction="http://tempuri.org/ISettings/GetSupportedLanguageResponse")]
    System.Threading.Tasks.Task<DSACore.UserLanguage> GetSupportedLanguageAsync(DSACore.LanguageSetting languageSetting, string currentCultureName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetStringSetting", ReplyAction="http://tempuri.org/ISettings/SetStringSettingResponse")]
    void SetStringSetting(string setting, string value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetStringSetting", ReplyAction="http://tempuri.org/ISettings/SetStringSettingResponse")]
    System.Threading.Tasks.Task SetStringSettingAsync(string setting, string value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetIntSetting", ReplyAction="http://tempuri.org/ISettings/SetIntSettingResponse")]
    void SetIntSetting(string setting, int value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetIntSetting", ReplyAction="http://tempuri.org/ISettings/SetIntSettingResponse")]
    System.Threading.Tasks.Task SetIntSettingAsync(string setting, int value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetBoolSetting", ReplyAction="http://tempuri.org/ISettings/SetBoolSettingResponse")]
    void SetBoolSetting(string setting, bool value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetBoolSetting", ReplyAction="http://tempuri.org/ISettings/SetBoolSettingResponse")]
    System.Threading.Tasks.Task SetBoolSettingAsync(string setting, bool value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
    void SetAutoCheckScanFrequencySetting(DSACore.AutoCheckScanFrequency value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
    System.Threading.Tasks.Task SetAutoCheckScanFrequencySettingAsync(DSACore.AutoCheckScanFrequency value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/SetLanguageSettingResponse")]
    void SetLanguageSetting(DSACore.LanguageSetting languageSetting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/SetLanguageSettingResponse")]
    System.Threading.Tasks.Task SetLanguageSettingAsync(DSACore.LanguageSetting languageSetting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/TraceInformation", ReplyAction="http://tempuri.org/ILogging/TraceInformationResponse")]
    void TraceInformation(string message);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/TraceInformation", ReplyAction="http://tempuri.org/ILogging/TraceInformationResponse")]
    System.Threading.Tasks.Task TraceInformationAsync(string message);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/TraceWarning", ReplyAction="http://tempuri.org/ILogging/TraceWarningResponse")]
    void TraceWarning(string message);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/TraceWarning", ReplyAction="http://tempuri.org/ILogging/TraceWarningResponse")]
    System.Threading.Tasks.Task TraceWarningAsync(string message);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/TraceError", ReplyAction="http://tempuri.org/ILogging/TraceErrorResponse")]
    void TraceError(string message, bool skipAddKeyValue);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/TraceError", ReplyAction="http://tempuri.org/ILogging/TraceErrorResponse")]
    System.Threading.Tasks.Task TraceErrorAsync(string message, bool skipAddKeyValue);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/TraceInformationMessages", ReplyAction="http://tempuri.org/ILogging/TraceInformationMessagesResponse")]
    void TraceInformationMessages(DSACore.Models.LogMessage[] messages);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/TraceInformationMessages", ReplyAction="http://tempuri.org/ILogging/TraceInformationMessagesResponse")]
    System.Threading.Tasks.Task TraceInformationMessagesAsync(DSACore.Models.LogMessage[] messages);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/LogForDca", ReplyAction="http://tempuri.org/ILogging/LogForDcaResponse")]
    void LogForDca(DSACore.Models.AvailableUpdate availableUpdate, bool isInstallSuccess);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/LogForDca", ReplyAction="http://tempuri.org/ILogging/LogForDcaResponse")]
    System.Threading.Tasks.Task LogForDcaAsync(DSACore.Models.AvailableUpdate availableUpdate, bool isInstallSuccess);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadCenter/GetProductLines", ReplyAction="http://tempuri.org/IDownloadCenter/GetProductLinesResponse")]
    DSACore.Models.ProductGroup[] GetProductLines();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadCenter/GetProductLines", ReplyAction="http://tempuri.org/IDownloadCenter/GetProductLinesResponse")]
    System.Threading.Tasks.Task<DSACore.Models.ProductGroup[]> GetProductLinesAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadCenter/GetMotherboards", ReplyAction="http://tempuri.org/IDownloadCenter/GetMotherboardsResponse")]
    DSACore.Models.IntelMotherboard[] GetMotherboards(int groupId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadCenter/GetMotherboards", ReplyAction="http://tempuri.org/IDownloadCenter/GetMotherboardsResponse")]
    System.Threading.Tasks.Task<DSACore.Models.IntelMotherboard[]> GetMotherboardsAsync(int groupId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadCenter/GetOsDetails", ReplyAction="http://tempuri.org/IDownloadCenter/GetOsDetailsResponse")]
    System.Collections.Generic.Dictionary<int, DSACore.Models.DownloadCenterOperatingSystem> GetOsDetails();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadCenter/GetOsDetails", ReplyAction="http://tempuri.org/IDownloadCenter/GetOsDetailsResponse")]
    System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<int, DSACore.Models.DownloadCenterOperatingSystem>> GetOsDetailsAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadCenter/IsApiAvailable", ReplyAction="http://tempuri.org/IDownloadCenter/IsApiAvailableResponse")]
    bool IsApiAvailable();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadCenter/IsApiAvailable", ReplyAction="http://tempuri.org/IDownloadCenter/IsApiAvailableResponse")]
    System.Threading.Tasks.Task<bool> IsApiAvailableAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/SaveDriverInstallHistory", ReplyAction="http://tempuri.org/IDriverInstallHistory/SaveDriverInstallHistoryResponse")]
    void SaveDriverInstallHistory();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/SaveDriverInstallHistory", ReplyAction="http://tempuri.org/IDriverInstallHistory/SaveDriverInstallHistoryResponse")]
    System.Threading.Tasks.Task SaveDriverInstallHistoryAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/HideDriverInInstallHistory", ReplyAction="http://tempuri.org/IDriverInstallHistory/HideDriverInInstallHistoryResponse")]
    void HideDriverInInstallHistory(string downloadRecordId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/HideDriverInInstallHistory", ReplyAction="http://tempuri.org/IDriverInstallHistory/HideDriverInInstallHistoryResponse")]
    System.Threading.Tasks.Task HideDriverInInstallHistoryAsync(string downloadRecordId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/HideAllDriversInInstallHistory", ReplyAction="http://tempuri.org/IDriverInstallHistory/HideAllDriversInInstallHistoryResponse")]
    void HideAllDriversInInstallHistory();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/HideAllDriversInInstallHistory", ReplyAction="http://tempuri.org/IDriverInstallHistory/HideAllDriversInInstallHistoryResponse")]
    System.Threading.Tasks.Task HideAllDriversInInstallHistoryAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistory", ReplyAction="http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistoryResponse")]
    DSACore.Models.DriverInstallHistory[] GetVisibleDriverInstallHistory();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistory", ReplyAction="http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistoryResponse")]
    System.Threading.Tasks.Task<DSACore.Models.DriverInstallHistory[]> GetVisibleDriverInstallHistoryAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDriverInstallHistory/UpdateDriverInstallHistoryInstallDate", ReplyAction="http://tempuri.org/IDriverInstallHistory/UpdateDriverInstallHistoryInstallDateResponse")]
    void UpdateDriverInstallHistoryInstallDate(string downloadRecordId, System.DateTime installDate);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/IsLatestDsa", ReplyAction="http://tempuri.org/ISelfUpdate/IsLatestDsaResponse")]
    bool IsLatestDsa();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/IsLatestDsa", ReplyAction="http://tempuri.org/ISelfUpdate/IsLatestDsaResponse")]
    System.Threading.Tasks.Task<bool> IsLatestDsaAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/IsLatestIduu", ReplyAction="http://tempuri.org/ISelfUpdate/IsLatestIduuResponse")]
    bool IsLatestIduu(System.Version version);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/IsLatestIduu", ReplyAction="http://tempuri.org/ISelfUpdate/IsLatestIduuResponse")]
    System.Threading.Tasks.Task<bool> IsLatestIduuAsync(System.Version version);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/GetVersionDetails", ReplyAction="http://tempuri.org/ISelfUpdate/GetVersionDetailsResponse")]
    DSACore.Models.DsaVersionDetails GetVersionDetails();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/GetVersionDetails", ReplyAction="http://tempuri.org/ISelfUpdate/GetVersionDetailsResponse")]
    System.Threading.Tasks.Task<DSACore.Models.DsaVersionDetails> GetVersionDetailsAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/DownloadLatestIduu", ReplyAction="http://tempuri.org/ISelfUpdate/DownloadLatestIduuResponse")]
    bool DownloadLatestIduu(string url, string folderPath);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/DownloadLatestIduu", ReplyAction="http://tempuri.org/ISelfUpdate/DownloadLatestIduuResponse")]
    System.Threading.Tasks.Task<bool> DownloadLatestIduuAsync(string url, string folderPath);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDetectionFlow/AutoDetectDrivers", ReplyAction="http://tempuri.org/IDetectionFlow/AutoDetectDriversResponse")]
    DSACore.Models.AutoDetectResult AutoDetectDrivers(DSACore.UserLanguage languageSetting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDetectionFlow/AutoDetectDrivers", ReplyAction="http://tempuri.org/IDetectionFlow/AutoDetectDriversResponse")]
    System.Threading.Tasks.Task<DSACore.Models.AutoDetectResult> AutoDetectDriversAsync(DSACore.UserLanguage languageSetting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDetectionFlow/GetOperatingSystemsForMotherboard", ReplyAction="http://tempuri.org/IDetectionFlow/GetOperatingSystemsForMotherboardResponse")]
    DSACore.Models.DownloadCenterOperatingSystem[] GetOperatingSystemsForMotherboard(int motherboardId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDetectionFlow/GetOperatingSystemsForMotherboard", ReplyAction="http://tempuri.org/IDetectionFlow/GetOperatingSystemsForMotherboardResponse")]
    System.Threading.Tasks.Task<DSACore.Models.DownloadCenterOperatingSystem[]> GetOperatingSystemsForMotherboardAsync(int motherboardId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDetectionFlow/GetIntelSystemUpdates", ReplyAction="http://tempuri.org/IDetectionFlow/GetIntelSystemUpdatesResponse")]
    DSACore.Models.AvailableUpdate[] GetIntelSystemUpdates(int motherboardId, int osId, DSACore.UserLanguage languageSetting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDetectionFlow/GetIntelSystemUpdates", ReplyAction="http://tempuri.org/IDetectionFlow/GetIntelSystemUpdatesResponse")]
    System.Threading.Tasks.Task<DSACore.Models.AvailableUpdate[]> GetIntelSystemUpdatesAsync(int motherboardId, int osId, DSACore.UserLanguage languageSetting);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/SetSessionDownloadDirectory", ReplyAction="http://tempuri.org/IDownloadFlow/SetSessionDownloadDirectoryResponse")]
    void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/SetSessionDownloadDirectory", ReplyAction="http://tempuri.org/IDownloadFlow/SetSessionDownloadDirectoryResponse")]
    System.Threading.Tasks.Task SetSessionDownloadDirectoryAsync(ulong sessionId, string downloadDirectory);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/DownloadDrivers", ReplyAction="http://tempuri.org/IDownloadFlow/DownloadDriversResponse")]
    DSACore.Models.Download[] DownloadDrivers(DSACore.Models.Download[] downloads, DSACore.Models.IntelMotherboard motherboard, string downloadDirectory);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/DownloadDrivers", ReplyAction="http://tempuri.org/IDownloadFlow/DownloadDriversResponse")]
    System.Threading.Tasks.Task<DSACore.Models.Download[]> DownloadDriversAsync(DSACore.Models.Download[] downloads, DSACore.Models.IntelMotherboard motherboard, string downloadDirectory);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/PauseDownload", ReplyAction="http://tempuri.org/IDownloadFlow/PauseDownloadResponse")]
    void PauseDownload(string downloadId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/PauseDownload", ReplyAction="http://tempuri.org/IDownloadFlow/PauseDownloadResponse")]
    System.Threading.Tasks.Task PauseDownloadAsync(string downloadId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/ResumeDownload", ReplyAction="http://tempuri.org/IDownloadFlow/ResumeDownloadResponse")]
    void ResumeDownload(string downloadId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/ResumeDownload", ReplyAction="http://tempuri.org/IDownloadFlow/ResumeDownloadResponse")]
    System.Threading.Tasks.Task ResumeDownloadAsync(string downloadId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/StopDownload", ReplyAction="http://tempuri.org/IDownloadFlow/StopDownloadResponse")]
    void StopDownload(string downloadId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/StopDownload", ReplyAction="http://tempuri.org/IDownloadFlow/StopDownloadResponse")]
    System.Threading.Tasks.Task StopDownloadAsync(string downloadId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/RetryDownloadDriver", ReplyAction="http://tempuri.org/IDownloadFlow/RetryDownloadDriverResponse")]
    void RetryDownloadDriver(string downloadId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/RetryDownloadDriver", ReplyAction="http://tempuri.org/IDownloadFlow/RetryDownloadDriverResponse")]
    System.Threading.Tasks.Task RetryDownloadDriverAsync(string downloadId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/GetDownloadProgress", ReplyAction="http://tempuri.org/IDownloadFlow/GetDownloadProgressResponse")]
    System.Collections.Generic.Dictionary<string, DSACore.Models.DownloadProgress> GetDownloadProgress();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/GetDownloadProgress", ReplyAction="http://tempuri.org/IDownloadFlow/GetDownloadProgressResponse")]
    System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, DSACore.Models.DownloadProgress>> GetDownloadProgressAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/ResetDownload", ReplyAction="http://tempuri.org/IDownloadFlow/ResetDownloadResponse")]
    void ResetDownload();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadFlow/ResetDownload", ReplyAction="http://tempuri.org/IDownloadFlow/ResetDownloadResponse")]
    System.Threading.Tasks.Task ResetDownloadAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
    DSACore.Models.AutoDetectDetails GetLastScanDetails();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
    System.Threading.Tasks.Task<DSACore.Models.AutoDetectDetails> GetLastScanDetailsAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISession/IsActiveSession", ReplyAction="http://tempuri.org/ISession/IsActiveSessionResponse")]
    bool IsActiveSession();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISession/IsActiveSession", ReplyAction="http://tempuri.org/ISession/IsActiveSessionResponse")]
    System.Threading.Tasks.Task<bool> IsActiveSessionAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/SetDriversToInstall", ReplyAction="http://tempuri.org/IInstallFlow/SetDriversToInstallResponse")]
    void SetDriversToInstall(string[] driverIds);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/SetDriversToInstall", ReplyAction="http://tempuri.org/IInstallFlow/SetDriversToInstallResponse")]
    System.Threading.Tasks.Task SetDriversToInstallAsync(string[] driverIds);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/LoadInstallQueueFromDownloadHistory", ReplyAction="http://tempuri.org/IInstallFlow/LoadInstallQueueFromDownloadHistoryResponse")]
    DSACore.Models.AvailableUpdate[] LoadInstallQueueFromDownloadHistory(int motherboardId, DSACore.Models.AvailableUpdate[] availableUpdates, int currentOsId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/LoadInstallQueueFromDownloadHistory", ReplyAction="http://tempuri.org/IInstallFlow/LoadInstallQueueFromDownloadHistoryResponse")]
    System.Threading.Tasks.Task<DSACore.Models.AvailableUpdate[]> LoadInstallQueueFromDownloadHistoryAsync(int motherboardId, DSACore.Models.AvailableUpdate[] availableUpdates, int currentOsId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/InstallDrivers", ReplyAction="http://tempuri.org/IInstallFlow/InstallDriversResponse")]
    void InstallDrivers(string[] installs);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/InstallDrivers", ReplyAction="http://tempuri.org/IInstallFlow/InstallDriversResponse")]
    System.Threading.Tasks.Task InstallDriversAsync(string[] installs);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/CancelInstall", ReplyAction="http://tempuri.org/IInstallFlow/CancelInstallResponse")]
    void CancelInstall(string installId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/CancelInstall", ReplyAction="http://tempuri.org/IInstallFlow/CancelInstallResponse")]
    System.Threading.Tasks.Task CancelInstallAsync(string installId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/GetInstallProgress", ReplyAction="http://tempuri.org/IInstallFlow/GetInstallProgressResponse")]
    System.Collections.Generic.Dictionary<string, DSACore.Models.InstallProgress> GetInstallProgress();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/GetInstallProgress", ReplyAction="http://tempuri.org/IInstallFlow/GetInstallProgressResponse")]
    System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, DSACore.Models.InstallProgress>> GetInstallProgressAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/ResetInstall", ReplyAction="http://tempuri.org/IInstallFlow/ResetInstallResponse")]
    void ResetInstall();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/ResetInstall", ReplyAction="http://tempuri.org/IInstallFlow/ResetInstallResponse")]
    System.Threading.Tasks.Task ResetInstallAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/GetUpdate", ReplyAction="http://tempuri.org/IInstallFlow/GetUpdateResponse")]
    DSACore.Models.AvailableUpdate GetUpdate(int downloadCenterRecordId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallFlow/GetUpdate", ReplyAction="http://tempuri.org/IInstallFlow/GetUpdateResponse")]
    System.Threading.Tasks.Task<DSACore.Models.AvailableUpdate> GetUpdateAsync(int downloadCenterRecordId);
}

/// <summary>
/// The client of IDsa that the screens create with new DsaClient(); its endpoint (contract "IDsa") is in
/// BelviTec.exe.config. It forwards the operations that the client calls.
/// </summary>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public partial class DsaClient : System.ServiceModel.ClientBase<IDsa> {
    
    public DsaClient() {
    }
    
    public string GetStringSetting(string setting) {
        return base.Channel.GetStringSetting(setting);
    }
    
    public System.Nullable<int> GetIntSetting(string setting) {
        return base.Channel.GetIntSetting(setting);
    }
    
    public System.Nullable<bool> GetBoolSetting(string setting) {
        return base.Channel.GetBoolSetting(setting);
    }
    
    public DSACore.AutoCheckScanFrequency GetAutoCheckScanFrequencySetting() {
        return base.Channel.GetAutoCheckScanFrequencySetting();
    }
    
    public DSACore.LanguageSetting GetLanguageSetting() {
        return base.Channel.GetLanguageSetting();
    }
    
    public string GetSupportedLanguageString(DSACore.UserLanguage languageSetting) {
        return base.Channel.GetSupportedLanguageString(languageSetting);
    }
    
    public DSACore.UserLanguage GetSupportedLanguage(DSACore.LanguageSetting languageSetting, string currentCultureName) {
        return base.Channel.GetSupportedLanguage(languageSetting, currentCultureName);
    }
    
    public void SetStringSetting(string setting, string value) {
        base.Channel.SetStringSetting(setting, value);
    }
    
    public void SetIntSetting(string setting, int value) {
        base.Channel.SetIntSetting(setting, value);
    }
    
    public void SetBoolSetting(string setting, bool value) {
        base.Channel.SetBoolSetting(setting, value);
    }
    
    public void SetAutoCheckScanFrequencySetting(DSACore.AutoCheckScanFrequency value) {
        base.Channel.SetAutoCheckScanFrequencySetting(value);
    }
    
    public void TraceInformation(string message) {
        base.Channel.TraceInformation(message);
    }
    
    public void TraceError(string message, bool skipAddKeyValue) {
        base.Channel.TraceError(message, skipAddKeyValue);
    }
    
    public void TraceInformationMessages(DSACore.Models.LogMessage[] messages) {
        base.Channel.TraceInformationMessages(messages);
    }
    
    public void LogForDca(DSACore.Models.AvailableUpdate availableUpdate, bool isInstallSuccess) {
        base.Channel.LogForDca(availableUpdate, isInstallSuccess);
    }
    
    public DSACore.Models.ProductGroup[] GetProductLines() {
        return base.Channel.GetProductLines();
    }
    
    public DSACore.Models.IntelMotherboard[] GetMotherboards(int groupId) {
        return base.Channel.GetMotherboards(groupId);
    }
    
    public System.Collections.Generic.Dictionary<int, DSACore.Models.DownloadCenterOperatingSystem> GetOsDetails() {
        return base.Channel.GetOsDetails();
    }
    
    public bool IsApiAvailable() {
        return base.Channel.IsApiAvailable();
    }
    
    public void SaveDriverInstallHistory() {
        base.Channel.SaveDriverInstallHistory();
    }
    
    public void HideDriverInInstallHistory(string downloadRecordId) {
        base.Channel.HideDriverInInstallHistory(downloadRecordId);
    }
    
    public void HideAllDriversInInstallHistory() {
        base.Channel.HideAllDriversInInstallHistory();
    }
    
    public DSACore.Models.DriverInstallHistory[] GetVisibleDriverInstallHistory() {
        return base.Channel.GetVisibleDriverInstallHistory();
    }
    
    public void UpdateDriverInstallHistoryInstallDate(string downloadRecordId, System.DateTime installDate) {
        base.Channel.UpdateDriverInstallHistoryInstallDate(downloadRecordId, installDate);
    }
    
    public bool IsLatestIduu(System.Version version) {
        return base.Channel.IsLatestIduu(version);
    }
    
    public DSACore.Models.DsaVersionDetails GetVersionDetails() {
        return base.Channel.GetVersionDetails();
    }
    
    public bool DownloadLatestIduu(string url, string folderPath) {
        return base.Channel.DownloadLatestIduu(url, folderPath);
    }
    
    public DSACore.Models.AutoDetectResult AutoDetectDrivers(DSACore.UserLanguage languageSetting) {
        return base.Channel.AutoDetectDrivers(languageSetting);
    }
    
    public DSACore.Models.DownloadCenterOperatingSystem[] GetOperatingSystemsForMotherboard(int motherboardId) {
        return base.Channel.GetOperatingSystemsForMotherboard(motherboardId);
    }
    
    public DSACore.Models.AvailableUpdate[] GetIntelSystemUpdates(int motherboardId, int osId, DSACore.UserLanguage languageSetting) {
        return base.Channel.GetIntelSystemUpdates(motherboardId, osId, languageSetting);
    }
    
    public DSACore.Models.Download[] DownloadDrivers(DSACore.Models.Download[] downloads, DSACore.Models.IntelMotherboard motherboard, string downloadDirectory) {
        return base.Channel.DownloadDrivers(downloads, motherboard, downloadDirectory);
    }
    
    public void PauseDownload(string downloadId) {
        base.Channel.PauseDownload(downloadId);
    }
    
    public void ResumeDownload(string downloadId) {
        base.Channel.ResumeDownload(downloadId);
    }
    
    public void StopDownload(string downloadId) {
        base.Channel.StopDownload(downloadId);
    }
    
    public void RetryDownloadDriver(string downloadId) {
        base.Channel.RetryDownloadDriver(downloadId);
    }
    
    public System.Collections.Generic.Dictionary<string, DSACore.Models.DownloadProgress> GetDownloadProgress() {
        return base.Channel.GetDownloadProgress();
    }
    
    public void ResetDownload() {
        base.Channel.ResetDownload();
    }
}
