namespace ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://autorizaciones.example/servicios/farmacias", ConfigurationName="WsAutorizadorAdesfa.Au" +
        "torizacionesAdesfa")]
    public interface AutorizacionesAdesfa {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/Autorizar", ReplyAction="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/AutorizarRespons" +
            "e")]
        ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaAutorizar Autorizar(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudAutorizar solicitud);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/Anular", ReplyAction="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/AnularResponse")]
        ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaAnular Anular(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudAnular solicitud);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/Consultar", ReplyAction="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/ConsultarRespon" +
            "se")]
        ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaConsultar Consultar(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudConsultar solicitud);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/ConsultarPrescripcionE" +
            "lectronica", ReplyAction="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/ConsultarPrescripcionElectronicaR" +
            "esponse")]
        ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaConsultarPrescripcionElectronica ConsultarPrescripcionElectronica(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudConsultarPrescripcionElectronica solicitud);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/ConsultarPrescripcio" +
            "nesPorBeneficiario", ReplyAction="http://autorizaciones.example/servicios/farmacias/AutorizacionesAdesfa/ConsultarPrescripcionesPorBe" +
            "neficiarioResponse")]
        ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.RespuestaConsultarPrescripcionesPorBeneficiario ConsultarPrescripcionesPorBeneficiario(ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.SolicitudConsultarPrescripcionesPorBeneficiario solicitud);
    }
}
