using System;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ValidadorWSFARMALINK
{
    /// <summary>
    /// Llamada SOAP a un autorizador ADESFA: la operación lleva el mensaje ADESFA (y la credencial,
    /// si la hay) y la respuesta trae el mensaje ADESFA de vuelta. Un SOAP Fault sale como excepción.
    /// </summary>
    internal static class ServicioAdesfa
    {
        internal const string Espacio = "http://autorizador.example/adesfa";

        internal static Task<string> Enviar(string Url, string Operacion, string Credencial, string MensajeAdesfa)
        {
            string sobre = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                "<" + Operacion + " xmlns=\"" + Espacio + "\">" + Credencial +
                "<MensajeAdesfa>" + SecurityElement.Escape(MensajeAdesfa) + "</MensajeAdesfa>" +
                "</" + Operacion + "></s:Body></s:Envelope>";
            return Task.Run(() => Llamar(Url, Operacion, sobre));
        }

        /// <summary>
        /// Hace el POST del sobre y devuelve el resultado de la operación.
        /// </summary>
        private static string Llamar(string Url, string Operacion, string Sobre)
        {
            using (var cliente = new HttpClient())
            {
                var contenido = new StringContent(Sobre, Encoding.UTF8, "text/xml");
                contenido.Headers.Add("SOAPAction", "\"" + Espacio + "/" + Operacion + "\"");
                HttpResponseMessage respuesta = cliente.PostAsync(Url, contenido).Result;
                XDocument doc = XDocument.Parse(respuesta.Content.ReadAsStringAsync().Result);
                XElement falla = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "faultstring");
                if (falla != null)
                    throw new Exception(falla.Value);
                return doc.Descendants().First(e => e.Name.LocalName == Operacion + "Result").Value;
            }
        }

        internal static string Credencial(CredencialFarmalink Credencial)
        {
            return new XElement("Credencial",
                new XElement("Usuario", Credencial.Usuario),
                new XElement("Clave", Credencial.Clave),
                new XElement("CodigoFarmacia", Credencial.CodigoFarmacia),
                new XElement("ClaveSoftware", Credencial.ClaveSoftware)).ToString(SaveOptions.DisableFormatting);
        }
    }
}
