namespace SELLELIO.SvcClient {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SXDBLClient : System.ServiceModel.ClientBase<SELLELIO.SvcClient.ILEDSVCWIN>, SELLELIO.SvcClient.ILEDSVCWIN {
        public SXDBLClient() {
        }
        public SXDBLClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        public SXDBLClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        public SXDBLClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        public SXDBLClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        public string GetInfo(string para) {
            return base.Channel.GetInfo(para);
        }
    }
}
