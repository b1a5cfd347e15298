/*
 * Holds the single update helper, which compares the running entry assembly with the same-named
 * file under H:\VISUALFS\vFrmFact. When the server copy is more than five minutes newer, it first
 * refreshes VFPROGUP.exe from the server, then launches it from the local folder with the server
 * path, local folder and file name as quoted arguments. It also creates and exposes the logger
 * used by the foreground check.
 */
using System;
using DHAGeneral;
using vFrmFact.Infrastructure;
using vFrmFact.Model;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace vFrmFact.Services
{
    public class ServiceUpdate
    {
        private const string rutaServidor = @"H:\VISUALFS\vFrmFact";
        private static ServiceUpdate _instancia;
        private string rutaLocal;
        private string rutaArchivo;
        private string nombreArchivo;
        private FileInfo archOrigen;
        private ServiceLoggeo _Loggeo;

        /// <summary>
        /// Created on first use; ServiceForegroundCheck obtains it in its constructor and
        /// ForegroundWindow obtains it for logging.
        /// </summary>
        public static ServiceUpdate getInstancia()
        {
            if (_instancia == null)
                _instancia = new ServiceUpdate();
            
            return _instancia;
        }

        /// <summary>
        /// The paths come from the entry assembly's main module; on failure the message is shown
        /// and the fields stay unset.
        /// </summary>
        private ServiceUpdate()
        {
            try
            {
                rutaArchivo = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
                nombreArchivo = Assembly.GetEntryAssembly().ManifestModule.Name;
                archOrigen = new FileInfo(rutaArchivo);
                rutaLocal = Path.GetDirectoryName(rutaArchivo);
                _Loggeo = new ServiceLoggeo(rutaServidor, rutaLocal, Path.GetFileNameWithoutExtension(nombreArchivo));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public bool HayNuevaVersion()
        {
            bool hayNuevaVersion = HayVersionNueva();
            
            if (hayNuevaVersion)
            {
                LlamarActualizadorManual();
            }

            return hayNuevaVersion;
        }

        /// <summary>
        /// Does nothing when the local VFPROGUP.exe could not be brought up to date.
        /// </summary>
        public void LlamarActualizadorManual()
        {
            if (!VerificarNuevaVersionVFPROGUP())
                return;

            _Loggeo.LoggearInformacion("Intento de Actualizacion de " + nombreArchivo + "...");
            string rutaAct = Path.Combine(rutaLocal, "VFPROGUP.exe");

            if (File.Exists(rutaAct))
            {
                // Each argument is quoted so paths containing spaces reach VFPROGUP.exe as single
                // arguments.
                Process.Start(rutaAct, "\"" + rutaServidor + "\" \"" + rutaLocal + "\" \"" + nombreArchivo + "\"");
            }
        }

        public bool ExisteArchivoDepuracion()
        {
            string rutaArchivoDepuracion = Path.Combine(rutaLocal, "depuracion.log");

            return File.Exists(rutaArchivoDepuracion);
        }

        /// <summary>
        /// Copies VFPROGUP.exe from the server when it is missing locally or the server copy has a
        /// later write time. It returns false when the copy fails or the sizes differ afterward,
        /// and true otherwise, including when the server file does not exist.
        /// </summary>
        public bool VerificarNuevaVersionVFPROGUP()
        {
            FileInfo servidor = new FileInfo(Path.Combine(rutaServidor, "VFPROGUP.exe"));
            FileInfo local = new FileInfo(Path.Combine(rutaLocal, "VFPROGUP.exe"));

            if (servidor.Exists && !local.Exists)
            {
                try
                {
                    File.Copy(servidor.FullName, local.FullName, true);

                    // Fresh FileInfo objects are needed because the earlier ones cached the
                    // lengths from before the copy.
                    servidor = new FileInfo(Path.Combine(rutaServidor, "VFPROGUP.exe"));
                    local = new FileInfo(Path.Combine(rutaLocal, "VFPROGUP.exe"));

                    if (servidor.Length != local.Length)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _Loggeo.LoggearError("Fallo al copiar el nuevo Actualizador!", ex);
                    return false;
                }
            }
            else if (servidor.Exists && local.Exists)
            {
                if (servidor.LastWriteTime.CompareTo(local.LastWriteTime) > 0)
                {
                    try
                    {
                        File.Copy(servidor.FullName, local.FullName, true);

                        servidor = new FileInfo(Path.Combine(rutaServidor, "VFPROGUP.exe"));
                        local = new FileInfo(Path.Combine(rutaLocal, "VFPROGUP.exe"));

                        if (servidor.Length != local.Length)
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        _Loggeo.LoggearError("Fallo al copiar el nuevo Actualizador!", ex);
                        return false;
                    }
                }
            }
            return true;
        }

        public ServiceLoggeo ServicioLoggeo
        {
            get { return _Loggeo; }
        }

        private bool HayVersionNueva()
        { 
            FileInfo archActualizado = new FileInfo(Path.Combine(rutaServidor, nombreArchivo));
            if (archActualizado.Exists)
            {
                // Example: a local build at 10:00 becomes 10:05; a server file at 10:04 gives
                // false and one at 10:06 gives true.
                return archOrigen.LastWriteTime.AddMinutes(5).CompareTo(archActualizado.LastWriteTime) < 0;
            }
            return false;
        }
    }
}
