/*
 * Appends timestamped lines to a local log file and to a server log file. Each file is written
 * only if its directory exists at the time of the call. The constructor registers the newest
 * instance as the value that getInstancia returns. Before appending, a file larger than 1048576
 * bytes (1 MiB) is deleted, so a log starts over instead of growing. Exceptions raised while
 * writing either file are caught and discarded, and a failure on the local file does not prevent
 * the server write.
 */
using System;
using System.Linq;
using System.IO;

namespace vFrmFact.Services
{
    public class ServiceLoggeo
    {
        #region Singleton

        private static ServiceLoggeo _instancia;

        /// <summary>
        /// Returns null until a ServiceLoggeo has been constructed. Each later construction
        /// replaces the returned instance.
        /// </summary>
        public static ServiceLoggeo getInstancia()
        {
            return _instancia;
        }

        #endregion

        DirectoryInfo RutaServidor;
        DirectoryInfo RutaLocal;

        string logServidor;
        string logLocal;

        internal ServiceLoggeo(string RutaServidor, string RutaLocal, string NombreArchivo)
        {
            this.RutaLocal = new DirectoryInfo(RutaLocal);
            this.RutaServidor = new DirectoryInfo(RutaServidor);

            // With NombreArchivo "app", both paths end in app.log inside their directories.
            this.logServidor = Path.Combine(this.RutaServidor.FullName, NombreArchivo + ".log");
            this.logLocal = Path.Combine(this.RutaLocal.FullName, NombreArchivo + ".log");

            _instancia = this;
        }

        public void LoggearInformacion(string Info)
        {
            // Logueo en la PC
            if (RutaLocal.Exists)
            {
                FileStream fs = null;
                StreamWriter w = null;
                try
                {
                     FileInfo f = new FileInfo(logLocal);

                    // The file is deleted once its size passes 1048576 bytes. If the delete fails,
                    // the line is still appended to the large file.
                    if (f.Exists && f.Length > 1048576)
                    {
                        try
                        {
                            f.Delete();
                        }
                        catch (Exception)
                        {}
                    }

                    // FileShare.Write lets other writers open the same file while this one is
                    // appending.
                    fs = new FileStream(logLocal, FileMode.Append, FileAccess.Write, FileShare.Write);

                    w = new StreamWriter(fs);

                    string s = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")
                        + " | " + Info;
                    w.WriteLine(s);
                    // The buffer is flushed here so that disposing only the stream in finally does
                    // not lose the line.
                    w.Flush();
                }
                catch (Exception)
                {}
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }

            // Logueo en el "Servidor"
            FileStream fsServidor = null;
            StreamWriter wServidor = null;

            if (RutaServidor.Exists)
            {
                try
                {
                    FileInfo f = new FileInfo(logServidor);

                    if (f.Exists && f.Length > 1048576)
                    {
                        try
                        {
                            f.Delete();
                        }
                        catch (Exception)
                        { }
                    }

                    fsServidor = new FileStream(logServidor, FileMode.Append, FileAccess.Write, FileShare.Write);

                    wServidor = new StreamWriter(fsServidor);

                    // The server line adds the machine name so that entries from several PCs in
                    // one shared file can be told apart.
                    string s = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")
                        + " | " + Environment.MachineName + " | " + Info;
                    wServidor.WriteLine(s);
                    wServidor.Flush();
                }
                catch (Exception)
                {}
                finally
                {
                    if (fsServidor != null)
                    {
                        fsServidor.Close();
                    }
                }
            }
        }

        public void LoggearError(string Error)
        {
            LoggearInformacion("ERROR: " + Error);
        }

        public void LoggearError(string Error, Exception Ex)
        {
            // A null message skips logging completely, and an empty one leaves out the leading
            // separator.
            if (Error == null)
            {
                return;
            }

            string s = Error;
            if (s.Length > 0)
            {
                s += " | ";
            }
            s += Ex.Message;

            // Error "Leyendo" with message "X" and an inner exception "Y" produces "Leyendo | X |
            // Y", then a newline, a tab and the stack trace. The "ERROR: " prefix is added
            // afterward.
            for (Exception inner = Ex.InnerException; inner != null; inner = inner.InnerException)
            {
                s += " | " + inner.Message;
            }

            s += "\n\t" + Ex.StackTrace;

            LoggearError(s);
        }

        public void LoggearError(Exception Error)
        {
            // Passing an empty message makes the logged text begin directly with the exception
            // message.
            LoggearError("", Error);
        }
    }
}
