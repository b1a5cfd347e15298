/*
 * Writes log lines to a local FSUPDATE.log in the service folder and, once a server folder is
 * known, to a second FSUPDATE.log there. Every write runs under one static lock shared by all
 * instances and formats the text into fixed 141-character lines. After each write it records the
 * local file's line count through ArchivoFSUPDATE. File errors while writing are swallowed.
 */
using System;
using System.IO;
using System.Text;

namespace PrireBex.Infrastructure
{
    public class ServiceLoggeo : IServiceLoggeo
    {
        #region DECLARACIONES
        
        private DirectoryInfo RutaServidor;
        private DirectoryInfo RutaLocal;
        private String logServidor;
        private String logLocal;

        /// <summary>
        /// These size limits are in bytes; a file past its limit is deleted before the next write
        /// and starts again empty.
        /// </summary>
        int maximoTamanioArchivoLogServer = 1000000;
        int maximoTamanioArchivoLogLocal = 1000000;

        #endregion

        /// <summary>
        /// If the paths cannot be built, the messages of the exception and its inner exceptions,
        /// plus the stack trace, go to the event log instead.
        /// </summary>
        public ServiceLoggeo()
        {
            try
            {
                ArmarRutasLoggeo();
            }
            catch (Exception Ex)
            {
                String msgErr = Ex.Message;
                for (Exception exMsg = Ex.InnerException; exMsg != null; exMsg = exMsg.InnerException)
                {
                    msgErr += "\r\n" + exMsg.Message;
                }
                msgErr += "\r\n" + Ex.StackTrace;

                Ambiente.EscribirEnEventLog(msgErr);
            }
        }

        /// <summary>
        /// The local path is set on the first call. The server path is set only when
        /// Ambiente.RutaVELRALIX is not null, and LoggearInformacion calls this again while it is
        /// missing, so the server log starts once that path appears.
        /// </summary>
        private void ArmarRutasLoggeo()
        {
            string rutaVELRALIX = Ambiente.RutaVELRALIX;
            string rutaServicio = Ambiente.RutaServicio;
            string nombreArchivoLOG = "FSUPDATE";

            if (RutaLocal == null) RutaLocal = new DirectoryInfo(rutaServicio);
            if (rutaVELRALIX != null && RutaServidor == null)
            {
                RutaServidor = new DirectoryInfo(rutaVELRALIX);
                logServidor = Path.Combine(RutaServidor.FullName, nombreArchivoLOG + ".log");
            }
            //Ruta del log Local
            if (logLocal == null) logLocal = Path.Combine(RutaLocal.FullName, nombreArchivoLOG + ".log");
        }

        /// <summary>
        /// Empties both logs by recreating them, ignoring each file's error, including a server
        /// path that was never set.
        /// </summary>
        public void LimpiarRegistro()
        {
            // Uses the same lock as LoggearInformacion, so within this process a clear never
            // interleaves with a write.
            lock (lockApertura)
            {
                try
                {
                    FileStream archLocal = new FileStream(logLocal, FileMode.Create, FileAccess.Write, FileShare.Write);
                    archLocal.Close();
                }
                catch { }

                try
                {
                    FileStream archServidor = new FileStream(logServidor, FileMode.Create, FileAccess.Write, FileShare.Write);
                    archServidor.Close();
                }
                catch { }
            }
        }

