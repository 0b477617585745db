namespace SELLELIO.SvcClient {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ILEDSVCWIN")]
    public interface ILEDSVCWIN {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILEDSVCWIN/GetInfo", ReplyAction="http://tempuri.org/ILEDSVCWIN/GetInfoResponse")]
        string GetInfo(string para);
    }
}
