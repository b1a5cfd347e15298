/*
 * Downloads a wholesaler's offer spreadsheet and turns it into the OFERTASD.SUD offer file.
 * DescargarOfertas logs in through a fixed sequence of page requests and downloads the spreadsheet
 * to H:\TMP. GenerarOFERTASD then reads it row by row and writes one ArchivoOFERTA record per
 * offer. Nothing happens unless the credentials were read as valid, and any failure is logged
 * rather than thrown.
 */
using System;
using System.Globalization;
using System.IO;
using DHAGeneral.Archivos;
using DHAGeneral.PaginaWeb;
using ExcelDataReader;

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
                    // The session is cleared and the request headers set before the first request,
                    // so every page in this sequence goes out with them.
                    LimpiarSession();
                    TipoContenido = "application/x-www-form-urlencoded; charset=UTF-8";
                    XRequestedWith = "XMLHttpRequest";
                    UserAgent = "Mozilla/5.0 (Windows NT 6.1; Trident/7.0; rv:11.0) like Gecko";

                    TraerPaginaWeb("http://drogueria.delsud.com.ar/");
                    TraerPaginaWeb("http://drogueria.delsud.com.ar/Home/Index");
                    // The login fields are escaped, so a '&' or '=' in a password cannot split the
                    // form body.
                    TraerPaginaWeb("http://drogueria.delsud.com.ar/Account/Login", "Customer=" + Uri.EscapeDataString(Clave.Usuario) + "&Password=" + Uri.EscapeDataString(Clave.Clave) + "&User=" + Uri.EscapeDataString(Clave.Funcion) + "&ResolutionWidth=1440&ResolutionHeight=900&X-Requested-With=XMLHttpRequest");
                    TraerPaginaWeb("http://drogueria.delsud.com.ar/ShoppingCart?login=1");

                    string Ruta = "http://drogueria.delsud.com.ar/Catalog/DownloadFile/29";
                    string archivoOferta = "OFERTASD.XLS";
                    ItemActualizacion item = new ItemActualizacion(this, Ruta, archivoOferta, DateTime.Now, "");
                    item.Contenido = @"H:\TMP\" + archivoOferta;
                    // The file is saved as H:\TMP\OFERTASD.XLS, the same path GenerarOFERTASD
                    // opens next.
                    DescargarDirecto(item);
                    GenerarOFERTASD(archivoOferta, "SUD");
                }
                catch (Exception ex) { ServiceLocator.ServicioLoggeo.LoggearError("No se pudieron descargar las ofertas de Del Sud.", ex); }
                finally { this.XRequestedWith = ""; }
            }
        }

        /// <summary>
        /// Pasa la planilla descargada (encabezado y una fila por oferta: código de barras, descuento,
        /// cantidad mínima, tipo de oferta P/C/B/E) al OFERTASD.&lt;Extension&gt; de MAESTROS.
        /// </summary>
        private void GenerarOFERTASD(string NomArchivo, string Extension)
        {
            using (var planilla = ExcelReaderFactory.CreateReader(File.OpenRead(@"H:\TMP\" + NomArchivo)))
            using (var ofertas = new ArchivoOFERTA(@"H:\MAESTROS", Extension))
            {
                // The old offer file is deleted first, so the new one holds only this
                // spreadsheet's rows.
                ManejoArchivos.EliminarArchivo(ofertas.getRutaArchivo());
                ofertas.AbrirArchivoParaEscritura();
                // This first Read skips the header row.
                planilla.Read();
                while (planilla.Read())
                {
                    string barras = Convert.ToString(planilla.GetValue(0), CultureInfo.InvariantCulture);
                    if (String.IsNullOrWhiteSpace(barras)) continue;
                    // Only the first letter of the type counts: "costo" becomes Costo, and an
                    // empty or unknown value becomes Publico. A row with barcode 7791234567890,
                    // discount 12.5, quantity 3 and type C is written as
                    // "|7791234567890|1250|003|C|" plus CRLF.
                    string tipo = Convert.ToString(planilla.GetValue(3)).Trim().ToUpper();
                    ofertas.GrabarOFERTA(barras.Trim(), Convert.ToDecimal(planilla.GetValue(1)), Convert.ToInt32(planilla.GetValue(2)),
                        tipo.StartsWith("C") ? ArchivoOFERTA.E_TipoAplicacionOferta.Costo :
                        tipo.StartsWith("B") ? ArchivoOFERTA.E_TipoAplicacionOferta.Bonificado :
                        tipo.StartsWith("E") ? ArchivoOFERTA.E_TipoAplicacionOferta.Especial : ArchivoOFERTA.E_TipoAplicacionOferta.Publico);
                }
            }
        }

        #region Miembros de ManejoPagina

        protected override void OnConectarseConLaPagina() { }

        #endregion

        protected override void ItemEstadoCambio(ItemActualizacion Item, ItemActualizacion.E_TipoEstado EstadoAnterior) { }
    }
}