        private static object lockApertura = new object();
        public void LoggearInformacion(string Info)
        {
            lock (lockApertura)
            {
                FileStream archLocal;
                StreamWriter sWLocal;
                if (RutaLocal.Exists)
                {
                    archLocal = null;
                    sWLocal = null;
                    try
                    {
                        FileInfo infoLogLocal = new FileInfo(logLocal);
                        if (infoLogLocal.Exists && infoLogLocal.Length > maximoTamanioArchivoLogLocal)
                        {
                            try
                            {
                                infoLogLocal.Delete();
                            }
                            catch { }
                        }

                        archLocal = new FileStream(logLocal, FileMode.Append, FileAccess.Write, FileShare.Write);
                        sWLocal = new StreamWriter(archLocal, Encoding.GetEncoding(437));
                        GrabarLineaEnArchivo(Info, sWLocal);
                        sWLocal.Flush();
                    }
                    catch (Exception Ex) { }
                    finally
                    {
                        // The line count is updated only when the local file was opened, and only
                        // after its stream is closed so ArchivoFSUPDATE can open the same file.
                        if (archLocal != null)
                        {
                            archLocal.Dispose();

                            ArchivoFSUPDATE fsUpdate = new ArchivoFSUPDATE(RutaLocal.FullName, Path.GetFileName(logLocal));
                            fsUpdate.GrabarCantidadDeRegistros();
                        }
                    }
                }

                FileStream archServidor;
                StreamWriter sWServidor;
                if (this.RutaServidor == null)
                {
                    ArmarRutasLoggeo();
                }
                if (this.RutaServidor != null && this.RutaServidor.Exists)
                {
                    archServidor = null;
                    sWServidor = null;
                    try
                    {
                        FileInfo infoLogServer = new FileInfo(logServidor);
                        if (infoLogServer.Exists && infoLogServer.Length > maximoTamanioArchivoLogServer)
                        {
                            try
                            {
                                infoLogServer.Delete();
                            }
                            catch { }
                        }
                        archServidor = new FileStream(logServidor, FileMode.Append, FileAccess.Write, FileShare.Write);
                        sWServidor = new StreamWriter(archServidor, Encoding.GetEncoding(437));
                        // Server lines carry the machine name first, so each line shows which
                        // machine wrote it.
                        GrabarLineaEnArchivo(Environment.MachineName + "|" + Info, sWServidor);
                        sWServidor.Flush();
                    }
                    catch (Exception Ex) { }
                    finally
                    {
                        if (archServidor != null) archServidor.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Tabs are removed and the text is split on CRLF or LF, dropping empty lines, so empty
        /// text writes nothing. The first line gets a 19-character timestamp and '|' in front, and
        /// later lines get 20 spaces so they line up under it. Each line is cut or padded to 140
        /// characters and closed with '|', so "ERROR: x" becomes the timestamp, "|ERROR: x", 112
        /// spaces and "|".
        /// </summary>
        private void GrabarLineaEnArchivo(String Info, StreamWriter sWLocal)
        {
            Info = Info.Replace("\t", "");
            string infoFinal = "";
            string[] lineas = Info.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            if (lineas.Length > 0)
            {
                infoFinal = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "|" + lineas[0];
                if (infoFinal.Length > 140) infoFinal = infoFinal.Substring(0, 140) + "|";
                else infoFinal = infoFinal.PadRight(140) + "|";
                sWLocal.WriteLine(infoFinal);
            }
            for (int i = 1; i < lineas.Length; i++)
            {
                infoFinal = new String(' ', 20) + lineas[i];
                if (infoFinal.Length > 140) infoFinal = infoFinal.Substring(0, 140) + "|";
                else infoFinal = infoFinal.PadRight(140) + "|";
                sWLocal.WriteLine(infoFinal);
            }
        }

        public void LoggearError(String Error)
        {
            LoggearInformacion("ERROR: " + Error);
        }

        public void LoggearError(String Error, Exception Ex)
        {
            // A null message logs nothing, while an empty one, as LoggearError(Exception) passes,
            // starts the entry with the exception message. Inner exception messages follow one per
            // line, then the stack trace, and the whole is logged with the "ERROR: " prefix.
            if (Error == null) return;
            string mensajeCompleto = Error;
            if (mensajeCompleto.Length > 0) mensajeCompleto += "\r\n";

            mensajeCompleto += Ex.Message;
            for (Exception exMsg = Ex.InnerException; exMsg != null; exMsg = exMsg.InnerException)
            {
                mensajeCompleto += "\r\n" + exMsg.Message;
            }
            mensajeCompleto += "\r\n" + Ex.StackTrace;

            LoggearError(mensajeCompleto);
        }

        public void LoggearError(Exception Error)
        {
            LoggearError("", Error);
        }
    }
}
