namespace ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Credenciales", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class Credenciales : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClavePrestador { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClaveSoftwareCliente { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CodigoConcentrador { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SolicitudAutorizar", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class SolicitudAutorizar : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.Credenciales Credenciales { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RespuestaAutorizar", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class RespuestaAutorizar : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensaje { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SolicitudAnular", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class SolicitudAnular : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.Credenciales Credenciales { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RespuestaAnular", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class RespuestaAnular : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensaje { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SolicitudConsultar", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class SolicitudConsultar : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.Credenciales Credenciales { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RespuestaConsultar", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class RespuestaConsultar : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensaje { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SolicitudConsultarPrescripcionElectronica", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class SolicitudConsultarPrescripcionElectronica : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.Credenciales Credenciales { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RespuestaConsultarPrescripcionElectronica", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class RespuestaConsultarPrescripcionElectronica : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensaje { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SolicitudConsultarPrescripcionesPorBeneficiario", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class SolicitudConsultarPrescripcionesPorBeneficiario : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa.Credenciales Credenciales { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RespuestaConsultarPrescripcionesPorBeneficiario", Namespace="http://autorizaciones.example/servicios/farmacias")]
    public partial class RespuestaConsultarPrescripcionesPorBeneficiario : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensaje { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MensajeAdesfa { get; set; }
    }
}
