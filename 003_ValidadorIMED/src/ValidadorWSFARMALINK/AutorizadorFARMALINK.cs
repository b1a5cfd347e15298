using System.Configuration;

namespace ValidadorWSFARMALINK
{
    /// <summary>
    /// Autorizador de FARMALINK (RUTAFARMALINK en App.config) con la credencial del prestador.
    /// Cada operación envía el mensaje ADESFA y devuelve la respuesta ADESFA.
    /// </summary>
    public class AutorizadorFARMALINK
    {
        private readonly CredencialFarmalink credencial;

        public AutorizadorFARMALINK(CredencialFarmalink Credencial)
        {
            credencial = Credencial;
        }

        public string ConsultarRecetaVenta(string Xml) { return Enviar("ConsultarRecetaVenta", Xml); }

        public string AnulacionRecetaVenta(string Xml) { return Enviar("AnulacionRecetaVenta", Xml); }

        public string ConsultarRecetaElectronica(string Xml) { return Enviar("ConsultarRecetaElectronica", Xml); }

        public string AutorizarRecetaVenta(string Xml) { return Enviar("AutorizarRecetaVenta", Xml); }

        private string Enviar(string Operacion, string Xml)
        {
            return ServicioAdesfa.Enviar(ConfigurationManager.AppSettings["RUTAFARMALINK"], Operacion, ServicioAdesfa.Credencial(credencial), Xml).Result;
        }
    }
}
