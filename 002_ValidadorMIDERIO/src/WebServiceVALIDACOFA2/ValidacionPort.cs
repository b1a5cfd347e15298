namespace ValidadorMIDERIO.WebServiceVALIDACOFA2 {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:Validacion", ConfigurationName="WebServiceVALIDACOFA2.ValidacionPort")]
    public interface ValidacionPort {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Validacion#validarXML", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="respuesta")]
        string validarXML(string version, string empresa, string actividad, string licencia, string mensaje);
    }
}
