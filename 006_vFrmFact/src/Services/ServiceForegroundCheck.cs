/*
 * Runs a background polling loop that, every MilisegundosEntreChequeos milliseconds, checks
 * whether the foreground window's title contains "VELRALIX". While it does, VelralixEnPrimerPlano
 * is raised on every pass; VelralixFueraDelPrimerPlano is raised once when that window leaves the
 * front. Every IntentosAntesActualizar + 1 passes, the loop also does housekeeping: it touches a
 * marker file and keeps LncDuo.UI running or restarts it. It then reopens missing startup
 * shortcuts, starts PrireBex.exe, exits if ServiceUpdate reports a newer build, and syncs
 * MANUAL.RAR locally. ForegroundWindow keeps the matched handle and process id in static fields
 * that TamanoDeLaVentana reads later. ServiceManejoPID tracks which process id has focus and reads
 * or writes an ArchivoCHICHE record for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using System.Windows;
using System.IO;
using DHAGeneral;
using DHAGeneral.Archivos;
using DHAGeneral.Archivos.ViewModel;
using DHAGeneral.Descompresor;
using vFrmFact.Model;

namespace vFrmFact.Services
{
    public delegate void VelralixEnPrimerPlanoDelegate(object sender, PrimerPlanoEventArgs e);
    public delegate void VelralixFueraDelPrimerPlanoDelegate(object sender, EventArgs e);

    /// <summary>
    /// Call ComenzarChequeoControl to start the loop, and Dispose or CancelarServicioUpdate to
    /// signal it to stop.
    /// </summary>
    public class ServiceForegroundCheck : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares one source; a second ComenzarChequeoControl replaces
        /// the source that any running loop polls on its next pass.
        /// </summary>
        static CancellationTokenSource Cancelar;
        Task TareaActualizacion;
        public int MilisegundosEntreChequeos { get; set; }
        public event VelralixEnPrimerPlanoDelegate VelralixEnPrimerPlano;
        public event VelralixFueraDelPrimerPlanoDelegate VelralixFueraDelPrimerPlano;
        ServiceUpdate Update;
        /// <summary>
        /// Starts true so that, if VELRALIX is not in front on the first pass,
        /// VelralixFueraDelPrimerPlano is still raised once.
        /// </summary>
        private bool EstaEnPrimerPlano = true;
        /// <summary>
        /// Countdown to the housekeeping pass: with IntentosAntesActualizar = 3 it goes 3→2→1→0
        /// over three passes, and housekeeping runs on the fourth, after which it is reset.
        /// </summary>
        int chequear;

        #region Eliminar IMED y REINICIAR #####################################
        /// <summary>
        /// The first three characters of both paths (the drive roots) are also used to build the
        /// PrireBex.exe paths.
        /// </summary>
        const string NomArchSer = @"H:\MAESTROS\MANUAL.RAR";
        const string NomArchLoc = @"C:\GARDAREN\MANUAL.RAR";        
        /// <summary>
        /// Time of the last forced LncDuo.UI restart; a new restart needs more than one minute
        /// since this value.
        /// </summary>
        private DateTime Elimino = DateTime.MinValue;
        /// <summary>
        /// Empty until a LncDuo.UI process is first seen; after that it is the path used to
        /// relaunch it when none is running.
        /// </summary>
        private string RutaImed = "";
        private bool VerificoRutaImed = false;
        #endregion              

        public ServiceForegroundCheck()
        {
            this.MilisegundosEntreChequeos = vFrmFact.Infrastructure.Ambiente.Parametros.MilisegundosEntreChequeos;
            Update = ServiceUpdate.getInstancia();
        }

        /// <summary>
        /// The token passed to the Task only matters before it starts; once running, the loop stops
        /// by polling Cancelar itself.
        /// </summary>
        public void ComenzarChequeoControl()
        {
            Cancelar = new CancellationTokenSource();

            TareaActualizacion = new Task(ControlaForeground, Cancelar.Token);

            TareaActualizacion.Start();
        }

        /// <summary>
        /// Only signals; the loop ends after finishing its current sleep and any housekeeping pass.
        /// </summary>
        public void CancelarServicioUpdate()
        {
            if (Cancelar != null)
            {
                Cancelar.Cancel();
            }
        }

        /// <summary>
        /// Any exception from the pass, including from the housekeeping helpers, is logged, the
        /// external updater is launched, and the whole process exits with code 1.
        /// </summary>
        private void ControlaForeground()
        {
            try
            {
                bool HayDepuracionIniciada = false;
                chequear = vFrmFact.Infrastructure.Ambiente.Parametros.IntentosAntesActualizar;

                while (!Cancelar.IsCancellationRequested)
                {
                    // While VELRALIX stays in front, subscribers get an event on every pass, at
                    // the polling rate, not only on the change.
                    if (ForegroundWindow.VelralixEnForeground())
                    {
                        EstaEnPrimerPlano = true;
                        // Relies on ForegroundWindow.Handle having just been set by
                        // VelralixEnForeground.
                        Rectangle Tamano = ForegroundWindow.TamanoDeLaVentana(this);

                        if (VelralixEnPrimerPlano != null)
                        {
                            // HayDepuracionIniciada holds the value from the last housekeeping
                            // pass and stays false until the first one.
                            VelralixEnPrimerPlano(this, new PrimerPlanoEventArgs(ForegroundWindow.PID, Tamano, HayDepuracionIniciada));
                        }
                    }
                    else if (EstaEnPrimerPlano)
                    {
                        EstaEnPrimerPlano = false;

                        if (VelralixFueraDelPrimerPlano != null)
                        {
                            VelralixFueraDelPrimerPlano(this, new EventArgs());
                        }
                    }

                    Thread.Sleep(MilisegundosEntreChequeos);

                    // The order matters: the new-version check exits the process before
                    // CopiarMAESTROSaGARDAREN, so the archive sync is skipped when an update is
                    // found.
                    if (chequear == 0)
                    {
                        this.vFrmFactActivo();
                        this.AnalizarSiHayQueReiniciarIMED();

                        this.AnalizarSiHayQueAbrirAccesosDirectosDelInicio();
                        HayDepuracionIniciada = Update.ExisteArchivoDepuracion();
                        chequear = vFrmFact.Infrastructure.Ambiente.Parametros.IntentosAntesActualizar;
                        
                        this.AnalizarSiAbreVELRALIXServiceUpdate();

                        if (Update.HayNuevaVersion())
                        {
                            // HayNuevaVersion has already started the updater when it returns
                            // true.
                            CancelarServicioUpdate();
                            Environment.Exit(1);
                        }

                        this.CopiarMAESTROSaGARDAREN();
                    }
                    else
                    {
                        chequear--;
                    }
                }

                if (TareaActualizacion != null && TareaActualizacion.Status != TaskStatus.Running)
                {
                    TareaActualizacion.Dispose();
                }
            }
            catch (Exception Ex)
            {
                Update.ServicioLoggeo.LoggearError(Ex);
                Update.LlamarActualizadorManual();
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Updates the last write time of C:\VISUALFS\vFrmFact\SI! on each housekeeping pass,
        /// creating it with the content "!" if missing, so its timestamp follows the loop.
        /// </summary>
        private void vFrmFactActivo()
        {
            FileInfo Archivo = new FileInfo(@"C:\VISUALFS\vFrmFact\SI!");

            if (Archivo.Exists)
            {
                File.SetLastWriteTime(Archivo.FullName, DateTime.Now);
            }
            else
            {
                File.WriteAllText(@"C:\VISUALFS\vFrmFact\SI!", "!");
            }
        }

        /// <summary>
        /// Detecta si abrio una interfaz de facturacion IMED, Y si el archivo 
        /// H:\RESTIMED.GARDAREN existe lo cierra y lo vuelve a iniciar inmediatamente.
        /// </summary>
        private void AnalizarSiHayQueReiniciarIMED()
        {
            Process[] Imed = Process.GetProcessesByName("LncDuo.UI");

            // The first branch records the path of the first running instance; the second restarts
            // from that path on every pass that finds none running.
            if (RutaImed.Length == 0)
            {
                if (Imed.Length > 0)
                {
                    // MainModule can throw for a process that cannot be inspected; this is not
                    // caught here and reaches the catch in ControlaForeground.
                    RutaImed = Imed[0].MainModule.FileName;
                }
            }
            else
            {
                if (Imed.Length == 0)
                {
                    try
                    {
                        Process.Start(RutaImed);
                    }
                    catch (Exception Ex)
                    {
                        // A failed relaunch is only logged and is tried again on the next
                        // housekeeping pass.
                        ServiceLoggeo.getInstancia().LoggearError("Error al volver a iniciar " + RutaImed, Ex);
                    }
                }
            }

            string ArchivoBandera = @"H:\RESTIMED.GARDAREN";

            // The presence of the flag file requests a restart; if no LncDuo.UI is running, the
            // flag is left in place until one appears.
            if (File.Exists(ArchivoBandera))
            {
                if (DateTime.Now.Subtract(Elimino).TotalMinutes > 1)
                {
                    Imed = Process.GetProcessesByName("LncDuo.UI");

                    if (Imed.Length > 0)
                    {
                        string RutaActual = Imed[0].MainModule.FileName;
                        // Only the first matching instance is killed and restarted from its own
                        // path, and the flag is deleted only after that succeeds.
                        Imed[0].Kill();
                        Process.Start(RutaActual);
                        ManejoArchivos.EliminarArchivo(ArchivoBandera, true);
                        Elimino = DateTime.Now;
                    }
                }
            }
        }

        private void AnalizarSiHayQueAbrirAccesosDirectosDelInicio()
        {
            // When this file exists, the EPSON, HASAR and COMANDA shortcuts are not reopened; the
            // other four still are.
            bool EsActualizacionAut = File.Exists(@"H:\PFISCAL\PFISFINL");

            #region Accesos directos de la carpeta de inicio ######################################
            string CarpetaInicio = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            bool ExisteESCLASER = File.Exists(Path.Combine(CarpetaInicio, "ESCLASER.PIF"));
            bool ExisteEPSON = File.Exists(Path.Combine(CarpetaInicio, "EPSON.PIF"));
            bool ExisteHASAR = File.Exists(Path.Combine(CarpetaInicio, "HASAR.PIF"));
            bool ExisteCOMANDA = File.Exists(Path.Combine(CarpetaInicio, "COMANDA.PIF"));
            bool ExisteBUSQUEDZ = File.Exists(Path.Combine(CarpetaInicio, "BUSQUEDZ.BAT.lnk"));
            bool ExisteXEILON = File.Exists(Path.Combine(CarpetaInicio, "XEILON-F.PIF"));
            bool ExisteFACTURAS = File.Exists(Path.Combine(CarpetaInicio, "FACTURAS.PIF"));
            #endregion

            // A program counts as open when some process has a main window title exactly equal to
            // its known title; since this runs every pass, a closed program is reopened.
            Process[] Procesos = Process.GetProcesses();
            bool AbrioEpsonYaEstaba = false;
            bool AbrioHasarYaEstaba = false;
            bool AbrioComandaYaEstaba = false;
            bool AbrioEsclaserYaEstaba = false;
            bool AbrioBusquedzYaEstaba = false;
            bool AbrioXeilonYaEstaba = false;
            bool AbrioFacturasYaEstaba = false;

            foreach (var Proceso in Procesos)
            {
                if (Proceso.MainWindowTitle == "ESCLASER") AbrioEsclaserYaEstaba = true;
                if (Proceso.MainWindowTitle == "IMPRESORA EPSON") AbrioEpsonYaEstaba = true;
                if (Proceso.MainWindowTitle == "HASAR") AbrioHasarYaEstaba = true;
                if (Proceso.MainWindowTitle == "COMANDA EPSON") AbrioComandaYaEstaba = true;
                if (Proceso.MainWindowTitle == "BUSQUEDZ.BAT") AbrioBusquedzYaEstaba = true;
                if (Proceso.MainWindowTitle == "XEILON-F") AbrioXeilonYaEstaba = true;
                if (Proceso.MainWindowTitle == "PROCESAR FACTURAS DROGUERIAS") AbrioFacturasYaEstaba = true;
            }

            // A shortcut is started only if its file exists in the Startup folder and no matching
            // window was found.
            if (ExisteESCLASER && !AbrioEsclaserYaEstaba)
            {
                this.IniciarAccesoDirecto(Path.Combine(CarpetaInicio, "ESCLASER.PIF"));
            }
            if (ExisteEPSON && !AbrioEpsonYaEstaba && !EsActualizacionAut)
            {
                this.IniciarAccesoDirecto(Path.Combine(CarpetaInicio, "EPSON.PIF"));
            }
            if (ExisteHASAR && !AbrioHasarYaEstaba && !EsActualizacionAut)
            {
                this.IniciarAccesoDirecto(Path.Combine(CarpetaInicio, "HASAR.PIF"));
            }
            if (ExisteCOMANDA && !AbrioComandaYaEstaba && !EsActualizacionAut)
            {
                this.IniciarAccesoDirecto(Path.Combine(CarpetaInicio, "COMANDA.PIF"));
            }
            if (ExisteBUSQUEDZ && !AbrioBusquedzYaEstaba)
            {
                this.IniciarAccesoDirecto(Path.Combine(CarpetaInicio, "BUSQUEDZ.BAT.lnk"));
            }
            if (ExisteXEILON && !AbrioXeilonYaEstaba)
            {
                // The lower-case extension still names the same file as the existence check,
                // because Windows paths are case-insensitive.
                this.IniciarAccesoDirecto(Path.Combine(CarpetaInicio, "XEILON-F.pif"));
            }
            if (ExisteFACTURAS && !AbrioFacturasYaEstaba)
            {
                this.IniciarAccesoDirecto(Path.Combine(CarpetaInicio, "FACTURAS.pif"));
            }
        }

        /// <summary>
        /// Logs first, then starts the shortcut with a minimized window.
        /// </summary>
        private void IniciarAccesoDirecto(string Ruta)
        {
            Update.ServicioLoggeo.LoggearInformacion("Iniciando el acceso directo: " + Ruta + "...");
            Process.Start(new ProcessStartInfo(Ruta)
                            {
                                WindowStyle = ProcessWindowStyle.Minimized
                            });
        }

        /// <summary>
        /// On a machine where EsServidor is true and EsVELRALIX is false, copies the UpdateService
        /// folder from H: to C: if the local PrireBex.exe is missing, and adds a firewall
        /// exception. Then it starts PrireBex.exe if no process of that name is running.
        /// </summary>
        private void AnalizarSiAbreVELRALIXServiceUpdate()
        {
            // Substring(0, 3) takes the drive root, so the paths become H:\VISUALFS\... and
            // C:\VISUALFS\....
            FileInfo Ser = new FileInfo(NomArchSer.Substring(0, 3) + @"VISUALFS\UpdateService\PrireBex.exe");
            FileInfo Loc = new FileInfo(NomArchLoc.Substring(0, 3) + @"VISUALFS\UpdateService\PrireBex.exe");

            if (!Loc.Exists &&
                Ser.Exists &&
                vFrmFact.Infrastructure.Ambiente.EsServidor &&
                !vFrmFact.Infrastructure.Ambiente.EsVELRALIX)
            {
                ManejoArchivos.CopiarCarpeta(Ser.Directory, Loc.Directory, true);

                // A new FileInfo is needed because FileInfo caches its existence state, so the old
                // Loc would still report the file as missing.
                Loc = new FileInfo(NomArchLoc.Substring(0, 3) + @"VISUALFS\UpdateService\PrireBex.exe");
                if (Loc.Exists)
                {
                    Process.Start("netsh", "firewall add allowedprogram C:\\VISUALFS\\UpdateService\\PrireBex.exe \"PrireBex\" ENABLE");
                }
            }

            if (Loc.Exists)
            {
                // Matches by the file name without extension, PrireBex.
                Process[] ProcUpdate = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Loc.Name));
                if (ProcUpdate.Length == 0)
                {
                    Process.Start(Loc.FullName);
                }
            }
        }

        /// <summary>
        /// Copies the server MANUAL.RAR to C:\GARDAREN and extracts it there when the archive
        /// passes TestearArchivo. This happens when the local copy is missing or the server copy is
        /// more than one minute newer.
        /// </summary>
        private void CopiarMAESTROSaGARDAREN()
        {
            FileInfo MAESTROS = new FileInfo(NomArchSer);
            FileInfo MAESTROSLocal = new FileInfo(NomArchLoc);

            if (!MAESTROS.Exists)
            {
                return;
            }

            // Example: a local copy at 10:03 gives 10:04; a server copy at 10:05 is later and is
            // copied, but one at 10:03:30 is not.
            if (!MAESTROSLocal.Exists || MAESTROS.LastWriteTime.CompareTo(MAESTROSLocal.LastWriteTime.AddMinutes(1)) > 0)
            {
                try
                {
                    ManejoArchivos.CopiarArchivo(NomArchSer, NomArchLoc, false);

                    Compresor comp = new Compresor(NomArchLoc);

                    if (comp.TestearArchivo())
                    {
                        comp.ExtraerArchivos(@"C:\GARDAREN", true);
                    }
                }
                catch (Exception Ex)
                {
                    ServiceLoggeo.getInstancia().LoggearError("Error al copiar el MANUAL.RAR al C:\\GARDAREN!", Ex);
                    // Deleting the local copy after a failure makes the next pass see it missing
                    // and try again.
                    ManejoArchivos.EliminarArchivo(NomArchLoc, true);
                }
            }
        }

        /// <summary>
        /// Signals cancellation only; it does not wait for the task to finish.
        /// </summary>
        protected virtual void Dispose(bool Dispose)
        {
            CancelarServicioUpdate();
        }
        public void Dispose()
        {
            this.Dispose(true);
        }
    }

    /// <summary>
    /// Handle and PID are static and persist between calls, so the process lookup is skipped while
    /// the same window stays in front.
    /// </summary>
    static class ForegroundWindow
    {
        public static int Handle;
        public static int PID;

        /// <summary>
        /// Returns true only when the foreground title contains VELRALIX and a process named ntvdm
        /// can be tied to that window; errors are logged and return false.
        /// </summary>
        public static bool VelralixEnForeground()
        {
            try
            {
                // Titles longer than the 256-character buffer are truncated before the Contains
                // check.
                StringBuilder Clase = new StringBuilder(256);
                string Titulo = "";

                System.IntPtr HandleActivo = NativeMethods.GetForegroundWindow();
                int HandleActivoEntero = HandleActivo.ToInt32();

                if (NativeMethods.GetWindowText(new IntPtr(HandleActivoEntero), Clase, 256) > 0)
                {
                    Titulo = Clase.ToString();
                }

                bool activa = Titulo.Contains("VELRALIX");
                if (activa)
                {
                    // The owner is looked up again only when the foreground handle changed or no
                    // PID is cached.
                    if (Handle != HandleActivoEntero || PID == 0)
                    {
                        PID = 0;
                        NativeMethods.GetWindowThreadProcessId(HandleActivo, out PID);

                        Process prc = null;

                        try
                        {
                            prc = Process.GetProcessById(PID);

                            // Only an owner process named ntvdm is accepted; any other owner, or a
                            // lookup failure, resets PID to 0.
                            if (prc.ProcessName != "ntvdm")
                            {
                                PID = 0;
                            }
                        }
                        catch (Exception)
                        {
                            PID = 0;
                        }

                        // Fallback: any ntvdm process whose main window handle equals the
                        // foreground handle supplies the PID; if several match, the last one wins.
                        if (PID == 0)
                        {
                            Process[] DOSBox = Process.GetProcessesByName("ntvdm");
                            foreach (var proc in DOSBox)
                            {
                                if (proc.MainWindowHandle.ToInt32() == HandleActivoEntero)
                                {
                                    PID = proc.Id;
                                }
                            }
                        }
                    }
                    // Handle is stored only when a PID was found; otherwise PID stays 0 so the
                    // next call searches again.
                    if (PID > 0)
                    {
                        Handle = HandleActivoEntero;
                    }
                    else
                    {
                        activa = false;
                    }
                }

                return activa;
            }
            catch (Exception Ex)
            {
                ServiceUpdate.getInstancia().ServicioLoggeo.LoggearError(Ex);
                return false;
            }
        }

        /// <summary>
        /// Estimates the client area's screen position from the window and client rectangles of the
        /// stored Handle. It assumes the left, right and bottom borders share the horizontal border
        /// width and treats the rest of the height difference as the caption. It returns an empty
        /// rectangle if either call fails; objeto only serves as the HandleRef owner.
        /// </summary>
        public static Rectangle TamanoDeLaVentana(object objeto)
        {
            Rectangle Retorno = new Rectangle();
            NativeMethods.RECT rVentana;

            if (NativeMethods.GetWindowRect(new System.Runtime.InteropServices.HandleRef(objeto, new IntPtr(Handle)), out rVentana))
            {
                NativeMethods.RECT rCliente;

                if (NativeMethods.GetClientRect(new System.Runtime.InteropServices.HandleRef(objeto, new IntPtr(Handle)), out rCliente))
                {
                    // A negative Top is clamped to 0 before both the offset and the window height
                    // are computed.
                    if (rVentana.Top < 0)
                    {
                        rVentana.Top = 0;
                    }

                    // Example: with Left 100, Right 708 and a client width of 600, the borders
                    // total 8, so X = 100 + 4 = 104. With Top 50, Bottom 480 and a client height
                    // of 400, Y = 50 + (430 − 400 − 4) − 2 = 74.
                    Retorno.X = rVentana.Left + ((rVentana.Right - rVentana.Left) - (rCliente.Right - rCliente.Left)) / 2;
                    Retorno.Y = rVentana.Top + ((rVentana.Bottom - rVentana.Top) - (rCliente.Bottom - rCliente.Top) -
                        ((rVentana.Right - rVentana.Left) - (rCliente.Right - rCliente.Left)) / 2) - 2;
                    Retorno.Width = rCliente.Right - rCliente.Left;
                    Retorno.Height = rCliente.Bottom - rCliente.Top;
                    return Retorno;
                }
                else
                {
                    return new Rectangle(0, 0, 0, 0);
                }
            }
            else
            {
                return new Rectangle(0, 0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Keeps one PIDVelralix per process id seen, ordered by id, and the id that currently has
    /// focus; PIDActual is 0 when none has.
    /// </summary>
    class ServiceManejoPID
    {
        public int PIDActual { get; private set; }
        private ArchivoCHICHE ArchCHICHE;
        private SortedList<int, PIDVelralix> PIDs;

        public string Memoria { get; private set; }
        public string Grabo { get; private set; }

        /// <summary>
        /// A failure to open the file here is ignored; LeerArchCHICHE opens it later if needed.
        /// </summary>
        public ServiceManejoPID(ArchivoCHICHE ArchCHICHE)
        {
            this.ArchCHICHE = ArchCHICHE;
            PIDs = new SortedList<int, PIDVelralix>();

            try
            {
                if (ArchCHICHE.ExisteArchivo())
                {
                    ArchCHICHE.AbrirArchivo();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unknown ids are ignored, so PIDActual changes only for a registered id.
        /// </summary>
        public void PerdioFocoPID(int PID)
        {
            PIDVelralix Pid;

            if (PIDs.TryGetValue(PID, out Pid))
            {
                Pid.EsPIDActual = false;
                PIDActual = 0;
            }
        }

        /// <summary>
        /// A new id is only registered. A known id that regains focus gets its saved UltimoCHICHE
        /// written back to the file before PIDActual is set.
        /// </summary>
        public void TieneFocoPID(int PID)
        {
            PIDVelralix Pid;

            if (PIDs.TryGetValue(PID, out Pid))
            {
                Pid.EsPIDActual = true;
                this.GrabarArchCHICHE(Pid);
            }
            else
            {
                PIDs.Add(PID, new PIDVelralix() { EsPIDActual = true });
            }

            PIDActual = PID;
        }

        /// <summary>
        /// Returns false when PIDActual is not registered, including 0. Otherwise Memoria receives
        /// the PID's last stored value even when this read fails.
        /// </summary>
        public bool LeerCHICHE()
        {
            PIDVelralix Pid;

            if (PIDs.TryGetValue(PIDActual, out Pid))
            {
                bool Leyo = this.LeerArchCHICHE();

                if (Leyo)
                {
                    Pid.UltimoCHICHE = ArchCHICHE.RegAnterior;
                }

                Memoria = Pid.UltimoCHICHE;

                return Leyo;
            }

            return false;
        }

        /// <summary>
        /// Opens the file lazily. On an exception it closes the file, so the next call opens it
        /// again.
        /// </summary>
        private bool LeerArchCHICHE()
        {
            bool Leyo = false;

            try
            {
                if (!ArchCHICHE.ArchivoAbierto() && ArchCHICHE.ExisteArchivo())
                {
                    ArchCHICHE.AbrirArchivo();
                }

                if (ArchCHICHE.ArchivoAbierto())
                {
                    Leyo = ArchCHICHE.LeerRegistro();
                }
            }
            catch (Exception Ex)
            {
                ArchCHICHE.CerrarArchivo();
                ServiceLoggeo.getInstancia().LoggearError(Ex);
            }

            return Leyo;
        }

        /// <summary>
        /// Closes the read handle, reopens the file for writing and writes the PID's UltimoCHICHE,
        /// or "??" if the file does not exist. The finally block always reopens it for reading and
        /// ignores errors there. The local Grabo is the result; this.Grabo is the status text with
        /// a timestamp.
        /// </summary>
        private bool GrabarArchCHICHE(PIDVelralix PID)
        {
            bool Grabo = false;

            try
            {
                try
                {
                    if (ArchCHICHE.ExisteArchivo())
                    {
                        ArchCHICHE.CerrarArchivo();
                        this.Memoria = PID.UltimoCHICHE;
                        ArchCHICHE.AbrirArchivoParaEscritura();
                        ArchCHICHE.ColocarMemoria(PID.UltimoCHICHE);
                        ArchCHICHE.GrabarRegistro();
                    }
                    else
                    {
                        ArchCHICHE.AbrirArchivoParaEscritura();
                        ArchCHICHE.ColocarMemoria("??");
                        ArchCHICHE.GrabarRegistro();
                    }

                    ArchCHICHE.LeerDeTodosModos = true;
                    Grabo = true;
                    this.Grabo = "Grabo el registro! - " + DateTime.Now.ToString("HH:mm:ss");
                }
                catch (Exception Ex)
                {
                    ServiceLoggeo.getInstancia().LoggearError(Ex);
                    this.Grabo = Ex.Message + PID.UltimoCHICHE + " - " + DateTime.Now.ToString("HH:mm:ss");
                }
            }
            finally
            {
                try
                {
                    ArchCHICHE.CerrarArchivo();
                    ArchCHICHE.AbrirArchivo();
                }
                catch (Exception)
                {
                }
            }

            return Grabo;
        }
    }
}
