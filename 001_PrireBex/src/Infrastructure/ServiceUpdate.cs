/*
 * Keeps the running service's executable in step with a copy in the UpdateService folder under
 * Ambiente.RutaVELRALIX. HayNuevaVersion compares write times, and when the server copy is newer,
 * LlamarActualizadorManual refreshes the local VFPROGUP.exe from the server. It then starts it
 * with the server folder, local folder and file name, while ReiniciarAplicacion starts it with
 * -iniciar instead. The fields are filled from Ambiente when the object is built, so
 * Ambiente.RutaVELRALIX must already be set, since Path.Combine throws on null.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PrireBex.Infrastructure
{
    public class ServiceUpdate : IServiceUpdate
    {
        #region DECLARACIONES
        string rutaServidor = Path.Combine(Ambiente.RutaVELRALIX, "VISUALFS", "UpdateService");
        string rutaLocal;
        string rutaArchivo = Ambiente.NombreCompletoServicio;
        string nombreArchivo;
        #endregion
        
        public ServiceUpdate()
        {
            nombreArchivo = Path.GetFileName(rutaArchivo);
            archOrigen = new FileInfo(rutaArchivo);
            rutaLocal = Path.GetDirectoryName(rutaArchivo);
        }

        #region DECLARACIONES
        FileInfo archOrigen;
        #endregion

        #region METODOS PUBLICOS

        public bool HayNuevaVersion()
        {
            bool retorno = HayVersionNueva();
            if (retorno) this.LlamarActualizadorManual();
            return retorno;
        }

        public void LlamarActualizadorManual()
        {
            // The updater is not started if refreshing it failed or left a copy whose size differs
            // from the server's. Unlike in ReiniciarAplicacion, an error from Process.Start is not
            // caught here.
            if (!VerificarNuevaVersionVFPROGUP()) return;
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Intento de Actualizacion de " + nombreArchivo + "...");
            string rutaEjecutable = Path.Combine(rutaLocal, "VFPROGUP.exe");
            if (File.Exists(rutaEjecutable))
            {
                // Each argument is quoted so that folders with spaces arrive as single arguments.
                string stringRuta = "\"" + rutaServidor + "\" \"" + rutaLocal + "\" \"" + nombreArchivo + "\"";
                // The Process object is disposed right away without waiting, and the started
                // program keeps running.
                Process.Start(rutaEjecutable, stringRuta)?.Dispose();
            }
        }

        public void ReiniciarAplicacion()
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Reiniciando " + nombreArchivo + "...");
            string rutaEjecutable = Path.Combine(rutaLocal, "VFPROGUP.exe");
            if (File.Exists(rutaEjecutable))
            {
                string stringRuta = "-iniciar \"" + rutaLocal + "\" \"" + nombreArchivo + "\"";
                try
                {
                    Process.Start(rutaEjecutable, stringRuta)?.Dispose();
                }
                catch (Exception Ex)
                {
                    ServiceLocator.ServicioLoggeo.LoggearError("Error al cargar el VFPROGUP.exe!", Ex);
                }
            }
        }
        #endregion

        #region METODOS PRIVADOS
        /// <summary>
        /// Returns true when there is nothing to copy: no server copy, or a local copy at least as
        /// new. Otherwise it copies over the local file and compares lengths, using new FileInfo
        /// objects because a FileInfo keeps the values it read before the copy.
        /// </summary>
        public bool VerificarNuevaVersionVFPROGUP()
        {
            FileInfo archActual = new FileInfo(Path.Combine(rutaServidor, "VFPROGUP.exe"));
            FileInfo archActualRed = new FileInfo(Path.Combine(rutaLocal, "VFPROGUP.exe"));
            if (archActual.Exists && !archActualRed.Exists)
            {
                try
                {
                    File.Copy(archActual.FullName, archActualRed.FullName, true);
                    archActual = new FileInfo(Path.Combine(rutaServidor, "VFPROGUP.exe"));
                    archActualRed = new FileInfo(Path.Combine(rutaLocal, "VFPROGUP.exe"));
                    if (archActual.Length != archActualRed.Length)
                    {
                        return false;
                    }
                }
                catch (Exception Ex)
                {
                    ServiceLocator.ServicioLoggeo.LoggearError("Fallo al copiar el nuevo Actualizador!", Ex);
                    return false;
                }
            }
            else if (archActual.Exists && archActualRed.Exists)
            {
                if (archActual.LastWriteTime.CompareTo(archActualRed.LastWriteTime) > 0)
                {
                    try
                    {
                        File.Copy(archActual.FullName, archActualRed.FullName, true);
                        archActual = new FileInfo(Path.Combine(rutaServidor, "VFPROGUP.exe"));
                        archActualRed = new FileInfo(Path.Combine(rutaLocal, "VFPROGUP.exe"));
                        if (archActual.Length != archActualRed.Length)
                        {
                            return false;
                        }
                    }
                    catch (Exception Ex)
                    {
                        ServiceLocator.ServicioLoggeo.LoggearError("Fallo al copiar el nuevo Actualizador!", Ex);
                        return false;
                    }
                }
            }
            return true;
        }

        private bool HayVersionNueva()
        {
            string archivoServidor = Path.Combine(rutaServidor, nombreArchivo);
            FileInfo archRed = new FileInfo(archivoServidor);
            if (archRed.Exists)
            {
                DateTime fecha = archOrigen.LastWriteTime;
                // Allows a five-minute margin: with the local file written at 10:00, a server copy
                // from 10:04 is not newer and one from 10:06 is.
                return fecha.AddMinutes(5).CompareTo(archRed.LastWriteTime) < 0;
            }
            return false;
        }
        #endregion
    }
}
