namespace ValidadorMIDERIO.WebServiceNORRELIA {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:ValidarRecetaHandler", ConfigurationName="WebServiceNORRELIA.ValidarRecetaHandler")]
    public interface ValidarRecetaHandler {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:ValidarRecetaHandler#validarReceta", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="s-gensym3")]
        string validarReceta(string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:ValidarRecetaHandler#anularReceta", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="s-gensym3")]
        string anularReceta(string xml);
    }
}
