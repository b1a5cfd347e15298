/*
 * Holds FSUPDATE.INI in the Ambiente.RutaVELRALIX folder open with no sharing while downloads run,
 * so no other open of that file succeeds until CerrarArchivoCentinelaDescarga releases it.
 * ArchivoBloqueado records whether the lock is held, and a second create while it is held does
 * nothing.
 */
using System;
using System.IO;
using PrireBex.Infrastructure;

namespace PrireBex.Models
{
    public class ArchivoCentinelaInicioDescargas
    {
        private FileStream _archCentinela;
        public bool ArchivoBloqueado { get; set; }

        public string RutaArchivo{get;set;}

        public ArchivoCentinelaInicioDescargas()
        {
            RutaArchivo = Path.Combine(Infrastructure.Ambiente.RutaVELRALIX, "FSUPDATE.INI");
        }

        public void CrearArchivoCentinelaDescarga()
        {
            if (ArchivoBloqueado) return;

            Exception exc = null;
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Creando Archivo Centinela para aviso de descarga de archivos.");
            // Makes up to 50 tries 100 ms apart, about five seconds; if every try fails, the first
            // error is kept for the log.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    // OpenOrCreate leaves the file in place after closing, so only the open
                    // handle, not the file's existence, marks the lock.
                    _archCentinela = new FileStream(RutaArchivo, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    ArchivoBloqueado = true;
                }
                catch (Exception Ex)
                {
                    if (exc == null) exc = Ex;
                    // A short pause lets a passing hold by another process end.
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                break;
            }
            if (!ArchivoBloqueado)
            {
                string msErrCentinela = "El servicio de Actualizacion de VELRALIX no pudo generar el centinela para avisar la descarga de archivos!";
                ServiceLocator.ServicioLoggeo.LoggearError(msErrCentinela, exc);
            }
        }

        public void CerrarArchivoCentinelaDescarga()
        {
            try
            {
                if (_archCentinela != null)
                {
                    _archCentinela.Close();
                    _archCentinela.Dispose();
                }
            }
            catch (Exception) { }
            // The flag is cleared even if closing threw, so the next create will try again.
            ArchivoBloqueado = false;
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo Centinela para aviso de descarga, cerrado.");
        }
    }
}
