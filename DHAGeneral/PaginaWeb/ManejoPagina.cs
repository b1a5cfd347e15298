using System;
using System.IO;
using System.Net;
using System.Text;

namespace DHAGeneral.PaginaWeb
{
    /// <summary>
    /// Navegación de un sitio web con una sesión de cookies: trae páginas por GET o POST y descarga
    /// archivos dentro de la misma sesión.
    /// </summary>
    public abstract class ManejoPagina
    {
        private CookieContainer cookies = new CookieContainer();
        private bool conectado;

        public string TipoContenido { get; set; }
        public string XRequestedWith { get; set; }
        public string UserAgent { get; set; }

        protected ManejoPagina(string Host, string UrlBase)
        {
            TipoContenido = "application/x-www-form-urlencoded";
            XRequestedWith = "";
            UserAgent = "";
        }

        /// <summary>
        /// Se llama con el primer pedido de cada sesión.
        /// </summary>
        protected abstract void OnConectarseConLaPagina();

        protected abstract void ItemEstadoCambio(ItemActualizacion Item, ItemActualizacion.E_TipoEstado EstadoAnterior);

        internal void AvisarCambioEstado(ItemActualizacion Item, ItemActualizacion.E_TipoEstado EstadoAnterior)
        {
            ItemEstadoCambio(Item, EstadoAnterior);
        }

        /// <summary>
        /// Descarta las cookies: el próximo pedido empieza una sesión nueva.
        /// </summary>
        public void LimpiarSession()
        {
            cookies = new CookieContainer();
            conectado = false;
        }

        /// <summary>
        /// Trae la página por GET, o por POST con DatosPost (form-urlencoded) si los hay.
        /// </summary>
        public string TraerPaginaWeb(string Url, string DatosPost = null)
        {
            using (HttpWebResponse respuesta = Pedir(Url, DatosPost))
            using (var lector = new StreamReader(respuesta.GetResponseStream(), Encoding.UTF8))
            {
                return lector.ReadToEnd();
            }
        }

        /// <summary>
        /// Descarga Item.Ruta dentro de la sesión y lo guarda en Item.Contenido.
        /// </summary>
        public void DescargarDirecto(ItemActualizacion Item)
        {
            Item.Estado = ItemActualizacion.E_TipoEstado.Descargando;
            try
            {
                using (HttpWebResponse respuesta = Pedir(Item.Ruta, null))
                using (Stream origen = respuesta.GetResponseStream())
                using (FileStream destino = File.Create(Item.Contenido))
                {
                    origen.CopyTo(destino);
                }
                Item.Estado = ItemActualizacion.E_TipoEstado.Descargado;
            }
            catch (Exception)
            {
                Item.Estado = ItemActualizacion.E_TipoEstado.Error;
                throw;
            }
        }

        private HttpWebResponse Pedir(string Url, string DatosPost)
        {
            if (!conectado)
            {
                conectado = true;
                OnConectarseConLaPagina();
            }

            var pedido = (HttpWebRequest)WebRequest.Create(Url);
            pedido.CookieContainer = cookies;
            if (!string.IsNullOrEmpty(UserAgent)) pedido.UserAgent = UserAgent;
            if (!string.IsNullOrEmpty(XRequestedWith)) pedido.Headers["X-Requested-With"] = XRequestedWith;
            if (DatosPost != null)
            {
                byte[] datos = Encoding.UTF8.GetBytes(DatosPost);
                pedido.Method = "POST";
                pedido.ContentType = TipoContenido;
                pedido.ContentLength = datos.Length;
                using (Stream cuerpo = pedido.GetRequestStream())
                    cuerpo.Write(datos, 0, datos.Length);
            }
            return (HttpWebResponse)pedido.GetResponse();
        }
    }
}
