/*
 * Runs the service's check loop on a background task and blocks the starting thread until the loop
 * ends. The loop first takes an exclusive lock on a sentinel file in the VELRALIX folder to show
 * that the service is alive. It then waits for the start hour set in Parametros and repeats
 * rounds: stop if a new version exists, process new FTP text files, download offers, then sleep.
 * Every sleep is an IMonitor wait on _SiestaLock, so CancelarChequeo, which cancels the token and
 * pulses that lock, wakes the loop and ends it.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Threading;

using PrireBex.Infrastructure;
using PrireBex.Infrastructure.Threading;
using PrireBex.Descargas;
using PrireBex.Descargas.Drogdsud;


namespace PrireBex.Services
{
    public class ChequeadorTransferencia
    {
        /// <summary>
        /// Overwritten with the path under RutaVELRALIX on each attempt to take the sentinel.
        /// </summary>
        public static string ArchCentinelaServicioVivo = @"C:\VELRALIX\FSUPDATE.JHA";

        #region - Variables Miembro (Privados)
        /// <summary>
        /// Held open with FileShare.None while the service is active; this lock marks the service
        /// as alive, and closing the stream releases the file.
        /// </summary>
        private FileStream _ArchCentinela;
        private CancellationTokenSource _TokenCancel;
        
        private IMonitor _Monitor;
        private ChequeoFTP _ChequeoFTP;
        private ITaskFactory _CreadorTarea;
        private Task _TareaChequeo;

        /// <summary>
        /// The loop holds this lock for its whole run and gives it up only inside Monitor waits,
        /// which is when CancelarChequeo can take it to pulse.
        /// </summary>
        private object _SiestaLock = new object();
        #endregion


        #region - Propiedades
        public Task TareaChequeo
        {
            get { return _TareaChequeo; }
        }

        /// <summary>
        /// True only while the sentinel file is locked.
        /// </summary>
        public bool ServicioActivo { get; set; }
        public string UltimaActualizacion { get; private set; }

        #endregion


        #region - Constructores
        public ChequeadorTransferencia(ITaskFactory CreadorTarea, IMonitor Monitor, ChequeoFTP ChequeoFTP)
        {
            this._CreadorTarea = CreadorTarea;
            this._ChequeoFTP = ChequeoFTP;
            this._Monitor = Monitor;
        }
        #endregion

        #region - Métodos Miembro (Públicos)
        /// <summary>
        /// Starts a new loop only when none exists or the previous one is not Running, then blocks
        /// until the loop ends. Exceptions from the task, cancellation included, are only logged.
        /// CanceloProceso is cleared first so that a cancel from an earlier run does not stop FTP
        /// work in this one.
        /// </summary>
        public void ComenzarChequeo()
        {
            if ((this._TareaChequeo == null || this._TareaChequeo.Status != TaskStatus.Running))
            {
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Comenzando chequeos...");
                if (this._TareaChequeo != null)
                {
                    ServiceLocator.ServicioLoggeo.LoggearInformacion("Estado de la Tarea anterior: " + this._TareaChequeo.Status);
                }

                _ChequeoFTP.CanceloProceso = false;
                this._TokenCancel = new CancellationTokenSource();
                this._TareaChequeo = _CreadorTarea.CrearNuevaTarea(pChequeadorTransferencia, this._TokenCancel);
                try
                {
                    this._TareaChequeo.Wait();
                }
                catch (Exception ex)
                {
                    ServiceLocator.ServicioLoggeo.LoggearError(ex);
                }

            }
            else
            {
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Se detectó otra instancia 'Chequeo' corriendo!");
            }
        }

        /// <summary>
        /// The sentinel is closed first, so the file is free even before the loop wakes. Called
        /// from another thread, the lock below waits until the loop is inside a wait. Called from
        /// the loop's own thread, Monitor locks are reentrant, so the call goes straight through
        /// and the cancelled token ends the loop at its next check.
        /// </summary>
        public void CancelarChequeo()
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Cancelando Chequeo...");
            CerrarArchivoCentinelaServicioActivo();

            // A round holds the lock while it waits for FSUPDATE.FIN; this flag, set before the
            // lock, is what ends that wait.
            _ChequeoFTP.CanceloProceso = true;

            lock (this._SiestaLock)
            {
                if (this._TokenCancel != null)
                {
                    this._TokenCancel.Cancel();
                }

                _Monitor.Pulse(_SiestaLock);
            }
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Chequeo cancelado.");
        }

        public bool EstaChequeando
        {
            get {
                return _TareaChequeo != null && _TareaChequeo.Status == TaskStatus.Running;
            }
        }

        #endregion

        #region - Métodos Miembro (Privados / Protegidos)
        private void pChequeadorTransferencia()
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Entro al Chequeador de Archivos...");
            
            lock(this._SiestaLock)
            {
                do
                {
                    // Retries every 3 s until the sentinel is locked or a cancel arrives; while
                    // RutaVELRALIX is null, each pass only waits.
                    if (!this.ServicioActivo && Ambiente.RutaVELRALIX != null)
                    {
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Ruta VELRALIX: " + Ambiente.RutaVELRALIX);

                        CrearArchivoCentinelaServicioActivo();
                        if (this.ServicioActivo)
                            break;
                    }
                    _Monitor.Wait(_SiestaLock, 3000);
                } while (!this._TokenCancel.IsCancellationRequested);
                

                // With true, this waits only when the current time is before the start hour;
                // otherwise it returns 0 and the first check runs at once. A cancel that came in
                // the loop above skips the wait, and one that comes during it ends the loop below
                // before any check.
                int milisegundosASiestar = MilisegundosAntesDeChequear(true);
                if (!this._TokenCancel.IsCancellationRequested)
                    _Monitor.Wait(_SiestaLock, milisegundosASiestar);
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Entró al Chequeador de Archivos...");


                while (!this._TokenCancel.IsCancellationRequested)
                {
                    // Checked before each round; a new version cancels the loop and leaves it.
                    if (HayNuevaVersion())
                        break;

                    try
                    {
                        if (_ChequeoFTP.HayNuevoArchivosTXTParaActualizar())
                        {
                            _ChequeoFTP.ProcesarArchivosFTP();
                            _ChequeoFTP.GuardarTabla();
                        }
                        // Offers are downloaded every round, whether or not new FTP files were
                        // processed; an error in either step is logged and the loop goes on.
                        new OfertasDrogdsud().DescargarOfertas(new ArchivoCLAVESDR().DrogueriaDelSud);
                    }
                    catch (Exception ex)
                    {
                        ServiceLocator.ServicioLoggeo.LoggearError(ex);
                    }

                    milisegundosASiestar = MilisegundosAntesDeChequear(false);
                    _Monitor.Wait(_SiestaLock, milisegundosASiestar);

                    // A sleep over 4 hours (14,400,000 ms) can only come from waiting for the next
                    // day's start hour, so after that the process restarts instead of carrying on;
                    // a cancel that woke it early stops it instead.
                    if (milisegundosASiestar > (1000 * 60 * 60 * 4) && !this._TokenCancel.IsCancellationRequested)
                    {
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Se desperto de una larga siesta, reiniciando actualizador...");
                        this.ReiniciarAplicacion();
                        break;
                    }
                }

                ServiceLocator.ServicioLoggeo.LoggearInformacion("Salió del Chequeador de Archivos...");
            }
        }
        /// <summary>
        /// Before the start hour, returns the time left until it, less 3 minutes when the start is
        /// 08:00 and more than 2 h away: at 05:00 that is 10,800,000 − 180,000 = 10,620,000 ms,
        /// while at 06:00 the full 7,200,000 is kept. Otherwise it returns 0 if
        /// SoloDormirSiEsTemprano is true, or the configured interval if not. Reading
        /// HoraComienzaActualizacion can roll the window to the next day, so at 23:00 with
        /// 08:00–22:00 this gives 32,400,000 − 180,000 = 32,220,000 ms.
        /// </summary>
        private int MilisegundosAntesDeChequear(bool SoloDormirSiEsTemprano)
        {
            int Milisegundos = (SoloDormirSiEsTemprano ? 0: Ambiente.Parametros.MilisegundosEntreChequeos);
            DateTime Ahora = Ambiente.FechaActual;
            if (Ahora.CompareTo(Ambiente.Parametros.HoraComienzaActualizacion) < 0)
            {
                DateTime Fecha = Ambiente.Parametros.HoraComienzaActualizacion;
                TimeSpan Diferencia = Fecha.Subtract(Ambiente.FechaActual);
                Milisegundos = Convert.ToInt32(Diferencia.TotalMilliseconds);

                //Para que al iniciar la PC no haya una conjetion entre servidor e inicio de la base:
                if (Ambiente.Parametros.HoraComienzaActualizacion.Hour == 8 && Milisegundos > (1000 * 60 * 60 * 2))
                {
                    Milisegundos -= (1000 * 60 * 3); // bajo 3 minutos
                }
            }
            // A zero result is not logged; the log entry shows the span as dd.hh:mm:ss and the
            // wake-up time.
            if (Milisegundos > 0)
            {
                ServiceLocator.ServicioLoggeo.LoggearInformacion("Durmiendo por: " +
                                                                 TimeSpan.FromMilliseconds(Milisegundos).ToString(@"dd\.hh\:mm\:ss") + ", (Despierta: " +
                                                                 Ambiente.FechaActual.AddMilliseconds(Milisegundos).ToString() + ").");
            }
            return Milisegundos;
        }

        /// <summary>
        /// Loads the FTP file info first, and if that throws, no lock is attempted. Then up to 50
        /// back-to-back attempts open the sentinel with FileShare.None, creating it if absent, and
        /// the first success marks the service active. If all attempts fail, only the last error is
        /// logged, and the caller retries after 3 s.
        /// </summary>
        private void CrearArchivoCentinelaServicioActivo()
        {
            ServiceLocator.ServicioLoggeo.LoggearInformacion("Bloqueando Archivo Centinela Servicio para avisar Servicio Activo.");
            Exception Error = null;
            this.ServicioActivo = false;

            ArchCentinelaServicioVivo = Ambiente.RutaVELRALIX + "\\FSUPDATE.JHA";
            try
            {
                ServiceLocator.DatosArchivosFTP.CargarInfo();
            }
            catch (Exception ex)
            {
                Error = ex;
                this.ServicioActivo = false;
            }

            if (Error == null)
            {
                for (int i = 0; i < 50; i++)
                {
                    try {
                        _ArchCentinela = new FileStream(ArchCentinelaServicioVivo, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                        this.ServicioActivo = true;
                    }
                    catch(Exception ex)
                    {
                        Error = ex;
                        continue;
                    }
                    break;
                }
            }

            if (!this.ServicioActivo)
            {
                string Mensaje = "El servicio de Actualizacion de VELRALIX no pudo iniciar! No pudo bloquear el archivo: " +
                                 ArchCentinelaServicioVivo;
                ServiceLocator.ServicioLoggeo.LoggearError(Mensaje, Error);
            }
        }
        /// <summary>
        /// Dispose errors are ignored, and ServicioActivo becomes false either way.
        /// </summary>
        private void CerrarArchivoCentinelaServicioActivo()
        {
            try
            {
                if (this._ArchCentinela != null)
                    this._ArchCentinela.Dispose();
            }
            catch (Exception)
            {
            }
            this.ServicioActivo = false;

            ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo Centinela Servicio cerrado.");
        }

        
        /// <summary>
        /// CancelarChequeo runs here on the loop's own thread while it holds _SiestaLock.
        /// </summary>
        private bool HayNuevaVersion()
        {
            if (ServiceLocator.ServicioUpdate.HayNuevaVersion())
            {
                this.CancelarChequeo();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Usar solo si hay una nueva versión del ejecutable o lo del registro del Loggeo se llena
        /// </summary>
        private void ReiniciarAplicacion()
        {
            // Clears the log and asks the update service to restart before cancelling; the caller
            // then leaves the round loop with break.
            ServiceLocator.ServicioLoggeo.LimpiarRegistro();
            ServiceLocator.ServicioUpdate.ReiniciarAplicacion();
            this.CancelarChequeo();
        }
        #endregion
    }
}
