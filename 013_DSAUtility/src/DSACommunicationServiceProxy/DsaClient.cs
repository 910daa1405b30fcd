namespace DSACommunicationServiceProxy
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DsaClient : System.ServiceModel.ClientBase<DSACommunicationServiceProxy.IDsa>, System.IDisposable, DSACommunicationServiceProxy.IDsa
    {
        
        // Closes the channel, or aborts it where it faulted (Close would throw there)
        void System.IDisposable.Dispose()
        {
            try
            {
                if ((this.State != System.ServiceModel.CommunicationState.Faulted))
                {
                    this.Close();
                }
            }
            finally
            {
                if ((this.State != System.ServiceModel.CommunicationState.Closed))
                {
                    this.Abort();
                }
            }
        }
        
        public DsaClient()
        {
        }
        
        public void SetLogDirectorySetting(string value)
        {
            base.Channel.SetLogDirectorySetting(value);
        }
        
        public System.Threading.Tasks.Task SetLogDirectorySettingAsync(string value)
        {
            return base.Channel.SetLogDirectorySettingAsync(value);
        }
        
        public void SetDownloadDirectorySetting(string value)
        {
            base.Channel.SetDownloadDirectorySetting(value);
        }
        
        public System.Threading.Tasks.Task SetDownloadDirectorySettingAsync(string value)
        {
            return base.Channel.SetDownloadDirectorySettingAsync(value);
        }
        
        public void SetConcurrentDownloadsSetting(int value)
        {
            base.Channel.SetConcurrentDownloadsSetting(value);
        }
        
        public System.Threading.Tasks.Task SetConcurrentDownloadsSettingAsync(int value)
        {
            return base.Channel.SetConcurrentDownloadsSettingAsync(value);
        }
        
        public void SetAutoCheckScanFrequencySetting(DSACommunicationServiceProxy.AutoCheckScanFrequency value)
        {
            base.Channel.SetAutoCheckScanFrequencySetting(value);
        }
        
        public System.Threading.Tasks.Task SetAutoCheckScanFrequencySettingAsync(DSACommunicationServiceProxy.AutoCheckScanFrequency value)
        {
            return base.Channel.SetAutoCheckScanFrequencySettingAsync(value);
        }
        
        public void SetLanguageSetting(DSACommunicationServiceProxy.LanguageSetting value)
        {
            base.Channel.SetLanguageSetting(value);
        }
        
        public System.Threading.Tasks.Task SetLanguageSettingAsync(DSACommunicationServiceProxy.LanguageSetting value)
        {
            return base.Channel.SetLanguageSettingAsync(value);
        }
        
        public void SetSourceEnvironmentSetting(DSACommunicationServiceProxy.SourceEnvironment value)
        {
            base.Channel.SetSourceEnvironmentSetting(value);
        }
        
        public System.Threading.Tasks.Task SetSourceEnvironmentSettingAsync(DSACommunicationServiceProxy.SourceEnvironment value)
        {
            return base.Channel.SetSourceEnvironmentSettingAsync(value);
        }
        
        public void SetOverrideIntelDetectionSetting(bool value)
        {
            base.Channel.SetOverrideIntelDetectionSetting(value);
        }
        
        public System.Threading.Tasks.Task SetOverrideIntelDetectionSettingAsync(bool value)
        {
            return base.Channel.SetOverrideIntelDetectionSettingAsync(value);
        }
        
        public void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory)
        {
            base.Channel.SetSessionDownloadDirectory(sessionId, downloadDirectory);
        }
        
        public System.Threading.Tasks.Task SetSessionDownloadDirectoryAsync(ulong sessionId, string downloadDirectory)
        {
            return base.Channel.SetSessionDownloadDirectoryAsync(sessionId, downloadDirectory);
        }
        
        public DSACommunicationServiceProxy.InstallDetail GetInstallDetail(ulong sessionId, int recordId)
        {
            return base.Channel.GetInstallDetail(sessionId, recordId);
        }
        
        public System.Threading.Tasks.Task<DSACommunicationServiceProxy.InstallDetail> GetInstallDetailAsync(ulong sessionId, int recordId)
        {
            return base.Channel.GetInstallDetailAsync(sessionId, recordId);
        }
        
        public void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath)
        {
            base.Channel.SetArchiveExtractPath(sessionId, recordId, extractPath);
        }
        
        public System.Threading.Tasks.Task SetArchiveExtractPathAsync(ulong sessionId, int recordId, string extractPath)
        {
            return base.Channel.SetArchiveExtractPathAsync(sessionId, recordId, extractPath);
        }
        
        public DSACommunicationServiceProxy.AutoDetectDetails GetLastScanDetails()
        {
            return base.Channel.GetLastScanDetails();
        }
        
        public System.Threading.Tasks.Task<DSACommunicationServiceProxy.AutoDetectDetails> GetLastScanDetailsAsync()
        {
            return base.Channel.GetLastScanDetailsAsync();
        }
    }
}
