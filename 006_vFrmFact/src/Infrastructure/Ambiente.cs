/*
 * Gathers the application's environment: es-AR number conversions, machine memory and graphics
 * capability, marker files under the drive root, and settings kept in an .ini file next to the
 * executable. Ambiente is the static entry point, creating one HardwareInfo and one Parametros on
 * first access and reusing them. HardwareInfo's acceleration check reads Ambiente.Parametros, so a
 * forced interface setting in the .ini overrides what the graphics card reports. Parametros loads
 * the .ini in its constructor and writes a defaults file when the existing one is missing, too
 * small or unreadable.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Runtime;
using System.Windows.Media;
using System.IO;
using vFrmFact.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace vFrmFact.Infrastructure
{
    public static class Ambiente
    {
        private static HardwareInfo _hard;
        private static Parametros _param;

        /// <summary>
        /// Formats with exactly two decimals in es-AR, which already uses a comma, and with no
        /// thousands grouping: 1234.5m gives "1234,50" and 3m gives "3,00".
        /// </summary>
        public static string DecimalToString(Decimal Numero)
        {
            return Numero.ToString("0.00", new CultureInfo("es-AR", false)).Replace('.',',');
        }
        /// <summary>
        /// Parses es-AR text, where the period groups thousands and the comma marks decimals, so
        /// "1.234,50" gives 1234.50. Text that fails to parse, null included, gives 0 instead of an
        /// exception.
        /// </summary>
        public static decimal StringToDecimal(string Texto)
        {
            decimal Valor = 0;
            decimal.TryParse(Texto, NumberStyles.Number, new CultureInfo("es-AR", false),
                out Valor);
            return Valor;
        }

        /// <summary>
        /// Created on first read and reused afterwards, so its memory figures stay as first read
        /// unless Actualizar is called.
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
        /// Each read rebuilds the path and checks the disk again, and EsVELRALIX does the same with
        /// a different marker file; nothing is cached.
        /// </summary>
        public static bool EsServidor
        {
            get
            {
                string Ruta = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
                // The first three characters of the executable's path, a drive root such as C:\ on
                // a local path, prefix the JHA folder; only the existence of the marker file
                // decides the result.
                string Archivo = Ruta.Substring(0, 3) + "JHA\\SERVIDOR.JHA";
                return File.Exists(Archivo);
            }
        }
        public static bool EsVELRALIX
        {
            get
            {
                string Ruta = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
                string Archivo = Ruta.Substring(0, 3) + "JHA\\SERVIDHA.JHA";
                return File.Exists(Archivo);
            }
        }
    }
    public class HardwareInfo
    {
        /// <summary>
        /// The default of this read-only attached property is computed once, when the type is first
        /// initialized, so a later change in the settings does not alter what readers of the
        /// property see. Only the key can set it, and the key stays private.
        /// </summary>
        private static readonly DependencyPropertyKey TieneAceleracionHardwarePropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("TieneAceleracionHardware", typeof(bool),
            typeof(HardwareInfo), new FrameworkPropertyMetadata(TieneAceleracionHardwareStatic()));
        public static readonly DependencyProperty TieneAceleracionHardwareProperty =
            TieneAceleracionHardwarePropertyKey.DependencyProperty;

        private Microsoft.VisualBasic.Devices.ComputerInfo pcInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();

        public HardwareInfo()
        {
            Actualizar();
        }

        public void Actualizar()
        {
            // Byte counts divided by 1048576 (1024 × 1024) give whole mebibytes, truncated:
            // 8589934592 bytes gives 8192.
            this.MemoriaRamFisica = (int)(pcInfo.TotalPhysicalMemory / 1048576);
            this.MemoriaRamFisicaLibre = (int)(pcInfo.AvailablePhysicalMemory / 1048576);
        }

        public static bool GetTieneAceleracionHardware(DependencyObject d)
        {
            return (bool)d.GetValue(TieneAceleracionHardwareProperty);
        }
        public static bool TieneAceleracionHardwareStatic()
        {
            return Ambiente.Hardware.TieneAceleracionHardware;
        }
        /// <summary>
        /// FuerzaInterfase from the .ini wins: Basica forces false and Completa forces true, while
        /// any other value falls through to the hardware check.
        /// </summary>
        public bool TieneAceleracionHardware
        {
            get
            {
                if (Ambiente.Parametros.FuerzaInterfase == Parametros.TipoInterfase.Basica)
                {
                    return false;
                }
                else if (Ambiente.Parametros.FuerzaInterfase == Parametros.TipoInterfase.Completa)
                {
                    return true;
                }
                else
                {
                    // RenderCapability.Tier keeps the rendering tier in its high word. Shifting by
                    // 16 extracts it, so only tier 2, full hardware acceleration, passes the
                    // greater-than-1 test.
                    return (RenderCapability.Tier >> 16) > 1;
                }
            }
        }
        public int MemoriaRamFisica { get; private set; }
        public int MemoriaRamFisicaLibre { get; private set; }
        public bool MemoriaFisicaInsuficiente
        {
            get
            {
                // Flags a machine with under 200 MB installed or under 15 MB free, using the
                // figures from the last Actualizar.
                return MemoriaRamFisica < 200 || MemoriaRamFisicaLibre < 15;
            }
        }
    }

    public class Parametros
    {
        public enum TipoInterfase 
        { 
            Ninguna, Basica, Completa
        }

        string rutaConf;
        string nombreConf;
        public TipoInterfase FuerzaInterfase { get; private set; }
        public int MilisegundosEntreChequeos { get; private set; }
        public int IntentosAntesActualizar { get; private set; }
        public bool VisualizaCambios { get; private set; }
        public Parametros()
        {
            string Ruta = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
            string RutaSinNombre = Path.GetDirectoryName(Ruta);
            // The .ini takes the executable's name, so Fact.exe reads Fact.ini in its own folder.
            nombreConf = Path.GetFileNameWithoutExtension(Ruta) + ".ini";
            rutaConf = Path.Combine(RutaSinNombre, nombreConf);

            LeerArchivo();
        }
        private void LeerArchivo()
        {            
            FileInfo Info = new FileInfo(rutaConf);

            // A file of 100 bytes or less counts as absent and is overwritten with defaults. The
            // defaults file comes to 108 bytes with CRLF line ends, so the next start reads it
            // back.
            if ((Info.Exists) && (Info.Length > 100))
            {
                LeerParametrosArchivo();
            }
            else
            {
                InicializarParametros();
            }
        }
        private void LeerParametrosArchivo()
        {
            FileStream oFS = null;
            StreamReader oSR = null;

            try
            {
                oFS = new FileStream(rutaConf, FileMode.Open, FileAccess.Read);
                // Code page 437 is used for both reading and writing, so the two sides agree on
                // the encoding.
                oSR = new StreamReader(oFS, Encoding.GetEncoding(437));
                string Linea;
                // Each line is matched by substring and the key text is removed, so whatever
                // remains must parse as the value. Keys the file never mentions keep their type
                // defaults (0, false, Ninguna), not the values InicializarParametros writes.
                while ((Linea = oSR.ReadLine()) != null)
                {
                    if (Linea.Contains("MilisegundosEntreChequeos="))
                    {
                        MilisegundosEntreChequeos = int.Parse(Linea.Replace("MilisegundosEntreChequeos=", ""));
                    }
                    else if (Linea.Contains("IntentosAntesActualizar="))
                    {
                        IntentosAntesActualizar = int.Parse(Linea.Replace("IntentosAntesActualizar=", ""));
                    }
                    else if (Linea.Contains("VisualizaCambios="))
                    {
                        VisualizaCambios = bool.Parse(Linea.Replace("VisualizaCambios=", ""));
                    }
                    else if (Linea.Contains("FuerzaInterfase="))
                    {
                        // Case is ignored, so "completa" parses as Completa; a name outside the
                        // enum throws and lands in the catch.
                        FuerzaInterfase = (TipoInterfase)Enum.Parse(typeof(TipoInterfase), Linea.Replace("FuerzaInterfase=", ""), true);
                    }
                }
            }
            catch (Exception)
            {
                // Any unreadable value resets every setting to its default and rewrites the file,
                // once the file is closed here.
                if (oFS != null)
                    oFS.Dispose();
                InicializarParametros();
            }
            finally
            {
                if (oFS != null)
                {
                    oFS.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the defaults and replaces the file with them. A failed write is ignored, which
        /// leaves the defaults in memory only.
        /// </summary>
        private void InicializarParametros()
        {
            MilisegundosEntreChequeos = 100;
            VisualizaCambios = true;
            IntentosAntesActualizar = 360;
            FuerzaInterfase = TipoInterfase.Ninguna;

            FileStream oFS = null;
            StreamWriter oSW = null;

            try
            {
                // FileMode.Create truncates an existing file, so a short or damaged file is fully
                // replaced.
                oFS = new FileStream(rutaConf, FileMode.Create, FileAccess.Write);
                oSW = new StreamWriter(oFS, Encoding.GetEncoding(437));
                oSW.WriteLine("MilisegundosEntreChequeos=" + MilisegundosEntreChequeos);
                oSW.WriteLine("IntentosAntesActualizar=" + IntentosAntesActualizar);
                oSW.WriteLine("VisualizaCambios=" + VisualizaCambios);
                oSW.WriteLine("FuerzaInterfase=" + FuerzaInterfase);
                oSW.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (oFS != null)
                {
                    oFS.Dispose();
                }
            }
        }
    }
}
