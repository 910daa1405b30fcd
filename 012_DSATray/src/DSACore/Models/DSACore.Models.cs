namespace DSACore.Models {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DriverInfo", Namespace="http://schemas.datacontract.org/2004/07/DSACore.Models")]
    public class DriverInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string AvailablePackageDateField;
        
        private string AvailablePackageNameField;
        
        private string AvailablePackagePathField;
        
        private string AvailablePackageVersionField;
        
        private string BitnessField;
        
        private string CurrentDriverDateField;
        
        private string CurrentDriverDescriptionField;
        
        private string CurrentDriverManufacturerField;
        
        private string CurrentDriverVersionField;
        
        private string CurrentPackageDateField;
        
        private string CurrentPackageVersionField;
        
        private string DownloadedUrlField;
        
        private string DriverClassGuidField;
        
        private int DriverIdField;
        
        private string FileNameField;
        
        private bool HardwareFoundField;
        
        private bool HardwareInstalledField;
        
        private string HwDescriptionField;
        
        private string HwSignatureField;
        
        private string InfFileField;
        
        private string InstallErrorInfoField;
        
        private string InstallResultField;
        
        private bool IsInstallSuccessfulField;
        
        private string LogFileDirectoryField;
        
        private string OSField;
        
        private string RegionField;
        
        private string RegistrySubkeyField;
        
        private string TypeField;
        
        private string VersionAfterInstallationField;
        
        private string VersionBeforeInstallationField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AvailablePackageDate {
            get {
                return this.AvailablePackageDateField;
            }
            set {
                this.AvailablePackageDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AvailablePackageName {
            get {
                return this.AvailablePackageNameField;
            }
            set {
                this.AvailablePackageNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AvailablePackagePath {
            get {
                return this.AvailablePackagePathField;
            }
            set {
                this.AvailablePackagePathField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AvailablePackageVersion {
            get {
                return this.AvailablePackageVersionField;
            }
            set {
                this.AvailablePackageVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Bitness {
            get {
                return this.BitnessField;
            }
            set {
                this.BitnessField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentDriverDate {
            get {
                return this.CurrentDriverDateField;
            }
            set {
                this.CurrentDriverDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentDriverDescription {
            get {
                return this.CurrentDriverDescriptionField;
            }
            set {
                this.CurrentDriverDescriptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentDriverManufacturer {
            get {
                return this.CurrentDriverManufacturerField;
            }
            set {
                this.CurrentDriverManufacturerField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentDriverVersion {
            get {
                return this.CurrentDriverVersionField;
            }
            set {
                this.CurrentDriverVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentPackageDate {
            get {
                return this.CurrentPackageDateField;
            }
            set {
                this.CurrentPackageDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentPackageVersion {
            get {
                return this.CurrentPackageVersionField;
            }
            set {
                this.CurrentPackageVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DownloadedUrl {
            get {
                return this.DownloadedUrlField;
            }
            set {
                this.DownloadedUrlField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DriverClassGuid {
            get {
                return this.DriverClassGuidField;
            }
            set {
                this.DriverClassGuidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DriverId {
            get {
                return this.DriverIdField;
            }
            set {
                this.DriverIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                this.FileNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HardwareFound {
            get {
                return this.HardwareFoundField;
            }
            set {
                this.HardwareFoundField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HardwareInstalled {
            get {
                return this.HardwareInstalledField;
            }
            set {
                this.HardwareInstalledField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HwDescription {
            get {
                return this.HwDescriptionField;
            }
            set {
                this.HwDescriptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HwSignature {
            get {
                return this.HwSignatureField;
            }
            set {
                this.HwSignatureField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InfFile {
            get {
                return this.InfFileField;
            }
            set {
                this.InfFileField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallErrorInfo {
            get {
                return this.InstallErrorInfoField;
            }
            set {
                this.InstallErrorInfoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallResult {
            get {
                return this.InstallResultField;
            }
            set {
                this.InstallResultField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsInstallSuccessful {
            get {
                return this.IsInstallSuccessfulField;
            }
            set {
                this.IsInstallSuccessfulField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LogFileDirectory {
            get {
                return this.LogFileDirectoryField;
            }
            set {
                this.LogFileDirectoryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OS {
            get {
                return this.OSField;
            }
            set {
                this.OSField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Region {
            get {
                return this.RegionField;
            }
            set {
                this.RegionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistrySubkey {
            get {
                return this.RegistrySubkeyField;
            }
            set {
                this.RegistrySubkeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Type {
            get {
                return this.TypeField;
            }
            set {
                this.TypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VersionAfterInstallation {
            get {
                return this.VersionAfterInstallationField;
            }
            set {
                this.VersionAfterInstallationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VersionBeforeInstallation {
            get {
                return this.VersionBeforeInstallationField;
            }
            set {
                this.VersionBeforeInstallationField = value;
            }
        }
    }
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DownloadRecord", Namespace="http://schemas.datacontract.org/2004/07/DSACore.Models")]
    public class DownloadRecord : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private DriverInfo DetectionInfoField;
        
        private System.Collections.Generic.Dictionary<string, LocalizedDriverDetails> DriverDetailsByLanguageField;
        
        private long ExpectedFileSizeField;
        
        private string File_NameField;
        
        private string File_UrlField;
        
        private string[] HardwareSignaturesField;
        
        private string IdField;
        
        private RebootFlag InstallRebootFlagField;
        
        private InstallSpecialCase InstallSpecialCaseField;
        
        private InstallationState InstallationStateField;
        
        private string InstalledVersionField;
        
        private string Installer_Cmd_LineField;
        
        private string Installer_Reboot_FlagField;
        
        private string Installer_Result_KeyField;
        
        private string Installer_Version_KeyField;
        
        private bool IntelComponentField;
        
        private bool Is4IdField;
        
        private bool IsCheckedField;
        
        private bool IsCurrentField;
        
        private bool IsDownloadableField;
        
        private bool IsEnabledField;
        
        private bool IsInstalledField;
        
        private bool IsSelectedForDownloadField;
        
        private string PreferedLanguageField;
        
        private System.DateTime Release_DateField;
        
        private string StatusField;
        
        private int[] SupportedOsIdsField;
        
        private string TypeField;
        
        private string VersionField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DriverInfo DetectionInfo {
            get {
                return this.DetectionInfoField;
            }
            set {
                this.DetectionInfoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<string, LocalizedDriverDetails> DriverDetailsByLanguage {
            get {
                return this.DriverDetailsByLanguageField;
            }
            set {
                this.DriverDetailsByLanguageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long ExpectedFileSize {
            get {
                return this.ExpectedFileSizeField;
            }
            set {
                this.ExpectedFileSizeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string File_Name {
            get {
                return this.File_NameField;
            }
            set {
                this.File_NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string File_Url {
            get {
                return this.File_UrlField;
            }
            set {
                this.File_UrlField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] HardwareSignatures {
            get {
                return this.HardwareSignaturesField;
            }
            set {
                this.HardwareSignaturesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RebootFlag InstallRebootFlag {
            get {
                return this.InstallRebootFlagField;
            }
            set {
                this.InstallRebootFlagField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public InstallSpecialCase InstallSpecialCase {
            get {
                return this.InstallSpecialCaseField;
            }
            set {
                this.InstallSpecialCaseField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public InstallationState InstallationState {
            get {
                return this.InstallationStateField;
            }
            set {
                this.InstallationStateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstalledVersion {
            get {
                return this.InstalledVersionField;
            }
            set {
                this.InstalledVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Installer_Cmd_Line {
            get {
                return this.Installer_Cmd_LineField;
            }
            set {
                this.Installer_Cmd_LineField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Installer_Reboot_Flag {
            get {
                return this.Installer_Reboot_FlagField;
            }
            set {
                this.Installer_Reboot_FlagField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Installer_Result_Key {
            get {
                return this.Installer_Result_KeyField;
            }
            set {
                this.Installer_Result_KeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Installer_Version_Key {
            get {
                return this.Installer_Version_KeyField;
            }
            set {
                this.Installer_Version_KeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IntelComponent {
            get {
                return this.IntelComponentField;
            }
            set {
                this.IntelComponentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Is4Id {
            get {
                return this.Is4IdField;
            }
            set {
                this.Is4IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsChecked {
            get {
                return this.IsCheckedField;
            }
            set {
                this.IsCheckedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsCurrent {
            get {
                return this.IsCurrentField;
            }
            set {
                this.IsCurrentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsDownloadable {
            get {
                return this.IsDownloadableField;
            }
            set {
                this.IsDownloadableField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsEnabled {
            get {
                return this.IsEnabledField;
            }
            set {
                this.IsEnabledField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsInstalled {
            get {
                return this.IsInstalledField;
            }
            set {
                this.IsInstalledField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSelectedForDownload {
            get {
                return this.IsSelectedForDownloadField;
            }
            set {
                this.IsSelectedForDownloadField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PreferedLanguage {
            get {
                return this.PreferedLanguageField;
            }
            set {
                this.PreferedLanguageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Release_Date {
            get {
                return this.Release_DateField;
            }
            set {
                this.Release_DateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] SupportedOsIds {
            get {
                return this.SupportedOsIdsField;
            }
            set {
                this.SupportedOsIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Type {
            get {
                return this.TypeField;
            }
            set {
                this.TypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                this.VersionField = value;
            }
        }
    }
}
