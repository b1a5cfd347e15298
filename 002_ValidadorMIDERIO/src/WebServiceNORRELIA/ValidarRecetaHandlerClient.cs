namespace ValidadorMIDERIO.WebServiceNORRELIA {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ValidarRecetaHandlerClient : System.ServiceModel.ClientBase<ValidarRecetaHandler>, ValidarRecetaHandler {
        
        public ValidarRecetaHandlerClient() {
        }
        
        public ValidarRecetaHandlerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ValidarRecetaHandlerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ValidarRecetaHandlerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ValidarRecetaHandlerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string validarReceta(string xml) {
            return base.Channel.validarReceta(xml);
        }
        
        public string anularReceta(string xml) {
            return base.Channel.anularReceta(xml);
        }
    }
}
