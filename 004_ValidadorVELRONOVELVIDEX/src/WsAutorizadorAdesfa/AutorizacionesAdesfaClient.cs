namespace ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AutorizacionesAdesfaClient : System.ServiceModel.ClientBase<ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.AutorizacionesAdesfa>, ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.AutorizacionesAdesfa {
        
        public AutorizacionesAdesfaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaAutorizar Autorizar(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudAutorizar solicitud) {
            return base.Channel.Autorizar(solicitud);
        }
        
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaAnular Anular(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudAnular solicitud) {
            return base.Channel.Anular(solicitud);
        }
        
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaConsultar Consultar(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudConsultar solicitud) {
            return base.Channel.Consultar(solicitud);
        }
        
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaConsultarPrescripcionElectronica ConsultarPrescripcionElectronica(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudConsultarPrescripcionElectronica solicitud) {
            return base.Channel.ConsultarPrescripcionElectronica(solicitud);
        }
        
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaConsultarPrescripcionesPorBeneficiario ConsultarPrescripcionesPorBeneficiario(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudConsultarPrescripcionesPorBeneficiario solicitud) {
            return base.Channel.ConsultarPrescripcionesPorBeneficiario(solicitud);
        }
    }
}
