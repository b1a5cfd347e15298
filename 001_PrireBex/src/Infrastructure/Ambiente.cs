/*
 * Keeps process-wide environment state in static members: a settable clock, es-AR decimal text
 * conversion, paths to the executable, the H: drive target, the VELRALIX update folder and the
 * physical C: drive, plus lazily created HardwareInfo and Parametros instances. Most paths are
 * computed on first read and cached in the private fields. RutaVELRALIXServicio builds on
 * RutaVELRALIX, and Parametros builds on NombreCompletoServicio and FechaActual. Errors while
 * locating H: go straight to FSUPDATE.LOG beside the executable, and event-log writes swallow
 * their own exceptions.
 */
using System;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Globalization;

// Librerías propias
using DHAGeneral.Archivos;

// Librerías Microsoft
using Microsoft.VisualBasic.Devices;

namespace PrireBex.Infrastructure
{
    public static class Ambiente
    {
        private static HardwareInfo _hard = null;
        private static Parametros _param = null;
        private static string _rutaServicio = null;
        private static string _rutaVelralix = null;
        private static string _rutaLocalC = null;
        private static string _rutaVELRALIXServicio = null;
        /// <summary>
        /// DateTime.MinValue means no override, and FechaActual then reports DateTime.Now.
        /// </summary>
        private static DateTime _fechaActual = DateTime.MinValue;

        /// <summary>
        /// Setting a value freezes the clock at that value for every reader, including the schedule
        /// in Parametros; setting DateTime.MinValue again restores the live clock.
        /// </summary>
        public static DateTime FechaActual
        {
            get
            {
                if (_fechaActual.CompareTo(DateTime.MinValue) != 0)
                    return _fechaActual;
                else
                    return DateTime.Now;
            }
            set
            {
                _fechaActual = value;
            }
        }

        /// <summary>
        /// Formats with two fixed decimals and no group separators under es-AR, so 1234.5m becomes
        /// "1234,50"; the Replace then turns any '.' into ','.
        /// </summary>
        public static string DecimalToString(decimal Numero)
        {
            string Valor;

            NumberFormatInfo Formater = new CultureInfo("es-AR", false).NumberFormat;
  
            Valor = Numero.ToString("0.00", Formater);

            Valor = Valor.Replace('.', ',');

            return Valor;

        }

        /// <summary>
        /// Parses with es-AR rules, where '.' groups digits and ',' marks decimals, so "1.234,5"
        /// gives 1234.5; null, empty or unparsable text yields 0 because TryParse sets the out
        /// value to zero on failure.
        /// </summary>
        public static decimal StringToDecimal(string Texto)
        {
            decimal Resultado = 0;

            NumberFormatInfo Formater = new CultureInfo("es-AR", false).NumberFormat;

            decimal.TryParse(Texto, NumberStyles.Number, Formater, out Resultado);

            return Resultado;
        }

