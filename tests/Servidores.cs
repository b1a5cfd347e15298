/*
 * Provides one shared xUnit fixture for the tests. It starts the Python server script once, with a
 * private data folder, and adds the CA certificate it prints to Mono's user store with cert-sync.
 * It then routes web traffic through the script as a proxy. Static helpers give the repository
 * root, fresh temporary folders, validator folder sets, an appSettings override by reflection,
 * waiting for a file, and an ADESFA request builder. ColeccionServidores binds this fixture and
 * Velralix to the "Servidores" collection, so both live through all of its tests and are disposed
 * at the end.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>Starts stubs/servidores.py once for all tests and points the web requests at it.</summary>
    public class Servidores : IDisposable
    {
        /// <summary>
        /// Found by walking up from the output folder until stubs/servidores.py appears.
        /// </summary>
        public static readonly string Raiz = BuscarRaiz();
        /// <summary>
        /// Passed to the script as --datos; tests place each site's files in folders under it.
        /// </summary>
        public string Datos { get; } = Temporal();
        /// <summary>The port that tests/App.config names for the stand-in server.</summary>
        public const int Puerto = 18765;
        private readonly Process proceso;

        public Servidores()
        {
            proceso = Process.Start(new ProcessStartInfo("python3",
                $"\"{Path.Combine(Raiz, "stubs", "servidores.py")}\" --puerto {Puerto} --datos \"{Datos}\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // The first output line is skipped; the second holds the CA certificate path after a
            // 3-character prefix. These reads block until the script has printed them.
            proceso.StandardOutput.ReadLine();
            string ca = proceso.StandardOutput.ReadLine().Substring(3);
            // Waits for cert-sync to finish, so the certificate is in place before any TLS call.
            Process.Start(new ProcessStartInfo("cert-sync", $"--quiet --user \"{ca}\"") { UseShellExecute = false }).WaitForExit();
            // WCF and WebRequest take the default proxy; Mono's HttpClient reads the variables.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Puerto);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Puerto);
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + Puerto);
        }

        public void Dispose()
        {
            // Errors are ignored, as when the process has already exited.
            try { proceso.Kill(); } catch (Exception) { }
        }

        private static string BuscarRaiz()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "servidores.py"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static string Temporal()
        {
            // Eight hex digits of a GUID keep the name short and different on every call.
            string ruta = Path.Combine(Path.GetTempPath(), "pruebas-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(ruta);
            return ruta;
        }

        /// <summary>A validator's IDA, RTA and BKP folders in a new temporary folder.</summary>
        public static (DirectoryInfo Ida, DirectoryInfo Rta, DirectoryInfo Bkp) Carpetas()
        {
            string raiz = Temporal();
            return (Directory.CreateDirectory(Path.Combine(raiz, "IDA")), Directory.CreateDirectory(Path.Combine(raiz, "RTA")),
                Directory.CreateDirectory(Path.Combine(raiz, "BKP")));
        }

        /// <summary>Sets an appSettings value for the code under test. Mono builds AppSettings anew on
        /// each read from the Configuration it keeps, so that one is changed.</summary>
        public static void Configurar(string clave, string valor)
        {
            // Reads Mono's private configSystem field and its Configuration property. Removing the
            // key before adding it replaces a value rather than adding a duplicate.
            object sistema = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var configuracion = (Configuration)sistema.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sistema);
            configuracion.AppSettings.Settings.Remove(clave);
            configuracion.AppSettings.Settings.Add(clave, valor);
        }

        /// <summary>Waits up to 30 s for a file to appear and returns its text.</summary>
        public static string Esperar(string ruta)
        {
            // Polls for up to 30 s, then waits 200 ms more so the writer can finish before the
            // read; a file still missing makes the read throw.
            for (int i = 0; i < 300 && !File.Exists(ruta); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            return File.ReadAllText(ruta);
        }

        /// <summary>An ADESFA request as the terminal writes it.</summary>
        public static string Adesfa(string codAccion, string financiador, string nroReferencia = "", string cantidad = "2", string extraEncabezado = "")
        {
            // Only the action code, financier, reference, quantity and extra header text change
            // between calls. extraEncabezado goes just before the header's closing tag, and the
            // financier code gets a trailing space.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<MensajeADESFA>\r\n  <EncabezadoMensaje>\r\n" +
                $"    <NroReferencia>{nroReferencia}</NroReferencia>\r\n    <TipoMsj>200</TipoMsj>\r\n    <CodAccion>{codAccion}</CodAccion>\r\n" +
                "    <VersionMsj>1</VersionMsj>\r\n    <Terminal><Tipo>PC</Tipo><Numero>1</Numero></Terminal>\r\n" +
                "    <Software><Nombre>VELRALIX</Nombre><Version>1</Version></Software>\r\n" +
                "    <Validador><Nombre></Nombre><Version>1</Version></Validador>\r\n" +
                "    <Prestador><Cuit>20123456789</Cuit><Codigo>00123 </Codigo></Prestador>\r\n" + extraEncabezado +
                "  </EncabezadoMensaje>\r\n  <EncabezadoReceta>\r\n" +
                "    <Prescriptor><TipoPrescriptor>M </TipoPrescriptor><NroMatricula>1234</NroMatricula></Prescriptor>\r\n" +
                "    <Beneficiario><TipoDoc>DNI</TipoDoc><NroDoc>0012345678</NroDoc></Beneficiario>\r\n" +
                $"    <Financiador><Codigo>{financiador} </Codigo></Financiador>\r\n" +
                "    <Credencial><Numero>555</Numero><Plan>007</Plan><EsProvisorio>N</EsProvisorio></Credencial>\r\n" +
                "    <Formulario><Fecha>20261214</Fecha><Tipo>1</Tipo><Numero>01</Numero></Formulario>\r\n" +
                "  </EncabezadoReceta>\r\n  <CoberturasAdicionales><CoberturaAdicional><Orden>3</Orden></CoberturaAdicional></CoberturasAdicionales>\r\n" +
                "  <DetalleReceta>\r\n" +
                $"    <Item><NroItem>1</NroItem><CodBarras>7790001000015</CodBarras><CantidadSolicitada>{cantidad}</CantidadSolicitada><Diagnostico>X</Diagnostico></Item>\r\n" +
                "  </DetalleReceta>\r\n</MensajeADESFA>\r\n";
        }
    }

    [CollectionDefinition("Servidores")]
    public class ColeccionServidores : ICollectionFixture<Servidores>, ICollectionFixture<Velralix> { }
}
