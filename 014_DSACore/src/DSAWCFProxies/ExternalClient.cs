namespace DSAWCFProxies {
    using System;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Xml.Serialization;
    using System.ServiceModel;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ExternalClient : System.ServiceModel.ClientBase<IExternal>, IExternal, IDisposable {

        public ExternalClient() {
        }

        public ExternalClient(string endpointConfigurationName) :
            base(endpointConfigurationName) {
        }

        public ExternalClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress) {
        }

        public ExternalClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress) {
        }

        public ExternalClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress) {
        }

        public DSAExternalService.DetectionResult GetProductsAndDownloads(string language, string country) {
            return base.Channel.GetProductsAndDownloads(language, country);
        }

        public System.Threading.Tasks.Task<DSAExternalService.DetectionResult> GetProductsAndDownloadsAsync(string language, string country) {
            return base.Channel.GetProductsAndDownloadsAsync(language, country);
        }

        public void StartDownload(ulong sessionId, int[] downloadIds) {
            base.Channel.StartDownload(sessionId, downloadIds);
        }

        public System.Threading.Tasks.Task StartDownloadAsync(ulong sessionId, int[] downloadIds) {
            return base.Channel.StartDownloadAsync(sessionId, downloadIds);
        }

        public DSARestService.ClientModels.DownloadStatus[] DownloadProgress(ulong sessionId) {
            return base.Channel.DownloadProgress(sessionId);
        }

        public System.Threading.Tasks.Task<DSARestService.ClientModels.DownloadStatus[]> DownloadProgressAsync(ulong sessionId) {
            return base.Channel.DownloadProgressAsync(sessionId);
        }

        public void CancelDownload(ulong sessionId, int downloadId) {
            base.Channel.CancelDownload(sessionId, downloadId);
        }

        public System.Threading.Tasks.Task CancelDownloadAsync(ulong sessionId, int downloadId) {
            return base.Channel.CancelDownloadAsync(sessionId, downloadId);
        }

        public void StartInstall(ulong sessionId, int[] downloadIds) {
            base.Channel.StartInstall(sessionId, downloadIds);
        }

        public System.Threading.Tasks.Task StartInstallAsync(ulong sessionId, int[] downloadIds) {
            return base.Channel.StartInstallAsync(sessionId, downloadIds);
        }

        public DSARestService.ClientModels.InstallStatus[] InstallProgress(ulong sessionId) {
            return base.Channel.InstallProgress(sessionId);
        }

        public System.Threading.Tasks.Task<DSARestService.ClientModels.InstallStatus[]> InstallProgressAsync(ulong sessionId) {
            return base.Channel.InstallProgressAsync(sessionId);
        }

        public void CancelInstall(ulong sessionId, int downloadId) {
            base.Channel.CancelInstall(sessionId, downloadId);
        }

        public System.Threading.Tasks.Task CancelInstallAsync(ulong sessionId, int downloadId) {
            return base.Channel.CancelInstallAsync(sessionId, downloadId);
        }
        void IDisposable.Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Dispose method that allows for finalization
        /// </summary>
        /// <param name="disposing">A boolean indicating whether or not this is finalization</param>
        protected virtual void Dispose(Boolean disposing) {
            if (!disposing) {
                return;
            }

            try {
                if (this.State != CommunicationState.Faulted) {
                    this.Close();
                }
            }
            finally {
                if (this.State != CommunicationState.Closed) {
                    this.Abort();
                }
            }
        }

        ~ExternalClient() {
            this.Dispose(false);
        }
    }
}
