/*
 * Checks the update sites for a newer archivos.txt, downloads and applies the files it lists, then
 * uploads the station's result files. HayNuevoArchivosTXTParaActualizar must run first: it fills
 * the local folder paths and refreshes the shared _InfoArchFTP list whose Descargar/Actualizar
 * flags drive ProcesarArchivosFTP. Padrones and transferencias are then processed one by one, with
 * file markers in the RutaVELRALIX folders used to talk with the other programs. Every download
 * tries a chain of web service, FTP and HTTP sources on two sites, and every upload tries both
 * sites up to twice. A background task started during a transferencia runs the audit batch and
 * sends the result files back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrireBex.Infrastructure;
using PrireBex.Infrastructure.Threading;
using DHAGeneral.FTP;
using DHAGeneral.Descompresor;
using PrireBex.Models;
using System.Threading.Tasks;
using System.Threading;
using DHAGeneral.Archivos;
using System.Diagnostics;
using System.Net.Http;

namespace PrireBex.Services
{
    /// <summary>
    /// Holds state across calls: the per-file flags in _InfoArchFTP persist between passes, so
    /// anything left with Descargar or Actualizar set is retried on the next ProcesarArchivosFTP
    /// run.
    /// </summary>
    public class ChequeoFTP
    {
        /// <summary>
        /// Shared list of remote files with their Descargar/Actualizar flags and the last known
        /// archivos.txt; every Procesar method clears or sets those flags to record progress.
        /// </summary>
        private InfoArchivosFTP _InfoArchFTP;
        private IManejoFTP _Ftp = null;
        /// <summary>
        /// Used only to start pSubirResultadoActualizacion in the background while a transferencia
        /// waits for the other programs to finish.
        /// </summary>
        private ITaskFactory _CreadorTarea;
        /// <summary>
        /// These four folder paths stay null until HayNuevoArchivosTXTParaActualizar fills them
        /// from Ambiente.RutaVELRALIX; the padron and transferencia steps read them and depend on
        /// that call having run first.
        /// </summary>
        private string RutaTMP = null;
        private string RutaD_A = null;
        private string RutaSISTEMA = null;
        private string RutaMAESTROS = null;

        /// <summary>
        /// Cancellation flag, read by the processing loops on this thread and set from another
        /// through CanceloProceso.
        /// </summary>
        private bool _Cancelo;

        /// <summary>
        /// Lock object guarding _Cancelo, so a stop request from another thread is seen by the wait
        /// loops.
        /// </summary>
        private object _LockCancelo = new object();
        public bool CanceloProceso
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    // Enter with the ref lockTaken flag lets the finally release the lock only
                    // when it was really acquired.
                    Monitor.Enter(_LockCancelo, ref lockTaken);
                    return _Cancelo;
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_LockCancelo);
                }
            }
            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_LockCancelo, ref lockTaken);
                    _Cancelo = value;
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_LockCancelo);
                }
            }
        } //  CanceloProceso
        /// <summary>
        /// Background upload of the update results; kept so a second upload is not started while
        /// the first is still running.
        /// </summary>
        private Task _TareaSubirResultado;
        /// <summary>
        /// Created fresh at the start of each ProcesarArchivosFTP pass; ProcesarTransferencia
        /// closes it early so the other program can be used again before the pass ends.
        /// </summary>
        private ArchivoCentinelaInicioDescargas ArchCentDownload;

        /// <summary>
        /// Only stores the dependencies; nothing is downloaded and no path is set until
        /// HayNuevoArchivosTXTParaActualizar runs.
        /// </summary>
        public ChequeoFTP(ITaskFactory CreadorTarea, InfoArchivosFTP InfoArchFTP)
        {
            _CreadorTarea = CreadorTarea;
            _InfoArchFTP = InfoArchFTP;
        }

        /// <summary>
        /// Returns date and size of a remote file by trying, in order, the primary site's date
        /// query, a listing on the primary FTP, the secondary site's date API, and a listing on the
        /// secondary FTP. Each stage runs only if the previous one threw. Only a failure of the
        /// last stage reaches the caller. The FTP stages leave ftp configured for the server they
        /// used.
        /// </summary>
        private ArchivoFTP ObtenerDatosArchivoFTP(IManejoFTP ftp, string Archivo)
        {
            try
            {

                using (var httpClient = new HttpClient())
                {

                    HttpResponseMessage response = null;

                    // Web Api con RewriteURL (que carga todos los archivos de la raiz public_html)
                    // Actualiza con una query al servidor para no mostrar mensaje raro en IExplorer
                    Archivo = Archivo.Replace('\\', '|');
                    // Backslashes in the name became '|' so the name travels as one query value;
                    // the TickCount suffix makes every request URL different.
                    string URL = "http://www.primary-server.example/getdate.php?archivo=" + Archivo + "&tiempo=t" + Environment.TickCount.ToString();
                    response = httpClient.GetAsync(URL).Result;

                    // The date and length come in custom response headers; if either is missing,
                    // GetValues throws and control passes to the FTP fallback.
                    string archFecha = response.Headers.GetValues("archivo-Date").First();
                    string archLength = response.Headers.GetValues("archivo-Length").First();

                    DateTime fechaHora = DateTime.Parse(archFecha);
                    int tamano = int.Parse(archLength);

                    // Builds the result with an empty remote directory, so later downloads of this
                    // entry request the name without any folder prefix.
                    return new ArchivoFTP((ManejoFTP)ftp, "", Archivo, tamano, fechaHora);
                }

            }
            catch (Exception exe)
            {
                // No funciono, intento por FTP

                ftp.setParametrosServidorFTP("ftp://ftp.primary-server.example", "<FTP_USER_PRIMARY>", "<FTP_PASSWORD_PRIMARY>");
                // The listing is filtered by the file name, so index 0 is the matching entry; an
                // empty result throws here and moves on to the secondary site.
                ftp.setDirectorio("/");

                try
                {
                    ArchivoFTP archFTP = ftp.getContenidoDirectorio(Archivo, ManejoFTP.E_CampoOrdenamiento.Nombre)[0];
                    return archFTP;
                }
                catch (Exception)
                {
                }

            }

            // Web Api con HttpRouteAttribute (que solo carga contenido de ~/temp/ y ~/transferencias/)
            try
            {

                using (var httpClient = new HttpClient())
                {

                    HttpResponseMessage response = null;

                    // Web Api con HttpRouteAttribute
                    // Actualiza con una query al servidor para no mostrar mensaje raro en IExplorer
                    Archivo = Archivo.Replace('\\', '|');
                    // The secondary API takes the name as a route segment, followed by a TickCount
                    // segment that keeps each URL unique.
                    string URL = "http://www.secondary-server.example/DescargasWebApi/api/ArchivoFecha/" + Archivo + "/t" + Environment.TickCount.ToString();
                    response = httpClient.GetAsync(URL).Result;

                    string archFecha = response.Headers.GetValues("Content-Date").First();
                    DateTime fechaHora = DateTime.Parse(archFecha);
                    // This source gives no length, so the size is recorded as 0.
                    return new ArchivoFTP((ManejoFTP)ftp, "", Archivo, 0, fechaHora);
                }

            }
            catch (Exception exe)
            {
                // No funciono, intento por FTP

                ftp.setParametrosServidorFTP("ftp://ftp.secondary-server.example", "<FTP_USER_SECONDARY>", "<FTP_PASSWORD_SECONDARY>");
                // Last resort: unlike the earlier FTP fallback, a failure here is not caught and
                // reaches HayNuevoArchivosTXTParaActualizar, which logs it and treats archivos.txt
                // as unavailable.
                ftp.setDirectorio("/");

                ArchivoFTP archFTP = ftp.getContenidoDirectorio(Archivo, ManejoFTP.E_CampoOrdenamiento.Nombre)[0];

                return archFTP;
            }
        }

        /// <summary>
        /// Returns true when there is work for ProcesarArchivosFTP: either a newer archivos.txt was
        /// downloaded and the list rebuilt, or the old list still has entries flagged to download
        /// or update. It returns false when no site answers or the new file cannot be downloaded.
        /// It also fills the folder paths the later steps use.
        /// </summary>
        public bool HayNuevoArchivosTXTParaActualizar()
        {
            // Each path is filled only once per instance, so the first call fixes the folders for
            // later ones.
            if (RutaTMP == null)
                RutaTMP = Path.Combine(Ambiente.RutaVELRALIX, "TMP");
            if (RutaD_A == null)
                RutaD_A = Path.Combine(Ambiente.RutaVELRALIX, "D-A");
            if (RutaSISTEMA == null)
                RutaSISTEMA = Path.Combine(Ambiente.RutaVELRALIX, "SISTEMA");
            if (RutaMAESTROS == null)
                RutaMAESTROS = Path.Combine(Ambiente.RutaVELRALIX, "MAESTROS");

            ArchivoFTP archFTP = null;

            var ftp = ServiceLocator.ManejoFTP;

            // Ahora obtiene la fecha y el tamaño de archivos.txt mediante el webservice
            // De no funcionar lo hace por FTP
            try
            {
                // Any exception from every source is logged here and leaves archFTP null, which
                // makes the method return false below.
                archFTP = ObtenerDatosArchivoFTP(ftp, "archivos.txt");
            }
            catch (Exception ex)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Sin acceso a las paginas, imposible continuar...", ex);
            }

            _Ftp = ftp;
            // Si no existe, retorno false

            if (archFTP == null)
            {
                return false;
            }

            // archivos.txt is kept in the service folder; this destination is used both for the
            // local comparison and for the download.
            archFTP.DirectorioDestino = Ambiente.RutaServicio;

            // There is no update when the remote date is not after the last recorded one and a
            // non-empty local copy exists; a missing or empty local file forces a new download
            // even if the dates match.
            FileInfo localArchivoTXT = new FileInfo(archFTP.getRutaCompletaDestinoArchivo());

            // Si la fecha del archivo.txt de la Web no es posterior a la local y el local existe, no hay actualización
            if ((archFTP.Fecha.CompareTo(_InfoArchFTP.UltimoArchivoTXT.Fecha) <= 0) && localArchivoTXT.Exists && localArchivoTXT.Length > 0)
            {
                ServiceLocator.ServicioLoggeo.LoggearInformacion("No hay nuevo archivo.txt en las paginas Web.");
                // The list is still rebuilt from the local file, without showing it, so flags left
                // pending by earlier runs are loaded again.
                ActualizarArchivosFTP(false);

                // Example: one padron still flagged Actualizar from a failed extraction makes this
                // true, so processing runs again even without a new archivos.txt.
                bool hayAlgunArchivoDescargar = false;

                // Chequea, que si existe un archivo pendiente siga a la espera para procesarlo
                foreach (var pair in _InfoArchFTP.ListaArchivosFTP)
                {
                    if (pair.Value.Actualizar || pair.Value.Descargar)
                        hayAlgunArchivoDescargar = true;
                }

                return hayAlgunArchivoDescargar;
            }

            archFTP.DirectorioDestino = Ambiente.RutaServicio;
            // Siempre se baja
            try
            {
                // Download goes to the service folder and is then copied to the other program's
                // service folder, so both hold the same archivos.txt.
                DescargarArchivoDelaWeb(archFTP);

                // Copiar el archivo descargado a PrireBex
                ManejoArchivos.CopiarArchivoACarpeta(archFTP.getRutaCompletaDestinoArchivo(), Ambiente.RutaVELRALIXServicio);
            }
            catch (Exception exe)
            {
                // No se pudo descargar por Web service, intento por el FTP
                try
                {
                    // Uses the ftp object as ObtenerDatosArchivoFTP left it, which is set to
                    // whichever FTP server that method last configured.
                    ftp.DescargarArchivoHTTP(archFTP);

                    // Copiar el archivo descargado a PrireBex
                    ManejoArchivos.CopiarArchivoACarpeta(archFTP.getRutaCompletaDestinoArchivo(), Ambiente.RutaVELRALIXServicio);
                }
                catch (Exception e)
                {
                    ServiceLocator.ServicioLoggeo.LoggearError(e);
                    return false;
                }
            }

            ServiceLocator.ServicioLoggeo.LoggearInformacion("Descargado de las paginas Web, nuevo archivo.txt.");
            // The list is rebuilt from the new file and shown, which sets the flags that
            // ProcesarArchivosFTP acts on.
            ActualizarArchivosFTP(true);

            return true;
        }

        /// <summary>
        /// The ArchivosTXT object is disposed as soon as the list has been updated from it.
        /// </summary>
        private void ActualizarArchivosFTP(bool MuestraEnPantalla)
        {
           
            using (ArchivosTXT archTXT = new ArchivosTXT())
            {
                _InfoArchFTP.ActualizacionListaArchivos(archTXT, MuestraEnPantalla);
            }
        }

        /// <summary>
        /// Walks the shared list once and handles only flagged entries: padrones are downloaded and
        /// extracted, transferencias are applied, and complementos just have their flags cleared
        /// without downloading. A stop request is checked before each entry, so the current entry
        /// always finishes.
        /// </summary>
        public void ProcesarArchivosFTP()
        {
            bool activarArchivoCentinela = false;
            // A new sentinel per pass; its file is created only if some entry really needs work.
            ArchCentDownload = new ArchivoCentinelaInicioDescargas();
            foreach (var archivo in _InfoArchFTP.ListaArchivosFTP.Values)
            {
                if (CanceloProceso)
                    break;

                // Descarga atrasada?, como no cargaba COMPLEMENTOs las salteaba hasta que cargara,
                // ahora que hay WebService descarga nuevamente
                if (archivo.Descargar || archivo.Actualizar)
                {
                    // The sentinel file is created once, on the first flagged entry, to tell the
                    // other program an automatic update is running.
                    if (!activarArchivoCentinela)
                    {
                        // Al uso de VELRALIX avisar que esta siendo Actualizado automaticamente
                        ArchCentDownload.CrearArchivoCentinelaDescarga();
                        activarArchivoCentinela = true;
                    }

                    if (archivo.EsPadron)
                        ProcesarPadron(archivo);
                    else if (archivo.EsComplemento)
                    {
                        // Complementos are marked done without any download, so they never stay
                        // pending.
                        archivo.Descargar = false;
                        archivo.Actualizar = false;
                    }
                    else if (archivo.EsTransferencia)
                        ProcesarTransferencia(archivo);
                }
            }

            // Always closed at the end, whether or not it was opened or already closed by a
            // transferencia.
            ArchCentDownload.CerrarArchivoCentinelaDescarga();
        }

        /// <summary>
        /// Downloads a complemento to TMP and clears both flags only when the archive tests
        /// correctly; on a failed test the flags stay set, and errors are logged and swallowed.
        /// </summary>
        private void ProcesarComplemento(ArchivoInfo archivo)
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando Complemento: " + archivo.Nombre + " (" + archivo.Fecha.ToString("dd/MM/yyyy") + ")");

            try
            {
                if (archivo.Descargar)
                {
                    // No FTP handler is attached; DescargarArchivoDelaWeb picks its own sources.
                    ArchivoFTP archivoFTP = new ArchivoFTP(null, archivo.Ruta, archivo.Nombre, archivo.Tamano, archivo.Fecha);
                    archivoFTP.DirectorioDestino = Path.Combine(Ambiente.RutaVELRALIX, "TMP");

                    DescargarArchivoDelaWeb(archivoFTP);

                    // Testeo del archivo descargado...
                    Compresor unZiper = new Compresor(archivoFTP.getRutaCompletaDestinoArchivo());

                    // Both flags are cleared only after the archive passes its integrity test.
                    if (unZiper.TestearArchivo())
                    {
                        archivo.Descargar = false;
                        archivo.Actualizar = false;
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Descargado Complemento: " + archivo.Nombre);
                    }
                }
            }
            catch (Exception exe)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Error al Descargar el Complemento: " + archivo.Nombre, exe);
            }
        }

        /// <summary>
        /// metodo que descarga y pasa a la carpeta destino, los padron que se encuentran en el ftp
        /// </summary>
        /// <param name="archivo">Nombre Archivo</param>
        private void ProcesarPadron(ArchivoInfo archivo)
        {
            // Two stages, which may both run in one call: download into TMP when Descargar is set,
            // then extract into MAESTROS when Descargar is clear and Actualizar is set. A failed
            // test at either stage sets things up for a new download on the next pass, so a bad
            // archive is never extracted.
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando Padron: " + archivo.Nombre + " (" + archivo.Fecha.ToString("dd/MM/yyyy") + ")");

            ArchivoFTP archFTP = null;
            try
            {
                // The archive is tested right after download; Descargar is cleared only when it
                // passes, so the update stage below runs in the same call.
                if (archivo.Descargar)
                {
                    archFTP = new ArchivoFTP(null, archivo.Ruta, archivo.Nombre, archivo.Tamano, archivo.Fecha);
                    archFTP.DirectorioDestino = RutaTMP;

                    DescargarArchivoDelaWeb(archFTP);

                    var compresor = new Compresor(Path.Combine(RutaTMP, archivo.Nombre));
                    if (compresor.SoloTestearArchivo())
                    {
                        archivo.Descargar = false;
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Descargado Padron: " + archivo.Nombre);
                    }
                    else
                    {
                        // A broken download is deleted so the next pass downloads it again;
                        // Descargar is still set.
                        ManejoArchivos.EliminarArchivo(compresor.Archivo.FullName);
                        ServiceLocator.ServicioLoggeo.LoggearError("Error al descargar el Padron: " + archivo.Nombre);
                    }
                }

                // Also reached on a later pass for an archive downloaded earlier that is still
                // waiting in TMP.
                if (!archivo.Descargar && archivo.Actualizar)
                {
                    var compresor = new Compresor(Path.Combine(RutaTMP, archivo.Nombre));
                    // Retested before extracting, because the TMP copy may have been damaged or
                    // replaced since download.
                    if (compresor.SoloTestearArchivo())
                    {
                        //Extraer lo de MAESTROS
                        compresor.ExtraerArchivos(Path.Combine(Ambiente.RutaVELRALIX, "MAESTROS"), true, null);
                        
                        // Actualizar is cleared only after extraction into MAESTROS, which
                        // flattens the archive's internal folders.
                        archivo.Actualizar = false;

                        // The archive is removed once applied, so TMP does not keep old padrones.
                        ManejoArchivos.EliminarArchivo(compresor.Archivo.FullName);
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Actualizado Padron: " + archivo.Nombre);
                    }
                    else
                    {
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Testeo del Padron: " + archivo.Nombre + " con error!");
                        // A failed test asks for a fresh download but leaves Actualizar set, so
                        // the next pass downloads and then extracts.
                        archivo.Descargar = true;
                    }
                }


            }
            catch (Exception Exe)
            {
                // Any exception also forces a new download and removes whatever was partly
                // written.
                archivo.Descargar = true;
                if (archFTP != null)
                    ManejoArchivos.EliminarArchivo(archFTP.getRutaCompletaDestinoArchivo());
                ServiceLocator.ServicioLoggeo.LoggearError("Error al Descargar el Padron: " + archivo.Nombre, Exe);
            }
        }

        /// <summary>
        /// Applies one transferencia in two phases. The first phase downloads it, unpacks the inner
        /// COMPRJHA.RAR and its parts into D-A, and moves COMPRJHA.RAR to TMP for the other
        /// program. Any failure in this phase returns with the flags unchanged, so the next pass
        /// retries. The second phase clears old markers, waits on marker files for the other
        /// program to finish, applies the extra files, and starts the result upload. Only after
        /// that is Actualizar cleared and the date saved.
        /// </summary>
        private void ProcesarTransferencia(ArchivoInfo archivo)
        {
            // The date comes from the file name; a malformed name throws here, outside any try,
            // and the exception reaches ProcesarArchivosFTP's caller.
            DateTime fechaTransferencia = FechaTransferencia(archivo);

            // Sale si la fecha de la transferencia es posterior a hoy
            if (fechaTransferencia.CompareTo(Ambiente.FechaActual.Date) > 0)
            {
                // A transferencia dated after today is skipped with its flags untouched and is
                // considered again on later passes.
                return;
            }

            ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando Transferencia: " + archivo.Nombre +
                " (" + archivo.Fecha.ToString("dd/MM/yyyy") + ")");

            ArchivoComprimido[] archsComprimido = null;

            // OBJETOS keeps copies of ESPECJHA.RAR and OTROS.RAR after they are applied.
            string RutaOBJETOS = Path.Combine(Ambiente.RutaVELRALIX, "OBJETOS");

            // Primero se vacia
            ManejoArchivos.EliminarContenidoCarpeta(RutaD_A);

            try
            {

                // D-A is emptied before this download, so the File.Exists checks below only find
                // files from this transferencia.
                var archFTP = new ArchivoFTP(null, archivo.Ruta, archivo.Nombre, archivo.Tamano, archivo.Fecha);

                archFTP.DirectorioDestino = RutaD_A;

                DescargarArchivoDelaWeb(archFTP);

                // The outer archive is extracted without its internal folders; only an archive
                // holding exactly one entry named comprjha.rar, in any case, is accepted,
                // otherwise the method returns and retries next pass.
                if (DescomprimirArchivos(archFTP.getRutaCompletaDestinoArchivo(), RutaD_A, true, ref archsComprimido))
                {
                    //verificar si contiene comprjha
                    if (archsComprimido.Length == 1 && archsComprimido[0].Nombre.ToLower() == "comprjha.rar")
                    {
                        // The outer archive is deleted before the inner one is expanded in the
                        // same folder.
                        ManejoArchivos.EliminarArchivo(archFTP.getRutaCompletaDestinoArchivo());
                        // This extraction keeps internal paths and overwrites archsComprimido with
                        // the inner entries; its result is not checked, and missing parts are
                        // caught by the File.Exists tests that follow.
                        DescomprimirArchivos(archsComprimido[0].ArchivoDestino.FullName, RutaD_A, false, ref archsComprimido);

                        string rutaArchivoRar = Path.Combine(RutaD_A, "ESPECJHA.RAR");

                        // Descarga de los nuevos programas de la transferencia
                        if (File.Exists(rutaArchivoRar))
                        {
                            // New programs are expanded over the RutaVELRALIX root, then archived
                            // in OBJETOS and removed from D-A.
                            DescomprimirArchivos(rutaArchivoRar, Ambiente.RutaVELRALIX, false, ref archsComprimido);
                            ManejoArchivos.CopiarArchivoACarpeta(rutaArchivoRar, RutaOBJETOS);
                            ManejoArchivos.EliminarArchivo(rutaArchivoRar);
                        }

                        // Descarga del tabla-US, manual, preciosd
                        rutaArchivoRar = Path.Combine(RutaD_A, "OTROS.RAR");
                        // OTROS.RAR stays in D-A after this block, because it is expanded in full
                        // later in this method.
                        if (File.Exists(rutaArchivoRar))
                        {
                            ServiceLocator.ServicioLoggeo.LoggearInformacion("Obteniendo el Tabla-US...");

                            var arch = new Compresor(rutaArchivoRar);

                            // Each extraction has its own try, so one missing entry does not stop
                            // the others; the three preciosd files share one try and stop at the
                            // first failure.
                            try { arch.ExtraerArchivo(Ambiente.RutaVELRALIX, @"MAESTROS\TABLA-US"); }
                            catch (Exception exe) { ServiceLocator.ServicioLoggeo.LoggearError(exe); }
                            try { arch.ExtraerArchivo(Ambiente.RutaVELRALIX, @"MAESTROS\MANUAL.RAR"); }
                            catch (Exception exe) { ServiceLocator.ServicioLoggeo.LoggearError(exe); }
                            try
                            {
                                arch.ExtraerArchivo(Ambiente.RutaVELRALIX, @"MAESTROS\preciosd.inx");
                                arch.ExtraerArchivo(Ambiente.RutaVELRALIX, @"MAESTROS\preciosd");
                                arch.ExtraerArchivo(Ambiente.RutaVELRALIX, @"MAESTROS\preciosd.dif");
                            }
                            catch (Exception exe) { ServiceLocator.ServicioLoggeo.LoggearError(exe); }
                            try { arch.ExtraerArchivo(Ambiente.RutaVELRALIX, @"SISTEMA\MENSAJES.TXT"); }
                            catch (Exception exe) { ServiceLocator.ServicioLoggeo.LoggearError(exe); }

                            // A copy is kept in OBJETOS; the original in D-A is still needed for
                            // the later full extraction.
                            ManejoArchivos.CopiarArchivoACarpeta(rutaArchivoRar, RutaOBJETOS);
                        }
                        else if (!archivo.EsTransferenciaUrgencia)
                        {
                            // si no es urgencia y no pudo extraer el Tabla US debe descargarlo mas tarde
                            archivo.Descargar = true;
                            // Without OTROS.RAR a normal transferencia is put back to download and
                            // update on a later pass; an urgent one goes on without it.
                            archivo.Actualizar = true;
                            return;
                        }

                        // The FSUPDATE.URG marker in D-A is created for urgent transferencias and
                        // removed otherwise, so a leftover marker cannot mark a normal one as
                        // urgent.
                        if (archivo.EsTransferenciaUrgencia)
                            File.CreateText(Path.Combine(RutaD_A, "FSUPDATE.URG")).Dispose();
                        else
                            ManejoArchivos.EliminarArchivo(Path.Combine(RutaD_A, "FSUPDATE.URG"));

                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Moviendo COMPRJHA.RAR al TMP para comenzar la actualización en VELRALIX");
                        // Moving COMPRJHA.RAR into TMP is the step that hands the update to the
                        // other program.
                        ManejoArchivos.MoverArchivoACarpeta(Path.Combine(RutaD_A, "COMPRJHA.RAR"), RutaTMP);

                        // Ya descargo la transferencia, apaga el cartel para que el usuario pueda seguir trabajando con VELRALIX
                        ArchCentDownload.CerrarArchivoCentinelaDescarga();

                        // Download is done; Actualizar stays set until the second phase completes,
                        // so an interrupted run resumes with the update.
                        archivo.Descargar = false;
                    } // Verifica comprjha
                    else
                        return;
                }
                else
                    return;
            }
            catch (Exception unExe)
            {
                // Errors in the download phase are logged and the method returns with flags as
                // they were, so the transferencia is retried.
                ServiceLocator.ServicioLoggeo.LoggearError(unExe);
                return;
            }

            // FSUPDATE.FIN and FSUPDATE.CNC are deleted before waiting, so only markers written
            // after this point count as finished or cancelled.
            string rutaArchivoCerrarVelralix = Path.Combine(Ambiente.RutaVELRALIX, "FSUPDATE.FIN");
            ManejoArchivos.EliminarArchivo(rutaArchivoCerrarVelralix);

            string rutaArchivoCancelar = Path.Combine(Ambiente.RutaVELRALIX, "FSUPDATE.CNC");
            ManejoArchivos.EliminarArchivo(rutaArchivoCancelar);

            // Only a task still Running is kept; a finished, faulted or not yet running one is
            // dropped so a new upload can be started for this transferencia.
            if (_TareaSubirResultado != null)
            {
                if (_TareaSubirResultado.Status != TaskStatus.Running)
                    _TareaSubirResultado = null;
            }

            // Si no es de urgencia espera a que los programas finalicen
            if (!archivo.EsTransferenciaUrgencia)
            {
                #region Descomprime el archivo OTROS en la estación si no es de tipo URGENCIA

                // Normal transferencias wait for FSUPDATE.FIN and for no open files; they stop
                // waiting early on a stop request, on FSUPDATE.CNC or at hour 14, and in those
                // cases go on applying the rest anyway.
                ChequeoArchivoAbierto archivosAbiertos = ServiceLocator.ArchivosAbiertos;

                ServiceLocator.ServicioLoggeo.LoggearInformacion("Esperando a que termine de actualizar y cierre todos los Sistemas (" + (File.Exists(rutaArchivoCerrarVelralix) ? "" : "NO ") + "Existe " + rutaArchivoCerrarVelralix + ")");

                // Desde la aplicacion cancelada avisan con el archivo que no se debe actualizar...
                while (!File.Exists(rutaArchivoCerrarVelralix) || archivosAbiertos.HayArchivosAbiertos())
                {
                    // Only CanceloProceso aborts the method below; FSUPDATE.CNC just ends the
                    // wait.
                    if (CanceloProceso || File.Exists(rutaArchivoCancelar))
                        break;

                    // The check is for the hour value 14, so the loop stops only while the clock
                    // is between 14:00 and 14:59.
                    if (DateTime.Now.Hour == 14) break; //14 es la hora maxima para actualizar

                    // The upload starts as soon as FSUPDATE.FIN appears, even while files are
                    // still open, and only once.
                    if (File.Exists(rutaArchivoCerrarVelralix) && _TareaSubirResultado == null)
                    {
                        _TareaSubirResultado = _CreadorTarea.CrearNuevaTarea(pSubirResultadoActualizacion);

                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Termino de Actualizar, Esperando a que cierre todos los Sistemas...");
                    }

                    // Example: with MilisegundosEntreChequeos at 60000 the loop polls every 1000
                    // ms.
                    Thread.Sleep(Ambiente.Parametros.MilisegundosEntreChequeos / 60);
                }

                try
                {
                    // Writes the FILES.DHA marker in SISTEMA; a failure here is ignored.
                    File.WriteAllText(Path.Combine(RutaSISTEMA, "FILES.DHA"), "!");
                }
                catch (Exception unaExe)
                {
                }

                // TMP's COMPRJHA.RAR is removed even when the wait ended early.
                ManejoArchivos.EliminarArchivo(Path.Combine(RutaTMP, "COMPRJHA.RAR"));

                // Stopping here leaves Actualizar set, so the update phase runs again on a later
                // pass.
                if (CanceloProceso)
                    return;

                // Sube el resultado de la actualizacion...
                if (_TareaSubirResultado == null)
                    _TareaSubirResultado = _CreadorTarea.CrearNuevaTarea(pSubirResultadoActualizacion);

                // Actualiza el manual en caso que haya descargado uno nuevo
                string rutaManual = Path.Combine(RutaTMP, "MANUAL.EXE");
                // MANUAL.EXE and MEDICOS.EXE are applied only when present in TMP; each is deleted
                // afterwards so it is not applied twice.
                if (File.Exists(rutaManual))
                {
                    DescomprimirArchivos(rutaManual, Ambiente.RutaVELRALIX, false, ref archsComprimido);
                    ManejoArchivos.EliminarArchivo(rutaManual);
                }

                // Actualiza el Medicos.ara en caso que haya descargado uno nuevo
                string rutaMedicos = Path.Combine(RutaTMP, "MEDICOS.EXE");
                if (File.Exists(rutaMedicos))
                {
                    // Medicos files go into MAESTROS without their archive folders.
                    DescomprimirArchivos(Path.Combine(RutaTMP, "MEDICOS.EXE"), Path.Combine(Ambiente.RutaVELRALIX, "MAESTROS"), true, ref archsComprimido);
                    ManejoArchivos.EliminarArchivo(Path.Combine(RutaTMP, "MEDICOS.EXE"));
                }

                // The TrazabilidadVelralix service is stopped and the ITEMFINL marker written only
                // around the OTROS.RAR extraction; both are undone right after.
                ManejoServicios.DetenerServicio("TrazabilidadVelralix");
                // OBJETOS.GARDAREN is written only when the OTROS.RAR extraction succeeds.
                File.WriteAllText(@"C:\GARDAREN\ITEMFINL.GARDAREN", "!");
                //Descomprime la carpeta OBJETOS
                if (DescomprimirArchivos(Path.Combine(RutaD_A, "OTROS.RAR"), Ambiente.RutaVELRALIX, false, ref archsComprimido))
                    File.WriteAllText(Path.Combine(Ambiente.RutaVELRALIX, "OBJETOS.GARDAREN"), "!");

                ManejoServicios.IniciarServicio("TrazabilidadVelralix");
                ManejoArchivos.EliminarArchivo(@"C:\GARDAREN\ITEMFINL.GARDAREN");

                // Waits up to five minutes for the batch to finish before continuing.
                SimularProgramaBAT("Genera el MANUALMO:", "MANUALMO.BAT", "", true);

                string rutaBackExterno = Path.Combine(RutaSISTEMA, "BACKEXTR.BAT");
                // The backup runs only if BACKEXTR.BAT exists: XCOPY copies H: to I: and is waited
                // for, then BACKEXTR.BAT is started without waiting.
                if (!archivo.EsTransferenciaUrgencia && File.Exists(rutaBackExterno))
                {
                    ServiceLocator.ServicioLoggeo.LoggearInformacion("Por ejecutar el respaldo externo " + rutaBackExterno + "...");
                    SimularProgramaBAT("XCOPY para respaldar el VELRALIX al disco I:", "XCOPY.EXE", "H:\\*.* I:\\ /S/E/D/H/Y/K/F/V/C", true);
                    SimularProgramaBAT("BACKEXTR para copiar el respaldo de VELRALIX a la Servidor MULETO", "BACKEXTR.BAT", "", false);
                }

                #endregion
            }
            else
            {
                // Urgent transferencias close the sentinel at once, and their wait has no file
                // check, no hour limit and no cancel marker.
                ArchCentDownload.CerrarArchivoCentinelaDescarga();

                // Espera a que el VELRALIX finalice la transferencia...
                while (!File.Exists(rutaArchivoCerrarVelralix))
                {
                    if (CanceloProceso)
                        return;

                    // Starts the result upload on the first loop iteration, while the other
                    // program is still working.
                    if (_TareaSubirResultado == null)
                        _TareaSubirResultado = _CreadorTarea.CrearNuevaTarea(pSubirResultadoActualizacion);

                    Thread.Sleep(Ambiente.Parametros.MilisegundosEntreChequeos / 60);
                }

                // MANUAL.RAR and the preciosd files are excluded here, so the full OTROS.RAR
                // extraction leaves them as they are.
                DescomprimirArchivos(Path.Combine(RutaD_A, "OTROS.RAR"), Ambiente.RutaVELRALIX, false, ref archsComprimido,
                    new List<string> { @"maestros\manual.rar", @"maestros\preciosd.inx", @"maestros\preciosd.dif", @"maestros\preciosd" });

                SimularProgramaBAT("Genera el MANUALMO:", "MANUALMO.BAT", "", true);
            }

            // Tries to delete FSUPDATE.FIN up to 1000 times, 300 ms apart, while the delete keeps
            // throwing; that is at most about five minutes of retries.
            for (int i = 0; i < 1000; i++)
            {
                try
                {
                    // Si no se puede eliminar, pues no importa! (no deberia fallar, a lo sumo debe esperar unos segundos mas)
                    ManejoArchivos.EliminarArchivo(rutaArchivoCerrarVelralix, false);
                }
                catch (Exception)
                {
                    Thread.Sleep(300);
                    continue;
                }
                break;
            } //Intento varias veces el borrado del FSUPDATE.FIN por si estoy muy pegado

            ServiceLocator.ServicioLoggeo.LoggearInformacion("Finalizo el procesamiento de " + archivo.Nombre);
            // The transferencia counts as applied only here, after both phases.
            archivo.Actualizar = false;

            // Pongo en los parametros la fecha de actualizacion
            Ambiente.Parametros.UltimaActualizacion = fechaTransferencia.ToString("dd/MM/yyyy");
            // The transferencia's own date, in dd/MM/yyyy, is saved as the last update.
            Ambiente.Parametros.GrabarParametros();
        } //  ProcesarTransferencia

        /// <summary>
        /// Reads the date from the six characters that begin ten characters before the end of
        /// RutaCompleta: two for year (plus 2000), two for month, two for day. The last four
        /// characters are skipped. Non-digits throw FormatException, a path shorter than ten
        /// characters throws ArgumentOutOfRangeException, and an impossible month or day throws
        /// from the DateTime constructor.
        /// </summary>
        private DateTime FechaTransferencia(ArchivoInfo archivo)
        {
            //Nombre de la transferencia TRXXXXXXD o TFXXXXXXD o TUXXXXXXD
            string fechaStr = archivo.RutaCompleta.Substring(archivo.RutaCompleta.Length - 10, 6);
            // Only years 2000 to 2099 can be produced, since the two digits are added to 2000.
            int anio = int.Parse(fechaStr.Substring(0, 2)) + 2000;
            int mes = int.Parse(fechaStr.Substring(2, 2));
            int dia = int.Parse(fechaStr.Substring(4, 2));

            return new DateTime(anio, mes, dia);
        }

        /// <summary>
        /// Downloads to the entry's destination path through up to six sources in order: primary
        /// web service, primary FTP, secondary web API, secondary FTP, secondary HTTP, primary
        /// HTTP. It returns after the first one whose file passes
        /// VerificarArchivoDescargadoSeaValido. If all fail it deletes the destination file and
        /// returns without throwing, so callers find the result through their own tests.
        /// </summary>
        private void DescargarArchivoDelaWeb(ArchivoFTP archivo)
        {
            IManejoFTP ftp;

            // Primero intenta por el WebService de la pagina principal
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Example: DirectorioFTP "public_html/transferencias" becomes the prefix
                    // "transferencias|"; an empty directory adds no prefix.
                    string directorio = archivo.DirectorioFTP.Replace("public_html/", "");
                    if (directorio.Length > 0)
                        directorio += "|";

                    // No-cache plus the TickCount in the URL keep proxies from returning an old
                    // copy.
                    httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue();
                    httpClient.DefaultRequestHeaders.CacheControl.NoCache = true;

                    string URL = "https://www.primary-server.example/download.php?archivo=" + directorio + archivo.Nombre + "&tiempo=t" + Environment.TickCount.ToString();
                    HttpResponseMessage response = httpClient.GetAsync(URL).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // The whole response body is written to the destination, replacing any
                        // earlier file.
                        Stream contenido = response.Content.ReadAsStreamAsync().Result;
                        using (FileStream destino = File.Create(archivo.getRutaCompletaDestinoArchivo()))
                        {
                            contenido.CopyTo(destino);
                        }
                        // A reply that is really an HTML notice or a broken archive throws here
                        // and moves on to the next source.
                        VerificarArchivoDescargadoSeaValido(archivo.getRutaCompletaDestinoArchivo());
                    }
                    else
                    {
                        ServiceLocator.ServicioLoggeo.LoggearError("No se pudo descargar " + archivo.Nombre + ", del WebService de primary-server.example. " + response.ReasonPhrase);
                        // Any non-success status is turned into an exception so the FTP fallback
                        // runs.
                        throw new Exception();
                    }
                }

                ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivo.Nombre + ", descargado por WebService de primary-server.example");
                return;
            }
            catch (Exception exeWeb)
            {
                // No funciono, intento por FTP en la misma pagina
                try
                {
                    ServiceLocator.ServicioLoggeo.LoggearError("Archivo " + archivo.Nombre + ", no se pudo descargar por WebService de primary-server.example", exeWeb);

                    // A fresh handler from ServiceLocator is configured for the primary FTP server
                    // before downloading.
                    ftp = ServiceLocator.ManejoFTP;
                    ftp.setParametrosServidorFTP("ftp://ftp.primary-server.example", "<FTP_USER_PRIMARY>", "<FTP_PASSWORD_PRIMARY>");
                    ServiceLocator.ServicioLoggeo.LoggearInformacion("Intentando la descarga por FTP de " + ftp.NombreHost + " ...");
                    ftp.DescargarArchivo(archivo);
                    VerificarArchivoDescargadoSeaValido(archivo.getRutaCompletaDestinoArchivo());
                    ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivo.Nombre + ", descargado por FTP de primary-server.example");
                    return;
                }
                catch (Exception exeFtp)
                {
                    ServiceLocator.ServicioLoggeo.LoggearError("Sin acceso a primary-server.example, intentando por secondary-server.example...", exeFtp);
                }
            }

            // Intenta por el WebService de la pagina secundaria
            try
            {
                using (var httpClient = new HttpClient())
                {
                    string directorio = archivo.DirectorioFTP.Replace("public_html/", "");
                    if (directorio.Length > 0)
                        directorio += "|";

                    httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue();
                    httpClient.DefaultRequestHeaders.CacheControl.NoCache = true;

                    // The secondary API takes the folder-and-name as a route segment, then a
                    // TickCount segment.
                    string URL = "https://www.secondary-server.example/DescargasWebApi/api/Archivos/" + directorio + archivo.Nombre + "/t" + Environment.TickCount.ToString();
                    HttpResponseMessage response = httpClient.GetAsync(URL).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        Stream contenido = response.Content.ReadAsStreamAsync().Result;
                        using (FileStream destino = File.Create(archivo.getRutaCompletaDestinoArchivo()))
                        {
                            contenido.CopyTo(destino);
                        }
                        VerificarArchivoDescargadoSeaValido(archivo.getRutaCompletaDestinoArchivo());
                    }
                    else
                    {
                        ServiceLocator.ServicioLoggeo.LoggearError("No se pudo descargar " + archivo.Nombre + ", del WebService de secondary-server.example. " + response.ReasonPhrase);
                        throw new Exception();
                    }
                }

                ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivo.Nombre + ", descargado por WebService de secondary-server.example");
                return;
            }
            catch (Exception exeWeb)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Archivo " + archivo.Nombre + ", no se pudo descargar por WebService de secondary-server.example", exeWeb);
            }

            // Intenta por FTP en la pagina secundaria
            try
            {
                ftp = ServiceLocator.ManejoFTP;
                ftp.setParametrosServidorFTP("ftp://ftp.secondary-server.example", "<FTP_USER_SECONDARY>", "<FTP_PASSWORD_SECONDARY>");
                // Progress is logged only on this secondary FTP attempt.
                ftp.ProgresoMovimientoFTP += delegate (ManejoFTP sender, ProgresoEventArgs e)
                {
                    // Seconds is the 0–59 part of the elapsed time, so logging happens while that
                    // part is even and above 1, e.g. at 2 s, 4 s or 62 s.
                    if (e.TiempoTranscurrido.Seconds > 1)
                    {
                        if (e.TiempoTranscurrido.Seconds % 2 == 0)
                            ServiceLocator.ServicioLoggeo.LoggearInformacion("Descargando " + archivo.Nombre + ", " + e.ToString());
                    }
                };

                ServiceLocator.ServicioLoggeo.LoggearInformacion("Intentando la descarga por FTP de " + ftp.NombreHost + " ...");
                ftp.DescargarArchivo(archivo);
                VerificarArchivoDescargadoSeaValido(archivo.getRutaCompletaDestinoArchivo());
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivo.Nombre + ", descargado por WebService de secondary-server.example");
                return;
            }
            catch (Exception exeFtp)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("No pudo descargar " + archivo.Nombre + ", intentando nuevamente en ambas paginas...", exeFtp);
            }

            // Ultimo intento por HTTP en ambas paginas
            ftp = ServiceLocator.ManejoFTP;
            // The last two attempts use the handler's HTTP download, first from the secondary
            // server, then from the primary.
            ftp.setParametrosServidorFTP("ftp://ftp.secondary-server.example", "<FTP_USER_SECONDARY>", "<FTP_PASSWORD_SECONDARY>");
            try
            {
                ftp.DescargarArchivoHTTP(archivo);
                VerificarArchivoDescargadoSeaValido(archivo.getRutaCompletaDestinoArchivo());
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivo.Nombre + ", descargado por HTTP de secondary-server.example");
            }
            catch (Exception exeHttp)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Sin acceso a secondary-server.example, intentando con primary-server.example", exeHttp);

                ftp = ServiceLocator.ManejoFTP;
                ftp.setParametrosServidorFTP("ftp://ftp.primary-server.example", "<FTP_USER_PRIMARY>", "<FTP_PASSWORD_PRIMARY>");
                try
                {
                    ftp.DescargarArchivoHTTP(archivo);
                    VerificarArchivoDescargadoSeaValido(archivo.getRutaCompletaDestinoArchivo());
                    ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivo.Nombre + ", descargado por HTTP de primary-server.example");
                }
                catch (Exception exeSinAcceso)
                {
                    ServiceLocator.ServicioLoggeo.LoggearError("Sin acceso a las paginas de Velralix, imposible continuar...", exeSinAcceso);
                    // After every source has failed, the partial or invalid file is removed; the
                    // method still returns normally.
                    ManejoArchivos.EliminarArchivo(archivo.getRutaCompletaDestinoArchivo());
                }
            }
        }

        /// <summary>
        /// Throws when the first 100 bytes contain "&lt;html&gt;" in any case, and throws after
        /// deleting a .exe or .rar that fails its archive test. Files shorter than 100 bytes skip
        /// the HTML check. Other extensions get only the HTML check.
        /// </summary>
        private void VerificarArchivoDescargadoSeaValido(String archivo)
        {
            // Si al descargar la pagina devuelve un aviso en lugar del archivo, el contenido es html
            // Este caso se dio cuando dieron de baja la cuenta (pago) y se descargaba un html en lugar del archivo real
            byte[] bytesHTML = new byte[100];
            using (var f = new FileStream(archivo, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The HTML check runs only when a full 100 bytes could be read.
                if (f.Read(bytesHTML, 0, bytesHTML.Length) == bytesHTML.Length)
                {
                    string mensaje = System.Text.Encoding.Default.GetString(bytesHTML).ToLower();
                    if (mensaje.Contains("<html>"))
                        throw new Exception("Archivo descargado no valido! Se debe a que el Servicio de Internet esta avisando que el Cliente no abonó el mes. \nPara solucionarlo, entrar al INTERNET EXPLORER y confirmar el mensaje que aparece al consultar cualquier pagina Web.");
                }
            }

            // Solo los comprimidos se testean
            if (archivo.ToLower().EndsWith(".exe") || archivo.ToLower().EndsWith(".rar"))
            {
                // Only .exe and .rar files, in any case, are tested as archives.
                Compresor unZiper = new Compresor(archivo);
                if (!unZiper.SoloTestearArchivo())
                {
                    // elimino el archivo
                    ManejoArchivos.EliminarArchivo(archivo);
                    // Throwing makes DescargarArchivoDelaWeb move on to its next source.
                    throw new Exception("Al verificar al archivo comprimido: " + archivo + ", fue descargado con error, eliminado.");
                }
            }

            ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivo + ", parece que es valido (no tiene contenido <html>).");
        }

        /// <summary>
        /// Tests the archive first and extracts only if it passes, returning the extracted entries
        /// through archsComprimido. A failed test deletes the archive, returns false and leaves
        /// archsComprimido as it was. Any exception returns false with an empty array. ExcluyeRutas
        /// and ArchivosExcluidos are passed straight to the extraction.
        /// </summary>
        private bool DescomprimirArchivos(string Archivo, string Ruta, bool ExcluyeRutas, ref ArchivoComprimido[] archsComprimido, IList<string> ArchivosExcluidos = null)
        {
            try
            {
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Descomprimiendo el archivo: " + Archivo);
                

                var unZiper = new Compresor(Archivo);

                if (unZiper.SoloTestearArchivo())
                {
                    // archsComprimido is replaced, not added to, so the caller sees only this
                    // archive's entries.
                    archsComprimido = unZiper.ExtraerArchivos(Ruta, ExcluyeRutas, ArchivosExcluidos);
                    return true;
                }

                ServiceLocator.ServicioLoggeo.LoggearError("Archivo comprimido: " + Archivo + " descargado con error, eliminado.");
                // A broken archive is removed so the next pass downloads it again.
                ManejoArchivos.EliminarArchivo(unZiper.Archivo.FullName);

                return false;
            }
            catch (Exception e)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Error Descomprimir el archivo: " + Archivo, e);
                archsComprimido = new ArchivoComprimido[0];

                return false;
            }
        }

        /// <summary>
        /// Runs as the background upload task. It builds AUDITDHA.BAT, runs it with the station
        /// name and number, then uploads each result file under the remote name "name-number" plus
        /// a suffix. Each file is deleted locally only after its upload succeeds.
        /// </summary>
        private void pSubirResultadoActualizacion()
        {
            string Farm, Numero;

            ObtenerNombreFarmacia(out Farm, out Numero);
            string FarmSinNumero = Farm;

            // Must come before ProcesarULTACT: the generated batch appends its output to
            // MAESTROS\ULT-ACT.GARDAREN, which is the file uploaded next.
            CrearAUDITDHABAT();

            // The batch gets name and number as two separate arguments, while remote file names
            // use them joined with a dash.
            SimularProgramaBAT("ACT!SIST.BAT", "AUDITDHA.BAT", Farm + " " + Numero, true);

            Farm += "-" + Numero;

            ProcesarULTACT(Farm);
            ProcesarMEDICOS(Farm);
            ProcesarINFOPROD(Farm);
            ProcesarPFERROR(Farm);
            ProcesarPADRONWF(Farm);
            ProcesarCLOSEUP(Farm);
            // AMPPROP also gets the separate name and number, for the header lines it adds to
            // AMP-PROP.TXT.
            ProcesarAMPPROP(Farm, FarmSinNumero, Numero);

            ServiceLocator.ServicioLoggeo.LoggearInformacion("Finalizo la Subida de la Actualización");
        }

        /// <summary>
        /// Reads the first line of SERVIDOR.GARDAREN, strips null characters, and splits it when
        /// the eleventh character from the end is a dash. Example: "NOMBRE-0123456789" (17
        /// characters) has '-' at index 6, giving name "NOMBRE" and number "0123456789". Otherwise
        /// the default values stay.
        /// </summary>
        private void ObtenerNombreFarmacia(out string NombreFarmacia, out string NumeroFarmacia)
        {
            // Defaults used when the file is missing or its line does not have the
            // name-dash-ten-character layout.
            NombreFarmacia = "PRUEBASERVICIO";
            NumeroFarmacia = "1234567890";

            string ruta = Path.Combine(Ambiente.RutaDiscoC, @"GARDAREN\SERVIDOR.GARDAREN");
            if (File.Exists(ruta))
            {
                using (StreamReader arch = new StreamReader(ruta))
                {
                    string linea = arch.ReadLine();   //solo leo la primera linea, ya que es la que tiene el nombre del servidor
                    string str = linea.Trim(new char[] { '\0' });

                    // More than 11 characters are needed, so the name part is at least one
                    // character long.
                    if ((str.Length > 11) && (str.Substring(str.Length - 11, 1) == "-"))
                    {
                        NombreFarmacia = str.Substring(0, str.Length - 11);
                        NumeroFarmacia = str.Substring(str.Length - 10);
                    }
                }
            }
        } //ObtenerNombreFarmacia

        /// <summary>
        /// Starts a program from the fixed H:\SISTEMA folder with no window. When asked to wait, it
        /// waits at most five minutes and then goes on without stopping the process. Start errors
        /// are logged, not thrown.
        /// </summary>
        private void SimularProgramaBAT(string Texto, string Programa, string Parametros, bool EsperarTerminacion)
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Ejecutando " + Texto);

            Process proc = new Process();
            proc.StartInfo.FileName = Path.Combine("H:\\SISTEMA", Programa);
            proc.StartInfo.Arguments = Parametros;
            proc.StartInfo.WorkingDirectory = "H:\\SISTEMA";
            // UseShellExecute false is needed to launch the file directly with CreateNoWindow
            // honored.
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = false;
            try
            {
                proc.Start();
                // WaitForExit(300000) returns after 300000 ms even if the program is still
                // running.
                if (EsperarTerminacion)
                    proc.WaitForExit(300000);
            }
            catch (Exception ex)
            {
                ServiceLocator.ServicioLoggeo.LoggearError(ex);
            }
            finally
            {
                try
                {
                    // The process object is closed only in the waiting case; the started process
                    // itself is not stopped.
                    if (EsperarTerminacion && proc != null)
                        proc.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds SISTEMA\AUDITDHA.BAT from ACT!SIST.BAT. A copy from the current transferencia in
        /// D-A, when present, replaces the SISTEMA one first. The new batch holds only the text
        /// from ":GEN-AUDI" up to, but not including, ":FIN-AUDI", plus lines that append a marker
        /// to ULT-ACT.GARDAREN and EXIT.
        /// </summary>
        private void CrearAUDITDHABAT()
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Creando AUDITDHA.BAT");

            string batOrig = Path.Combine(RutaD_A, "ACT!SIST.BAT");
            if (File.Exists(batOrig))
                ManejoArchivos.CopiarArchivoACarpeta(batOrig, RutaSISTEMA);

            batOrig = Path.Combine(RutaSISTEMA, "ACT!SIST.BAT");

            string batDestino = Path.Combine(RutaSISTEMA, "AUDITDHA.BAT");

            if (File.Exists(batOrig))
            {
                // Both files use code page 437 so the batch's characters are kept byte for byte.
                using (var lectorBat = new StreamReader(batOrig, Encoding.GetEncoding(437) /* que me devuelve IBM_DOS*/ ))
                {
                    using (var escritorBat = new StreamWriter(batDestino, false, Encoding.GetEncoding(437) /* que me devuelve IBM_DOS*/ ))
                    {
                        try
                        {
                            string texto = lectorBat.ReadToEnd();
                            // The start label is found ignoring case, but the end label is
                            // searched with case, starting from the start label.
                            int posIni = texto.IndexOf(":GEN-AUDI", StringComparison.OrdinalIgnoreCase);
                            if (posIni > 0)
                            {
                                int posFin = texto.IndexOf(":FIN-AUDI", posIni);
                                if (posFin > 0)
                                {
                                    // Example: ":GEN-AUDI\r\nX\r\n:FIN-AUDI" keeps
                                    // ":GEN-AUDI\r\nX\r\n" and adds the three ECHO lines and EXIT.
                                    // Without both labels the writer leaves AUDITDHA.BAT empty.
                                    string lineasFin = texto.Substring(posIni, posFin - posIni) + "ECHO . >> \\MAESTROS\\ULT-ACT.GARDAREN\r\nECHO ==========FSUPDATE ========== >> \\MAESTROS\\ULT-ACT.GARDAREN \r\nECHO . >> \\MAESTROS\\ULT-ACT.GARDAREN \r\nEXIT\r\n";
                                    escritorBat.Write(lineasFin);
                                }
                            }

                            ServiceLocator.ServicioLoggeo.LoggearInformacion("Creación correcta del AUDITDHA.bat");
                        }
                        catch (Exception unExe)
                        {
                            ServiceLocator.ServicioLoggeo.LoggearError(unExe);
                        }
                    }
                }
            }
        } //CrearAUDITDHABAT

        /// <summary>
        /// Adds a closing marker to ULT-ACT.GARDAREN, zips it into ULT-ACT.zip and uploads the zip
        /// under the bare "name-number". Both files are deleted only after a successful upload. A
        /// zip left by an earlier failed upload is sent again even when the text file is gone.
        /// </summary>
        private void ProcesarULTACT(string NombreFarmacia)
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando ULTACT");

            string Ruta = Path.Combine(Ambiente.RutaVELRALIX, "MAESTROS");

            ServiceLocator.ServicioLoggeo.LoggearInformacion("Subiendo Actualización...");

            string ArchivoULTACT = Path.Combine(Ruta, "ULT-ACT.GARDAREN");
            string ArchivoULTACTCompri = Path.Combine(Ruta, "ULT-ACT.zip");

            if (File.Exists(ArchivoULTACT))
            {
                try
                {
                    // Failure to append the marker is ignored; the file is still zipped.
                    File.AppendAllText(ArchivoULTACT, ".\r\n==========FSUPDATE ==========");
                }
                catch (System.Exception exeULTA)
                {
                }

                try
                {
                    Compresor.ComprimirArchivoZIP(ArchivoULTACTCompri, new string[] { ArchivoULTACT }, "0", true);
                }
                catch (Exception exe)
                {
                    ServiceLocator.ServicioLoggeo.LoggearError(exe);
                }
            }

            if (File.Exists(ArchivoULTACTCompri))
            {
                // Deleting after upload means the next update's audit starts a new
                // ULT-ACT.GARDAREN.
                if (SubirArchivo("vuelta", ArchivoULTACTCompri, NombreFarmacia))
                {
                    if (File.Exists(ArchivoULTACT))
                        ManejoArchivos.EliminarArchivo(ArchivoULTACT);
                    if (File.Exists(ArchivoULTACTCompri))
                        ManejoArchivos.EliminarArchivo(ArchivoULTACTCompri);
                }
            }
        } //ProcesarULTACT

        private void ProcesarMEDICOS(string NombreFarmacia)
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando vuelta MEDICOS...");
            string Ruta = Path.Combine(RutaTMP, "MEDICOSE.TXT");

            if (File.Exists(Ruta))
            {
                // The remote name gets the "-ME" suffix; the file is kept for the next try if the
                // upload fails.
                if (SubirArchivo("vuelta", Ruta, NombreFarmacia + "-ME"))
                    ManejoArchivos.EliminarArchivo(Ruta);
            }
        } //ProcesarMEDICOS

        private void ProcesarINFOPROD(string NombreFarmacia)
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando INFOPROD...");
            string Ruta = Path.Combine(RutaTMP, "INFOPROD.TXT");

            if (File.Exists(Ruta))
            {
                // Uploaded as "name-number-INFOPROD" and deleted only after success.
                if (SubirArchivo("vuelta", Ruta, NombreFarmacia + "-INFOPROD"))
                    ManejoArchivos.EliminarArchivo(Ruta);
            }
        } //ProcesarINFOPROD

        private void ProcesarPFERROR(string NombreFarmacia)
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando PF-ERROR...");
            string Ruta = Path.Combine(RutaTMP, "PF-ERROR.RAR");

            // PF-ERROR.RAR goes up as "name-number-PF".
            if (File.Exists(Ruta))
                if (SubirArchivo("vuelta", Ruta, NombreFarmacia + "-PF"))
                    ManejoArchivos.EliminarArchivo(Ruta);
        } //ProcesarPFERROR

        private void ProcesarPADRONWF(string NombreFarmacia)
        {
            // PADRONWF.RAR is sent only on Mondays and on the first day of the month; on other
            // days it stays in TMP.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday || DateTime.Now.Day == 1)
            {
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando PADRONWF...");

                string Ruta = Path.Combine(RutaTMP, "PADRONWF.RAR");

                if (File.Exists(Ruta))
                    if (SubirArchivo("vuelta", Ruta, NombreFarmacia + "-PA"))
                        ManejoArchivos.EliminarArchivo(Ruta);
            }
        } //ProcesarPADRONWF

        /// <summary>
        /// Packs CLOSE-UP.TXT, AUDIT-OS.TXT, the P-*.TXT files and ESTXMEDI.TXT from TMP into
        /// C-U.zip and uploads it as "name-number-CU.ZIP". The source files and the zip are deleted
        /// only after a successful upload.
        /// </summary>
        private void ProcesarCLOSEUP(string NombreFarmacia)
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando CUZIP...");
            string CloseUP = Path.Combine(RutaTMP, "CLOSE-UP.TXT");

            string AUDIT_OS = Path.Combine(RutaTMP, "AUDIT-OS.TXT");

            string P = Path.Combine(RutaTMP, "P-*.TXT");
            string ESTXMEDI = Path.Combine(RutaTMP, "ESTXMEDI.TXT");
            string ZIP = Path.Combine(RutaTMP, "C-U.zip");

            // P is a pattern: File.Exists never matches it, so its files are listed.
            string[] archivosP = Directory.GetFiles(RutaTMP, Path.GetFileName(P));
            // The zip is built when at least one of the four inputs exists.
            if (File.Exists(CloseUP) || File.Exists(AUDIT_OS) || archivosP.Length > 0 || File.Exists(ESTXMEDI))
            {
                try
                {
                    Compresor.ComprimirArchivoZIP(ZIP, new string[] { CloseUP, AUDIT_OS, P, ESTXMEDI }, "", true);
                }
                catch (Exception exeCu)
                {
                    ServiceLocator.ServicioLoggeo.LoggearError("Error al comprimir C-U.zip", exeCu);
                }
            }

            // An existing C-U.zip is uploaded even if compression just failed, so a zip left from
            // an earlier run is still sent.
            if (File.Exists(ZIP))
                if (SubirArchivo("vuelta", ZIP, NombreFarmacia + "-CU.ZIP"))
                {
                    if (File.Exists(CloseUP))
                        ManejoArchivos.EliminarArchivo(CloseUP);
                    if (File.Exists(AUDIT_OS))
                        ManejoArchivos.EliminarArchivo(AUDIT_OS);
                    // Deletes only the P-*.TXT files listed before compression, so files that
                    // arrived later stay for the next round.
                    foreach (string archivoP in archivosP)
                        ManejoArchivos.EliminarArchivo(archivoP);
                    if (File.Exists(ESTXMEDI))
                        ManejoArchivos.EliminarArchivo(ESTXMEDI);
                    if (File.Exists(ZIP))
                        ManejoArchivos.EliminarArchivo(ZIP);
                }
        }//ProcesarCLOSEUP

        /// <summary>
        /// Adds a header with the name and number to AMP-PROP.TXT, zips the files named in
        /// SISTEMA\AMP-PROP.LST into A-P.zip and uploads it as "name-number-AP.ZIP". All errors,
        /// including a missing list file, are logged and swallowed.
        /// </summary>
        private void ProcesarAMPPROP(string NombreFarmacia, string NombreFarmaciaAux, string NumeroFarmacia)
        {
            try
            {
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Procesando AMPPROP...");
                string APP = Path.Combine(RutaTMP, "AMP-PROP.TXT");
                // The header lines end with "\n" only; the first carries the name without number,
                // the second the number after "#".
                if (File.Exists(APP))
                {
                    // Linea nueva de cabecera
                    File.AppendAllText(APP, "******** " + NombreFarmaciaAux + "\n********#" + NumeroFarmacia + "\n");
                }

                string APPZip = Path.Combine(RutaTMP, "A-P.zip");

                if (File.Exists(APP))
                {
                    string[] lst = null;
                    // Lee todos los archivos que deben subir
                    lst = getArchivosFromLST(Path.Combine(Ambiente.RutaVELRALIX, "SISTEMA", "AMP-PROP.LST"));

                    try
                    {
                        // Any old A-P.zip is removed first so the new zip holds only the current
                        // list; compression errors are ignored.
                        ManejoArchivos.EliminarArchivo(APPZip);
                        Compresor.ComprimirArchivoZIP(APPZip, lst, "0", true);
                    }
                    catch (Exception Exee)
                    { }
                }

                // AMP-PROP.TXT and the zip are removed only after the upload succeeds.
                if (File.Exists(APPZip))
                    if (SubirArchivo("vuelta", APPZip, NombreFarmacia + "-AP.ZIP"))
                    {
                        if (File.Exists(APP))
                            ManejoArchivos.EliminarArchivo(APP);
                        if (File.Exists(APPZip))
                            ManejoArchivos.EliminarArchivo(APPZip);
                    }
            }
            catch (Exception exe)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Error al procesar AMPPROP.", exe);
            }
        } //ProcesarAMPPROP

        /// <summary>
        /// Sends a local file to the "Directorio" folder on both sites under the remote name
        /// ArchivoFTP, returning true if at least one site took it. A missing local file counts as
        /// success. Each site is tried by web service first and by FTP if that fails, for at most
        /// two rounds.
        /// </summary>
        private bool SubirArchivo(string Directorio, string Archivo, string ArchivoFTP)
        {
            if (!File.Exists(Archivo))
                return true;

            bool subioOK = true;
            // Example: round 1, secondary web service and FTP both fail (false), primary web
            // service succeeds (true), loop ends; if both sites fail, round 2 repeats and false is
            // returned.
            for (int intento = 2; intento > 0; intento--)
            {
                // Each round starts over: it succeeds when either site takes the file.
                subioOK = true;
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Subiendo: " + Archivo);
                // The primary site below is tried even when this upload succeeded, so a good round
                // sends the file to both sites.
                if (!SubirArchivoMedianteWebServicePlus(Directorio, Archivo, ArchivoFTP))
                {
                    var ftpPlus = ServiceLocator.ManejoFTP;
                    ftpPlus.setParametrosServidorFTP("ftp://ftp.secondary-server.example", "<FTP_USER_SECONDARY>", "<FTP_PASSWORD_SECONDARY>");
                    ftpPlus.setDirectorio(Directorio);

                    try
                    {
                        // The completion handler writes to the captured subioOK flag, which is
                        // read after Wait.
                        ftpPlus.FinalizoSubidaFTP += delegate (ManejoFTP sender, ProgresoEventArgs e)
                        {
                            if (e.Excepcion != null)
                            {
                                subioOK = false;
                                ServiceLocator.ServicioLoggeo.LoggearError("Error al subir a secondary-server.example.", e.Excepcion);
                            }
                        };

                        // Wait blocks this background thread until the FTP upload finishes; an
                        // exception from the task is caught below.
                        Task ti = ftpPlus.SubirArchivo(Archivo, ArchivoFTP);
                        ti.Wait();

                        if (subioOK)
                            ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + Archivo + ", subido por FTP a secondary-server.example");
                    }
                    catch (Exception e)
                    {
                        subioOK = false;
                        ServiceLocator.ServicioLoggeo.LoggearError("Error al subir a secondary-server.example.", e);
                    }
                }

                // Success on the primary site overrides a failure on the secondary one for this
                // round.
                if (!SubirArchivoMedianteWebServiceGold(Directorio, Archivo, ArchivoFTP))
                {
                    var ftp = ServiceLocator.ManejoFTP;
                    ftp.setParametrosServidorFTP("ftp://ftp.primary-server.example", "<FTP_USER_PRIMARY>", "<FTP_PASSWORD_PRIMARY>");
                    ftp.setDirectorio(Directorio);

                    try
                    {
                        // Only a clean primary FTP upload sets subioOK; an error leaves it as the
                        // secondary attempt left it.
                        ftp.FinalizoSubidaFTP += delegate (ManejoFTP sender, ProgresoEventArgs e)
                        {
                            if (e.Excepcion != null)
                            {
                                ServiceLocator.ServicioLoggeo.LoggearError("Error al subir a primary-server.example.", e.Excepcion);
                            }
                            else
                            {
                                subioOK = true;
                                ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + Archivo + ", subido por FTP a primary-server.example");
                            }
                        };

                        Task ti = ftp.SubirArchivo(Archivo, ArchivoFTP);
                        ti.Wait();

                    }
                    catch (Exception e)
                    {
                        ServiceLocator.ServicioLoggeo.LoggearError("Error al subir a primary-server.example.", e);
                    }
                }
                else
                {
                    // A successful primary web service upload is enough for the round.
                    subioOK = true;
                }

                // Si subio al menos a uno de los dos lo considero como logrado
                if (subioOK)
                    break;
            }

            // False only when both sites failed in both rounds.
            return subioOK;
        }

        #region Web Service

        /// <summary>
        /// Posts the file as a multipart part named "file" to the secondary API, with the remote
        /// name in the URL path and a TickCount segment. Success is the HTTP status alone.
        /// Directorio is used only in the log text, and exceptions give false.
        /// </summary>
        private bool SubirArchivoMedianteWebServicePlus(string Directorio, string Archivo, string ArchivoFTP)
        {
            try
            {
                var fileInfo = new FileInfo(Archivo);
                string archivoDestino = Directorio + "/" + fileInfo.Name;

                using (var httpClient = new HttpClient())
                using (var content = new MultipartFormDataContent())
                {

                    // The file stream is handed to the content, and disposing the multipart
                    // content at the end of the using releases it.
                    var fileContent = new StreamContent(fileInfo.OpenRead());

                    // Name and file name are quoted by hand for the multipart header.
                    fileContent.Headers.ContentDisposition =
                        new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
                        {
                            Name = "\"file\"",
                            FileName = "\"" + fileInfo.Name + "\""
                        };

                    fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/octet-stream");
                    content.Add(fileContent);
                    // El nombre del archivo destino va en la ruta de la web api
                    var response = httpClient.PostAsync("http://www.secondary-server.example/DescargasWebApi/api/Archivos/" + ArchivoFTP + "/t" + Environment.TickCount.ToString(), content).Result;

                    if (response.IsSuccessStatusCode)
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivoDestino + ", subido por WebService a secondary-server.example");

                    // Any non-success status gives false, so SubirArchivo falls back to FTP for
                    // this site.
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception exee)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Error al subir por WebService a secondary-server.example.", exee);
                return false;
            }
        }

        /// <summary>
        /// Posts to the primary site's upload page as form data: the file in the "archivo" field
        /// and the remote name in a "nombre" field. Success is judged only by the HTTP status, and
        /// exceptions give false.
        /// </summary>
        private bool SubirArchivoMedianteWebServiceGold(string Directorio, string Archivo, string ArchivoFTP)
        {
            try
            {
                var fileInfo = new FileInfo(Archivo);
                string archivoDestino = Directorio + "/" + fileInfo.Name;

                using (var httpClient = new HttpClient())
                using (var content = new MultipartFormDataContent())
                {
                    var fileContent = new StreamContent(fileInfo.OpenRead());
                    

                    // This endpoint expects a "form-data" part, unlike the "attachment" part used
                    // for the secondary API.
                    fileContent.Headers.ContentDisposition =
                        new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                        {
                            Name = "\"archivo\"",
                            FileName = "\"" + fileInfo.Name + "\""
                        };

                    fileContent.Headers.ContentType =
                        System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/octet-stream");
                    content.Add(fileContent);
                    content.Add(new StringContent(ArchivoFTP), "nombre");
                    var response = httpClient.PostAsync("http://www.primary-server.example/upload.php", content).Result;

                    // The body is read but does not affect the result.
                    string resp = response.Content.ReadAsStringAsync().Result;
                    
                    if (response.IsSuccessStatusCode)
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo " + archivoDestino + ", subido por WebService a primary-server.example");
                    
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception exee)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Error al subir por WebService a primary-server.example.", exee);
                return false;
            }
        }


        #endregion

        /// <summary>
        /// Turns each line of a .LST file into real files. The line is appended directly to
        /// RutaVELRALIX, and its directory and wildcard file pattern are expanded with
        /// Directory.GetFiles. Example: a line "\TMP\A*.TXT" lists every file matching A*.TXT in
        /// the TMP folder. A line pointing to a missing folder throws, and the caller logs it.
        /// </summary>
        private string[] getArchivosFromLST(string rutaArchivoLST)
        {
            string[] lineas = File.ReadAllLines(rutaArchivoLST);
            List<string> archivos = new List<string>(lineas.Length);
            foreach (string lin in lineas)
            {
                // No separator is added, so each line must start with one to form a valid path.
                string rutaCompleta = Ambiente.RutaVELRALIX + lin;
                string dir = Path.GetDirectoryName(rutaCompleta);
                string filtro = Path.GetFileName(rutaCompleta);
                string[] grupoArchivos = Directory.GetFiles(dir, filtro);
                foreach (string arc in grupoArchivos)
                {
                    // Only entries that exist as files are kept; the result may be empty.
                    if (File.Exists(arc))
                        archivos.Add(arc);
                }
            }
            return archivos.ToArray();
        }

        /// <summary>
        /// Saves the shared file list with its current flags, so pending downloads and updates
        /// survive a restart.
        /// </summary>
        internal void GuardarTabla()
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Guardando Tabla.");
            _InfoArchFTP.GuardarInfo();
        }
    }
}
