using System.Configuration;

namespace ValidadorWSFARMALINK
{
    /// <summary>
    /// Autorizador de IMED (RUTAIMED en App.config): valida la receta y devuelve la respuesta ADESFA.
    /// </summary>
    public class AutorizadorIMED
    {
        public string ValidarReceta(string Xml)
        {
            return ServicioAdesfa.Enviar(ConfigurationManager.AppSettings["RUTAIMED"], "ValidarReceta", "", Xml).Result;
        }
    }
}
