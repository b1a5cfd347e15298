using System;
using System.IO;
using System.Net;
using System.Text;

namespace SetHTTPGet
{
    /// <summary>
    /// Envía un mensaje SOAP por POST y devuelve el texto de la respuesta, o "" si no la hubo.
    /// </summary>
    public static class HTTPpost
    {
        public static string HttpPost(string Url, string Xml)
        {
            try
            {
                var pedido = (HttpWebRequest)WebRequest.Create(Url);
                pedido.Method = "POST";
                pedido.ContentType = "text/xml; charset=utf-8";
                byte[] datos = Encoding.UTF8.GetBytes(Xml);
                pedido.ContentLength = datos.Length;
                using (Stream cuerpo = pedido.GetRequestStream())
                    cuerpo.Write(datos, 0, datos.Length);
                using (WebResponse respuesta = pedido.GetResponse())
                using (var lector = new StreamReader(respuesta.GetResponseStream()))
                    return lector.ReadToEnd();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
