using System;
using DHAGeneral.PaginaWeb;

namespace PrireBex.Descargas.Drogdsud
{
    public class OfertasDrogdsud : ManejoPagina
    {
        public OfertasDrogdsud()
            : base("www.delsud.com.ar", "http://www.delsud.com.ar") { }

        public void DescargarOfertas(ClaveDrogueria Clave)
        {
            if (Clave.DatosValidos)
            {
                try
                {
                    LimpiarSession();
                    TipoContenido = "application/x-www-form-urlencoded; charset=UTF-8";
                    XRequestedWith = "XMLHttpRequest";
                    UserAgent = "Mozilla/5.0 (Windows NT 6.1; Trident/7.0; rv:11.0) like Gecko";

                    TraerPaginaWeb("http://drogueria.delsud.com.ar/");
                    TraerPaginaWeb("http://drogueria.delsud.com.ar/Home/Index");
                    TraerPaginaWeb("http://drogueria.delsud.com.ar/Account/Login", "Customer=" + Clave.Usuario + "&Password=" + Clave.Clave + "&User=" + Clave.Funcion + "&ResolutionWidth=1440&ResolutionHeight=900&X-Requested-With=XMLHttpRequest");
                    TraerPaginaWeb("http://drogueria.delsud.com.ar/ShoppingCart?login=1");

                    string Ruta = "http://drogueria.delsud.com.ar/Catalog/DownloadFile/29";
                    string archivoOferta = "OFERTASD.XLS";
                    ItemActualizacion item = new ItemActualizacion(this, Ruta, archivoOferta, DateTime.Now, "");
                    item.Contenido = @"H:\TMP\" + archivoOferta;
                    DescargarDirecto(item);
                    GenerarOFERTASD(archivoOferta, "SUD");
                }
                catch (Exception) { }
                finally { this.XRequestedWith = ""; }
            }
        }

        private void GenerarOFERTASD(string NomArchivo, string Extension)
        {

        }

        #region Miembros de ManejoPagina

        protected override void OnConectarseConLaPagina() { }

        #endregion

        protected override void ItemEstadoCambio(ItemActualizacion Item, ItemActualizacion.E_TipoEstado EstadoAnterior) { }
    }
}
