namespace DSACommunicationServiceProxy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AutoDetectDetails", Namespace="http://schemas.datacontract.org/2004/07/DSACore.WcfModels")]
    public partial class AutoDetectDetails
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AvailableUpdates { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Ticks { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UserInitiatedScan { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InstallDetail", Namespace="http://schemas.datacontract.org/2004/07/DSACore.WcfModels")]
    public partial class InstallDetail
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CommandParameters { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DownloadDirectory { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileHash { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FileSize { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HardwareSignature { get; set; }
    }
}
