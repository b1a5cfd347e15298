/*
 * Talks to one FTP server through FtpWebRequest. setParametrosServidorFTP must come first, because
 * every request is built from the stored server and credentials. The listing reads the detailed
 * directory list and then asks the date of each matching file. Downloads and uploads share one
 * copy loop that raises ProgresoMovimientoFTP per chunk, and an upload ends by raising
 * FinalizoSubidaFTP.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DHAGeneral.FTP
{
    /// <summary>
    /// Cliente FTP de un servidor (modo pasivo, binario): listado con fecha y tamaño, descarga y subida.
    /// </summary>
    public class ManejoFTP : IManejoFTP
    {
        public enum E_CampoOrdenamiento { Nombre, Fecha, Tamano }

        /// <summary>
        /// Only the scheme, host and port of this URI are used when building requests, and any path
        /// in it is dropped.
        /// </summary>
        private Uri servidor;
        private NetworkCredential credenciales;
        private string directorio = "";

        public event ProgresoFTPEventHandler ProgresoMovimientoFTP;
        public event ProgresoFTPEventHandler FinalizoSubidaFTP;

        public ManejoFTP() { }

        public string NombreHost
        {
            get { return servidor == null ? "" : servidor.Host; }
        }

        public void setParametrosServidorFTP(string Servidor, string Usuario, string Clave)
        {
            // A string without a scheme, such as a bare host name, is not an absolute URI and
            // makes this constructor throw.
            servidor = new Uri(Servidor);
            credenciales = new NetworkCredential(Usuario, Clave);
        }

        public void setDirectorio(string Directorio)
        {
            // For example, "/pub/datos/" becomes "pub/datos", and null becomes empty.
            directorio = (Directorio ?? "").Trim('/');
        }

        /// <summary>
        /// Archivos del directorio actual cuyo nombre cumple el filtro (admite * y ?), con su fecha y tamaño.
        /// </summary>
        public List<ArchivoFTP> getContenidoDirectorio(string Filtro, E_CampoOrdenamiento Orden)
        {
            // Escape turns * into \* and ? into \?, which are then replaced by .* and a single
            // dot. So "*.ZIP" becomes ^.*\.ZIP$ and, being case-insensitive, also matches a.zip.
            var patron = new Regex("^" + Regex.Escape(Filtro).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            // Listado de estilo Unix: permisos, enlaces, dueño, grupo, tamaño, mes, día, hora o año y nombre.
            var tamanos = new Dictionary<string, long>();
            using (WebResponse respuesta = Pedido(RutaEnDirectorio(""), WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (var lector = new StreamReader(respuesta.GetResponseStream()))
            {
                for (string linea; (linea = lector.ReadLine()) != null;)
                {
                    // The limit of nine parts keeps the file name whole in the last part, spaces
                    // included.
                    string[] campos = linea.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                    // Lines with another number of fields, such as a total line, and directory
                    // entries starting with d are skipped. A repeated name keeps the last size.
                    if (campos.Length == 9 && !campos[0].StartsWith("d") && patron.IsMatch(campos[8]))
                        tamanos[campos[8]] = long.Parse(campos[4]);
                }
            }

            var lista = new List<ArchivoFTP>();
            foreach (var archivo in tamanos)
            {
                DateTime fecha;
                // Makes one extra request per matching file, each on its own connection because
                // KeepAlive is off.
                using (var respuesta = (FtpWebResponse)Pedido(RutaEnDirectorio(archivo.Key), WebRequestMethods.Ftp.GetDateTimestamp).GetResponse())
                    fecha = respuesta.LastModified;
                lista.Add(new ArchivoFTP(this, directorio, archivo.Key, (int)archivo.Value, fecha));
            }

            if (Orden == E_CampoOrdenamiento.Fecha) return lista.OrderBy(a => a.Fecha).ToList();
            if (Orden == E_CampoOrdenamiento.Tamano) return lista.OrderBy(a => a.Tamano).ToList();
            return lista.OrderBy(a => a.Nombre, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Descarga el archivo a Archivo.DirectorioDestino.
        /// </summary>
        public void DescargarArchivo(ArchivoFTP Archivo)
        {
            var reloj = Stopwatch.StartNew();
            Directory.CreateDirectory(Archivo.DirectorioDestino);
            using (WebResponse respuesta = Pedido(Archivo.getRutaFTP(), WebRequestMethods.Ftp.DownloadFile).GetResponse())
            using (Stream origen = respuesta.GetResponseStream())
            using (FileStream destino = File.Create(Archivo.getRutaCompletaDestinoArchivo()))
            {
                Copiar(origen, destino, Archivo.Nombre, Archivo.Tamano, reloj);
            }
        }

        /// <summary>
        /// Descarga el archivo por HTTP del sitio web del mismo servidor (ftp.dominio pasa a www.dominio).
        /// </summary>
        public void DescargarArchivoHTTP(ArchivoFTP Archivo)
        {
            string host = NombreHost.StartsWith("ftp.") ? "www." + NombreHost.Substring(4) : NombreHost;
            Directory.CreateDirectory(Archivo.DirectorioDestino);
            using (var cliente = new WebClient())
            {
                cliente.DownloadFile("http://" + host + "/" + Archivo.getRutaFTP().Replace("public_html/", ""), Archivo.getRutaCompletaDestinoArchivo());
            }
        }

        /// <summary>
        /// Sube el archivo al directorio actual con el nombre indicado. El resultado (y el error si
        /// lo hubo) llega por FinalizoSubidaFTP; la tarea no falla.
        /// </summary>
        public Task SubirArchivo(string ArchivoLocal, string NombreDestino)
        {
            // The work runs on a thread-pool thread, so both events are raised there and UI
            // handlers must marshal to their own thread.
            return Task.Run(() =>
            {
                var reloj = Stopwatch.StartNew();
                Exception error = null;
                // These keep the count reached when an error occurs, so the final event reports
                // the partial transfer.
                long total = 0, movidos = 0;
                try
                {
                    FtpWebRequest pedido = Pedido(RutaEnDirectorio(NombreDestino), WebRequestMethods.Ftp.UploadFile);
                    using (FileStream origen = File.OpenRead(ArchivoLocal))
                    {
                        total = origen.Length;
                        using (Stream destino = pedido.GetRequestStream())
                            movidos = Copiar(origen, destino, NombreDestino, total, reloj);
                    }
                    // The response is taken only after the request stream is closed, which is when
                    // the server confirms the upload, and a failure there is caught as well.
                    pedido.GetResponse().Dispose();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // Raised exactly once per upload, with Excepcion null on success.
                FinalizoSubidaFTP?.Invoke(this, new ProgresoEventArgs(ArchivoLocal, movidos, total, reloj.Elapsed, error));
            });
        }

        /// <summary>
        /// Copies in 64 KiB chunks and raises one progress event per chunk. Total is only passed
        /// through for reporting, and the return value is the number of bytes actually moved.
        /// </summary>
        private long Copiar(Stream Origen, Stream Destino, string Nombre, long Total, Stopwatch Reloj)
        {
            byte[] buffer = new byte[65536];
            long movidos = 0;
            for (int n; (n = Origen.Read(buffer, 0, buffer.Length)) > 0;)
            {
                Destino.Write(buffer, 0, n);
                movidos += n;
                ProgresoMovimientoFTP?.Invoke(this, new ProgresoEventArgs(Nombre, movidos, Total, Reloj.Elapsed));
            }
            return movidos;
        }

        private string RutaEnDirectorio(string Nombre)
        {
            // For example, directorio "pub" and "a.txt" give "pub/a.txt", and with no directory
            // the name is used alone.
            return directorio.Length > 0 ? directorio + "/" + Nombre : Nombre;
        }

        private FtpWebRequest Pedido(string Ruta, string Metodo)
        {
            var pedido = (FtpWebRequest)WebRequest.Create(servidor.GetLeftPart(UriPartial.Authority) + "/" + Ruta);
            pedido.Method = Metodo;
            pedido.Credentials = credenciales;
            pedido.UsePassive = true;
            // Binary mode moves bytes unchanged, with no line-ending translation, and with
            // KeepAlive off each request closes its connection when done.
            pedido.UseBinary = true;
            pedido.KeepAlive = false;
            // FTP no pasa por el proxy HTTP del equipo.
            pedido.Proxy = null;
            return pedido;
        }
    }
}