        /// <summary>
        /// Full path of the entry assembly's main module, cached after the first read; if the
        /// lookup throws, a fixed path is cached instead.
        /// </summary>
        public static string NombreCompletoServicio {
            get {
                if (_rutaServicio == null)
                {
                    try
                    {
                        _rutaServicio = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
                    }
                    catch (Exception ex)
                    {
                        _rutaServicio = @"C:\VISUALFS\UpdateService\PrireBex.exe";
                    }
                }
                return _rutaServicio;
            }
        }
        public static string RutaServicio
        {
            get
            {
                string Ruta = Path.GetDirectoryName(NombreCompletoServicio);
                return Ruta;
            }
        }
        public static string RutaVELRALIXServicio
        {
            get
            {
                if (_rutaVELRALIXServicio == null)
                {
                    // Path.Combine throws if RutaVELRALIX is still null; this is cached after the
                    // first success.
                    _rutaVELRALIXServicio = Path.Combine(Ambiente.RutaVELRALIX, "VISUALFS", "UpdateService");
                }
                // For example, a RutaVELRALIX of H:\ gives H:\VISUALFS\UpdateService.
                return _rutaVELRALIXServicio;
            }
        }
        /// <summary>
        /// Evaluated on every read. A .vshost host process counts as a server; otherwise sentinel
        /// files under JHA at the root of the executable's drive decide. SERVIDHA.JHA is checked
        /// first, so it wins when both files exist.
        /// </summary>
        public static bool EsServidor
        {
            get
            {
                bool EsUnCompilado = Process.GetCurrentProcess().ProcessName.ToLower().Contains(".vshost");

                if (EsUnCompilado)
                    return true;

                string Path = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
                // Substring(0, 3) keeps the drive root, so an executable on D:\ looks for
                // D:\JHA\SERVIDHA.JHA.
                string NombreArchCentinela = Path.Substring(0, 3) + "JHA\\SERVIDHA.JHA";

                if (File.Exists(NombreArchCentinela))  //Si existe el archivo entonces es punto
                    return false;

                Path = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
                NombreArchCentinela = Path.Substring(0, 3) + "JHA\\SERVIDOR.JHA";

                return File.Exists(NombreArchCentinela);  //Si existe el archivo entonces es servidor.
            }
        }
        /// <summary>
        /// Finds where drive H: really points: first its SUBST mapping, then, if that is empty or
        /// failed, whether any drive H exists at all, which gives H:\. When neither finds it, the
        /// getter returns null and the next read tries again; the loop in ChequeadorTransferencia
        /// waits for a non-null value.
        /// </summary>
        public static string RutaVELRALIX
        {
            get
            {
                if (_rutaVelralix == null)
                {
                    string Mapeo = "";
                    try
                    {
                        Mapeo = UnidadesSUBST.GetDriveMapping('H');
                    }
                    catch (Exception ex)
                    {
                        // A lookup error is written to FSUPDATE.LOG and then handled like an
                        // absent mapping.
                        RegistrarErrorDirecto("", ex);
                    }

                    if (Mapeo == "")
                    {
                        //Sino sabemos donde apunta la Unidad H tenemos que cazarla al vuelo !!!
                        foreach (DriveInfo Unidad in DriveInfo.GetDrives())
                        {
                            if (Char.ToUpper(Unidad.RootDirectory.FullName[0]) == 'H')
                            {
                                _rutaVelralix = @"H:\";
                                break;
                            }
                        }
                    }
                    else
                    {
                        _rutaVelralix = Mapeo;
                    }

                }
                return _rutaVelralix;
            }
        }
        /// <summary>
        /// If Windows is on C:, C:\ is cached; otherwise the first path that C: is mapped onto is
        /// cached. When no mapping comes back, C:\ is returned without caching, so the lookup runs
        /// again on the next read.
        /// </summary>
        public static string RutaDiscoC
        {
            get
            {
                if (_rutaLocalC == null)
                {
                    string RutaWindows = Environment.GetFolderPath(Environment.SpecialFolder.Windows).Substring(0, 3).ToUpper();
                    if (RutaWindows != @"C:\")
                    {
                        string[] RutasMapeadas = ObtenerInfoSO.ObtenerRutaRelativaSobreUnidadMapeada("C:");
                        if (RutasMapeadas != null && RutasMapeadas.Length > 0)
                        {
                            _rutaLocalC = RutasMapeadas[0];
                        }
                        else
                        {
                            return @"C:\";
                        }
                    }
                    else
                    {
                        _rutaLocalC = RutaWindows;
                    }
                }
                return _rutaLocalC;
            }
        }

        /// <summary>
        /// Created on first read and reused, so its memory figures date from that moment until
        /// Actualizar is called.
        /// </summary>
        public static HardwareInfo Hardware
        {
            get
            {
                if (_hard == null)
                {
                    _hard = new HardwareInfo();
                }

                return _hard;
            }
        }

        /// <summary>
        /// The first read constructs it, which reads the .ini beside the executable or creates it;
        /// later reads share that instance.
        /// </summary>
        public static Parametros Parametros
        {
            get
            {
                if (_param == null)
                {
                    _param = new Parametros();
                }

                return _param;
            }
        }

        /// <summary>
        /// Appends one timestamped line to FSUPDATE.LOG in the executable's folder without going
        /// through ServiceLocator; Detalle fills the parentheses.
        /// </summary>
        private static void RegistrarErrorDirecto(string Detalle, Exception Ex)
        {
            string Ruta = System.IO.Path.Combine(RutaServicio, "FSUPDATE.LOG");

            StreamWriter POut = new StreamWriter(Ruta, true);
            POut.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " | " + "Error al obtener la ruta fisica de H: (" + Detalle + ")" + Ex.Message);
            POut.Dispose();
        }

        /// <summary>
        /// CreateEventSource needs administrative rights; a failure here is swallowed, and the
        /// write methods below swallow their own failures too.
        /// </summary>
        public static void InicializarEventLog()
        {
            try
            {
                // Si el source no existe se lo crea
                if (!EventLog.SourceExists("VelralixServiceUpdate"))
                {
                    EventLog.CreateEventSource(
                        "VelralixServiceUpdate", "Application");
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Writes an Information entry under the VelralixServiceUpdate source and discards any
        /// exception, so logging never interrupts the caller.
        /// </summary>
        public static void EscribirEnEventLog(string Mensaje)
        {
            try
            {
                EventLog.WriteEntry("VelralixServiceUpdate", Mensaje);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Works the same way but writes the entry as an Error.
        /// </summary>
        public static void EscribirErrorEnEventLog(string Mensaje)
        {
            try
            {
                EventLog.WriteEntry("VelralixServiceUpdate", Mensaje, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {

            }
        }
        
    }
}
