namespace DSATray.ServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WindowSettings", Namespace="http://schemas.datacontract.org/2004/07/DSAUtility.Model.Settings")]
    [System.SerializableAttribute()]
    public partial class WindowSettings : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<double> HeightField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> MaximisedField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<double> WidthField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<double> XPositionField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<double> YPositionField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private double ZoomLevelField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.Nullable<double> Height {
            get {
                return this.HeightField;
            }
            set {
                if ((this.HeightField.Equals(value) != true)) {
                    this.HeightField = value;
                    this.RaisePropertyChanged("Height");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.Nullable<bool> Maximised {
            get {
                return this.MaximisedField;
            }
            set {
                if ((this.MaximisedField.Equals(value) != true)) {
                    this.MaximisedField = value;
                    this.RaisePropertyChanged("Maximised");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.Nullable<double> Width {
            get {
                return this.WidthField;
            }
            set {
                if ((this.WidthField.Equals(value) != true)) {
                    this.WidthField = value;
                    this.RaisePropertyChanged("Width");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.Nullable<double> XPosition {
            get {
                return this.XPositionField;
            }
            set {
                if ((this.XPositionField.Equals(value) != true)) {
                    this.XPositionField = value;
                    this.RaisePropertyChanged("XPosition");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.Nullable<double> YPosition {
            get {
                return this.YPositionField;
            }
            set {
                if ((this.YPositionField.Equals(value) != true)) {
                    this.YPositionField = value;
                    this.RaisePropertyChanged("YPosition");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public double ZoomLevel {
            get {
                return this.ZoomLevelField;
            }
            set {
                if ((this.ZoomLevelField.Equals(value) != true)) {
                    this.ZoomLevelField = value;
                    this.RaisePropertyChanged("ZoomLevel");
                }
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.ITray")]
    public interface ITray {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/ShowSettings", ReplyAction="http://tempuri.org/ITray/ShowSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.ExceptionDetail), Action="http://tempuri.org/ITray/ShowSettingsExceptionFault", Name="ExceptionDetail", Namespace="http://schemas.datacontract.org/2004/07/System.ServiceModel")]
        void ShowSettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/ShowSettings", ReplyAction="http://tempuri.org/ITray/ShowSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.ExceptionDetail), Action="http://tempuri.org/ITray/ShowSettingsExceptionFault", Name="ExceptionDetail", Namespace="http://schemas.datacontract.org/2004/07/System.ServiceModel")]
        System.Threading.Tasks.Task ShowSettingsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/StartAutoScan", ReplyAction="http://tempuri.org/ITray/StartAutoScanResponse")]
        void StartAutoScan();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/StartAutoScan", ReplyAction="http://tempuri.org/ITray/StartAutoScanResponse")]
        System.Threading.Tasks.Task StartAutoScanAsync();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ITrayChannel : ITray, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TrayClient : System.ServiceModel.ClientBase<ITray>, System.IDisposable, ITray {
        
        void System.IDisposable.Dispose() {
            this.Dispose(true);
        }
        
        protected virtual void Dispose(bool disposing) {
            if ((disposing != true)) {
                return;
            }
            try {
                if ((this.State != System.ServiceModel.CommunicationState.Faulted)) {
                    this.Close();
                }
            }
            finally {
                if ((this.State != System.ServiceModel.CommunicationState.Closed)) {
                    this.Abort();
                }
            }
        }
        
        ~TrayClient() {
            this.Dispose(false);
        }
        
        public TrayClient() {
        }
        
        public TrayClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TrayClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TrayClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TrayClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void ShowSettings() {
            base.Channel.ShowSettings();
        }
        
        public System.Threading.Tasks.Task ShowSettingsAsync() {
            return base.Channel.ShowSettingsAsync();
        }
        
        public void StartAutoScan() {
            base.Channel.StartAutoScan();
        }
        
        public System.Threading.Tasks.Task StartAutoScanAsync() {
            return base.Channel.StartAutoScanAsync();
        }
    }
}
