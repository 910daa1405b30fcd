using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using DSACore;
using DSACore.Models;

[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[ServiceContract(ConfigurationName = "IDsa")]
public interface IDsa
{
    [OperationContract(Action = "http://tempuri.org/ISettings/GetStringSetting", ReplyAction = "http://tempuri.org/ISettings/GetStringSettingResponse")]
    string GetStringSetting(string setting);

    [OperationContract(Action = "http://tempuri.org/ISettings/GetStringSetting", ReplyAction = "http://tempuri.org/ISettings/GetStringSettingResponse")]
    Task<string> GetStringSettingAsync(string setting);

    [OperationContract(Action = "http://tempuri.org/ISettings/GetIntSetting", ReplyAction = "http://tempuri.org/ISettings/GetIntSettingResponse")]
    int? GetIntSetting(string setting);

    [OperationContract(Action = "http://tempuri.org/ISettings/GetIntSetting", ReplyAction = "http://tempuri.org/ISettings/GetIntSettingResponse")]
    Task<int?> GetIntSettingAsync(string setting);

    [OperationContract(Action = "http://tempuri.org/ISettings/GetBoolSetting", ReplyAction = "http://tempuri.org/ISettings/GetBoolSettingResponse")]
    bool? GetBoolSetting(string setting);

    [OperationContract(Action = "http://tempuri.org/ISettings/GetBoolSetting", ReplyAction = "http://tempuri.org/ISettings/GetBoolSettingResponse")]
    Task<bool?> GetBoolSettingAsync(string setting);

    [OperationContract(Action = "http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction = "http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
    AutoCheckScanFrequency GetAutoCheckScanFrequencySetting();

    [OperationContract(Action = "http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction = "http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
    Task<AutoCheckScanFrequency> GetAutoCheckScanFrequencySettingAsync();

    [OperationContract(Action = "http://tempuri.org/ISettings/SetStringSetting", ReplyAction = "http://tempuri.org/ISettings/SetStringSettingResponse")]
    void SetStringSetting(string setting, string value);

    [OperationContract(Action = "http://tempuri.org/ISettings/SetStringSetting", ReplyAction = "http://tempuri.org/ISettings/SetStringSettingResponse")]
    Task SetStringSettingAsync(string setting, string value);

    [OperationContract(Action = "http://tempuri.org/ISettings/SetIntSetting", ReplyAction = "http://tempuri.org/ISettings/SetIntSettingResponse")]
    void SetIntSetting(string setting, int value);

    [OperationContract(Action = "http://tempuri.org/ISettings/SetIntSetting", ReplyAction = "http://tempuri.org/ISettings/SetIntSettingResponse")]
    Task SetIntSettingAsync(string setting, int value);

    [OperationContract(Action = "http://tempuri.org/ISettings/SetBoolSetting", ReplyAction = "http://tempuri.org/ISettings/SetBoolSettingResponse")]
    void SetBoolSetting(string setting, bool value);

    [OperationContract(Action = "http://tempuri.org/ISettings/SetBoolSetting", ReplyAction = "http://tempuri.org/ISettings/SetBoolSettingResponse")]
    Task SetBoolSettingAsync(string setting, bool value);

    [OperationContract(Action = "http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction = "http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
    void SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency value);

    [OperationContract(Action = "http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction = "http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
    Task SetAutoCheckScanFrequencySettingAsync(AutoCheckScanFrequency value);

    [OperationContract(Action = "http://tempuri.org/ILogging/TraceInformation", ReplyAction = "http://tempuri.org/ILogging/TraceInformationResponse")]
    void TraceInformation(string message);

    [OperationContract(Action = "http://tempuri.org/ILogging/TraceInformation", ReplyAction = "http://tempuri.org/ILogging/TraceInformationResponse")]
    Task TraceInformationAsync(string message);

    [OperationContract(Action = "http://tempuri.org/ILogging/TraceWarning", ReplyAction = "http://tempuri.org/ILogging/TraceWarningResponse")]
    void TraceWarning(string message);

    [OperationContract(Action = "http://tempuri.org/ILogging/TraceWarning", ReplyAction = "http://tempuri.org/ILogging/TraceWarningResponse")]
    Task TraceWarningAsync(string message);

    [OperationContract(Action = "http://tempuri.org/ILogging/TraceError", ReplyAction = "http://tempuri.org/ILogging/TraceErrorResponse")]
    void TraceError(string message, bool skipAddKeyValue);

    [OperationContract(Action = "http://tempuri.org/ILogging/TraceError", ReplyAction = "http://tempuri.org/ILogging/TraceErrorResponse")]
    Task TraceErrorAsync(string message, bool skipAddKeyValue);

    [OperationContract(Action = "http://tempuri.org/ILogging/TraceInformationMessages", ReplyAction = "http://tempuri.org/ILogging/TraceInformationMessagesResponse")]
    void TraceInformationMessages(LogMessage[] messages);

    [OperationContract(Action = "http://tempuri.org/ILogging/TraceInformationMessages", ReplyAction = "http://tempuri.org/ILogging/TraceInformationMessagesResponse")]
    Task TraceInformationMessagesAsync(LogMessage[] messages);

    [OperationContract(Action = "http://tempuri.org/ILogging/LogForDca", ReplyAction = "http://tempuri.org/ILogging/LogForDcaResponse")]
    void LogForDca(AvailableUpdate availableUpdate, bool isInstallSuccess);

    [OperationContract(Action = "http://tempuri.org/ILogging/LogForDca", ReplyAction = "http://tempuri.org/ILogging/LogForDcaResponse")]
    Task LogForDcaAsync(AvailableUpdate availableUpdate, bool isInstallSuccess);

    [OperationContract(Action = "http://tempuri.org/IDownloadCenter/GetProductLines", ReplyAction = "http://tempuri.org/IDownloadCenter/GetProductLinesResponse")]
    ProductGroup[] GetProductLines();

    [OperationContract(Action = "http://tempuri.org/IDownloadCenter/GetProductLines", ReplyAction = "http://tempuri.org/IDownloadCenter/GetProductLinesResponse")]
    Task<ProductGroup[]> GetProductLinesAsync();

    [OperationContract(Action = "http://tempuri.org/IDownloadCenter/GetMotherboards", ReplyAction = "http://tempuri.org/IDownloadCenter/GetMotherboardsResponse")]
    IntelMotherboard[] GetMotherboards(int groupId);

    [OperationContract(Action = "http://tempuri.org/IDownloadCenter/GetMotherboards", ReplyAction = "http://tempuri.org/IDownloadCenter/GetMotherboardsResponse")]
    Task<IntelMotherboard[]> GetMotherboardsAsync(int groupId);

    [OperationContract(Action = "http://tempuri.org/IDownloadCenter/GetOsDetails", ReplyAction = "http://tempuri.org/IDownloadCenter/GetOsDetailsResponse")]
    Dictionary<int, DownloadCenterOperatingSystem> GetOsDetails();

    [OperationContract(Action = "http://tempuri.org/IDownloadCenter/GetOsDetails", ReplyAction = "http://tempuri.org/IDownloadCenter/GetOsDetailsResponse")]
    Task<Dictionary<int, DownloadCenterOperatingSystem>> GetOsDetailsAsync();

    [OperationContract(Action = "http://tempuri.org/IDownloadCenter/IsApiAvailable", ReplyAction = "http://tempuri.org/IDownloadCenter/IsApiAvailableResponse")]
    bool IsApiAvailable();

    [OperationContract(Action = "http://tempuri.org/IDownloadCenter/IsApiAvailable", ReplyAction = "http://tempuri.org/IDownloadCenter/IsApiAvailableResponse")]
    Task<bool> IsApiAvailableAsync();

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/SaveDriverInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/SaveDriverInstallHistoryResponse")]
    void SaveDriverInstallHistory();

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/SaveDriverInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/SaveDriverInstallHistoryResponse")]
    Task SaveDriverInstallHistoryAsync();

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/HideDriverInInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/HideDriverInInstallHistoryResponse")]
    void HideDriverInInstallHistory(string downloadRecordId);

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/HideDriverInInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/HideDriverInInstallHistoryResponse")]
    Task HideDriverInInstallHistoryAsync(string downloadRecordId);

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/HideAllDriversInInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/HideAllDriversInInstallHistoryResponse")]
    void HideAllDriversInInstallHistory();

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/HideAllDriversInInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/HideAllDriversInInstallHistoryResponse")]
    Task HideAllDriversInInstallHistoryAsync();

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistoryResponse")]
    DriverInstallHistory[] GetVisibleDriverInstallHistory();

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistoryResponse")]
    Task<DriverInstallHistory[]> GetVisibleDriverInstallHistoryAsync();

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/UpdateDriverInstallHistoryInstallDate", ReplyAction = "http://tempuri.org/IDriverInstallHistory/UpdateDriverInstallHistoryInstallDateResponse")]
    void UpdateDriverInstallHistoryInstallDate(string downloadRecordId, DateTime installDate);

    [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/UpdateDriverInstallHistoryInstallDate", ReplyAction = "http://tempuri.org/IDriverInstallHistory/UpdateDriverInstallHistoryInstallDateResponse")]
    Task UpdateDriverInstallHistoryInstallDateAsync(string downloadRecordId, DateTime installDate);

    [OperationContract(Action = "http://tempuri.org/ISelfUpdate/IsLatestDsa", ReplyAction = "http://tempuri.org/ISelfUpdate/IsLatestDsaResponse")]
    bool IsLatestDsa(Version version);

    [OperationContract(Action = "http://tempuri.org/ISelfUpdate/IsLatestDsa", ReplyAction = "http://tempuri.org/ISelfUpdate/IsLatestDsaResponse")]
    Task<bool> IsLatestDsaAsync(Version version);

    [OperationContract(Action = "http://tempuri.org/ISelfUpdate/GetVersionDetails", ReplyAction = "http://tempuri.org/ISelfUpdate/GetVersionDetailsResponse")]
    DsaVersionDetails GetVersionDetails();

    [OperationContract(Action = "http://tempuri.org/ISelfUpdate/GetVersionDetails", ReplyAction = "http://tempuri.org/ISelfUpdate/GetVersionDetailsResponse")]
    Task<DsaVersionDetails> GetVersionDetailsAsync();

    [OperationContract(Action = "http://tempuri.org/ISelfUpdate/DownloadLatestIduu", ReplyAction = "http://tempuri.org/ISelfUpdate/DownloadLatestIduuResponse")]
    bool DownloadLatestIduu(string url, string folderPath);

    [OperationContract(Action = "http://tempuri.org/ISelfUpdate/DownloadLatestIduu", ReplyAction = "http://tempuri.org/ISelfUpdate/DownloadLatestIduuResponse")]
    Task<bool> DownloadLatestIduuAsync(string url, string folderPath);

    [OperationContract(Action = "http://tempuri.org/IDetectionFlow/AutoDetectDrivers", ReplyAction = "http://tempuri.org/IDetectionFlow/AutoDetectDriversResponse")]
    AutoDetectResult AutoDetectDrivers();

    [OperationContract(Action = "http://tempuri.org/IDetectionFlow/AutoDetectDrivers", ReplyAction = "http://tempuri.org/IDetectionFlow/AutoDetectDriversResponse")]
    Task<AutoDetectResult> AutoDetectDriversAsync();

    [OperationContract(Action = "http://tempuri.org/IDetectionFlow/GetOperatingSystemsForMotherboard", ReplyAction = "http://tempuri.org/IDetectionFlow/GetOperatingSystemsForMotherboardResponse")]
    DownloadCenterOperatingSystem[] GetOperatingSystemsForMotherboard(int motherboardId);

    [OperationContract(Action = "http://tempuri.org/IDetectionFlow/GetOperatingSystemsForMotherboard", ReplyAction = "http://tempuri.org/IDetectionFlow/GetOperatingSystemsForMotherboardResponse")]
    Task<DownloadCenterOperatingSystem[]> GetOperatingSystemsForMotherboardAsync(int motherboardId);

    [OperationContract(Action = "http://tempuri.org/IDetectionFlow/GetIntelSystemUpdates", ReplyAction = "http://tempuri.org/IDetectionFlow/GetIntelSystemUpdatesResponse")]
    AvailableUpdate[] GetIntelSystemUpdates(int motherboardId, int osId);

    [OperationContract(Action = "http://tempuri.org/IDetectionFlow/GetIntelSystemUpdates", ReplyAction = "http://tempuri.org/IDetectionFlow/GetIntelSystemUpdatesResponse")]
    Task<AvailableUpdate[]> GetIntelSystemUpdatesAsync(int motherboardId, int osId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/DownloadDrivers", ReplyAction = "http://tempuri.org/IDownloadFlow/DownloadDriversResponse")]
    Download[] DownloadDrivers(Download[] downloads, IntelMotherboard motherboard, string downloadDirectory);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/DownloadDrivers", ReplyAction = "http://tempuri.org/IDownloadFlow/DownloadDriversResponse")]
    Task<Download[]> DownloadDriversAsync(Download[] downloads, IntelMotherboard motherboard, string downloadDirectory);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/PauseDownload", ReplyAction = "http://tempuri.org/IDownloadFlow/PauseDownloadResponse")]
    void PauseDownload(string downloadId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/PauseDownload", ReplyAction = "http://tempuri.org/IDownloadFlow/PauseDownloadResponse")]
    Task PauseDownloadAsync(string downloadId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/ResumeDownload", ReplyAction = "http://tempuri.org/IDownloadFlow/ResumeDownloadResponse")]
    void ResumeDownload(string downloadId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/ResumeDownload", ReplyAction = "http://tempuri.org/IDownloadFlow/ResumeDownloadResponse")]
    Task ResumeDownloadAsync(string downloadId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/StopDownload", ReplyAction = "http://tempuri.org/IDownloadFlow/StopDownloadResponse")]
    void StopDownload(string downloadId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/StopDownload", ReplyAction = "http://tempuri.org/IDownloadFlow/StopDownloadResponse")]
    Task StopDownloadAsync(string downloadId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/RetryDownloadDriver", ReplyAction = "http://tempuri.org/IDownloadFlow/RetryDownloadDriverResponse")]
    void RetryDownloadDriver(string downloadId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/RetryDownloadDriver", ReplyAction = "http://tempuri.org/IDownloadFlow/RetryDownloadDriverResponse")]
    Task RetryDownloadDriverAsync(string downloadId);

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/GetDownloadProgress", ReplyAction = "http://tempuri.org/IDownloadFlow/GetDownloadProgressResponse")]
    Dictionary<string, DownloadProgress> GetDownloadProgress();

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/GetDownloadProgress", ReplyAction = "http://tempuri.org/IDownloadFlow/GetDownloadProgressResponse")]
    Task<Dictionary<string, DownloadProgress>> GetDownloadProgressAsync();

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/Reset", ReplyAction = "http://tempuri.org/IDownloadFlow/ResetResponse")]
    void Reset();

    [OperationContract(Action = "http://tempuri.org/IDownloadFlow/Reset", ReplyAction = "http://tempuri.org/IDownloadFlow/ResetResponse")]
    Task ResetAsync();

    [OperationContract(Action = "http://tempuri.org/INotification/GetLastScanDetails", ReplyAction = "http://tempuri.org/INotification/GetLastScanDetailsResponse")]
    AutoDetectDetails GetLastScanDetails();

    [OperationContract(Action = "http://tempuri.org/INotification/GetLastScanDetails", ReplyAction = "http://tempuri.org/INotification/GetLastScanDetailsResponse")]
    Task<AutoDetectDetails> GetLastScanDetailsAsync();
}
