namespace DSATrayCommunicationServiceProxy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSATrayCommunicationServiceProxy.ITray")]
    public interface ITray
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/Stop", ReplyAction="http://tempuri.org/ITray/StopResponse")]
        void Stop();
    }
}
