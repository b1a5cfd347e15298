/*
 * Runs the update service end to end. ChequeoFTP reads the published listing into the
 * InfoArchivosFTP table, and ProcesarArchivosFTP downloads and applies padrones and daily or
 * urgent transfers. ChequeadorTransferencia runs the timed check loop, and PrireBex.exe is started
 * as a separate process to test its startup rules. Each test resets the shared environment in the
 * constructor and publishes files to the primary or secondary site with Publicar. Transfers that
 * wait for FSUPDATE.FIN run on a task while the test writes that file. Ambiente.FechaActual and
 * its private C: cache are overridden to control dates and paths, and finally blocks put them
 * back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PrireBex;
using PrireBex.Infrastructure;
using PrireBex.Models;
using PrireBex.Services;
using Xunit;
using static Tests.Velralix;

namespace Tests
{
    [Collection("Servidores")]
    public class PrireBexTests
    {
        private readonly Servidores servidores;
        private readonly Velralix v;

        public PrireBexTests(Servidores servidores, Velralix velralix)
        {
            this.servidores = servidores;
            v = velralix;
            v.Reiniciar(servidores);
        }

        /// <summary>
        /// Each call asks ServiceLocator for a ChequeoFTP.
        /// </summary>
        private static ChequeoFTP Chequeo() => ServiceLocator.Resolver<ChequeoFTP>();

        /// <summary>
        /// Polls every 100 ms and checks once more at the end, so a condition met on the last tick
        /// still counts.
        /// </summary>
        private static bool Esperar(Func<bool> condicion, int segundos = 30)
        {
            for (int i = 0; i < segundos * 10 && !condicion(); i++) Thread.Sleep(100);
            return condicion();
        }

        /// <summary>VELRALIX writes FSUPDATE.FIN when it has applied the update; the service deletes
        /// it before waiting, so it is written until the processing ends.</summary>
        private bool TerminarConFIN(Task proceso)
        {
            // Each 200 ms wait that times out rewrites the file, up to 150 times (about 30 s). The
            // result tells whether processing ended within that time.
            for (int i = 0; i < 150 && !proceso.Wait(200); i++)
                File.WriteAllText(Path.Combine(v.H, "FSUPDATE.FIN"), "");
            return proceso.IsCompleted;
        }

        [Fact]
        public void NuevoListado_SeDescargaArmaLaTablaYSeGuarda()
        {
            // Only the byte length of this archive is checked, against the table's Tamano.
            byte[] padron = Zip(("PADRON01.DBF", "x"));
            // index.php under public_html and the hidden .oculto file are published too, and the
            // expected keys show both are kept out of the table.
            Publicar(servidores, Primario, ("padrones/P-0001.rar", padron), ("transfer/DI" + Hoy + ".rar", Transferencia()),
                ("public_html/index.php", new byte[1]), ("padrones/.oculto", new byte[1]));
            ChequeoFTP chequeo = Chequeo();

            Assert.True(chequeo.HayNuevoArchivosTXTParaActualizar());
            Assert.True(File.Exists(Path.Combine(v.H, "VISUALFS", "UpdateService", "archivos.txt")));
            InfoArchivosFTP tabla = ServiceLocator.DatosArchivosFTP;
            // Keys are lowercased paths, and the dated daily transfer sits under the fixed key
            // "~di". Ordinal order puts "~" after the letters.
            Assert.Equal(new[] { "padrones/p-0001.rar", "~di" }, tabla.ListaArchivosFTP.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(padron.Length, v.Entrada("padrones/p-0001.rar").Tamano);
            // A newly listed transfer is marked both to download and to apply.
            Assert.True(v.Entrada("~di").Descargar && v.Entrada("~di").Actualizar);

            // Saving and reloading into a new instance must keep the same keys, and "~di" must
            // keep the real dated name.
            tabla.GuardarInfo();
            var leida = new InfoArchivosFTP();
            leida.CargarInfo();
            Assert.Equal(tabla.ListaArchivosFTP.Keys, leida.ListaArchivosFTP.Keys);
            Assert.Equal("DI" + Hoy + ".rar", leida.ListaArchivosFTP["~di"].Nombre);

            // The same listing again (the site's date not newer) downloads nothing.
            string sitio = Path.Combine(servidores.Datos, Primario, "archivos.txt");
            // The extra line is added to the site's listing with its write time set an hour back,
            // so the site's copy is not newer than the local one. The check must then skip it.
            File.AppendAllText(sitio, "padrones/P-0009.rar|01/12/2026 10:00:00|10\r\n");
            File.SetLastWriteTime(sitio, DateTime.Now.AddHours(-1));
            chequeo.HayNuevoArchivosTXTParaActualizar();
            Assert.DoesNotContain("P-0009", File.ReadAllText(Path.Combine(v.Servicio, "archivos.txt")));
        }

        [Fact]
        public void SitioPrincipalCaido_UsaElSecundario()
        {
            // Nothing is published on the primary site in this test, so the listing and the
            // download flag must come from the secondary.
            Publicar(servidores, Secundario, ("padrones/P-0002.rar", Zip(("PADRON02.DBF", "x"))));

            Assert.True(Chequeo().HayNuevoArchivosTXTParaActualizar());
            Assert.True(v.Entrada("padrones/p-0002.rar").Descargar);
        }

        [Fact]
        public void Padrones_ElBuenoVaAMAESTROSYElRotoQuedaPendiente()
        {
            // P-0002 is 300 zero bytes, which is not a valid archive.
            Publicar(servidores, Primario, ("padrones/P-0001.rar", Zip(("PADRON01.DBF", "padron"))), ("padrones/P-0002.rar", new byte[300]));
            ChequeoFTP chequeo = Chequeo();
            chequeo.HayNuevoArchivosTXTParaActualizar();

            chequeo.ProcesarArchivosFTP();

            Assert.Equal("padron", File.ReadAllText(Path.Combine(v.H, "MAESTROS", "PADRON01.DBF")));
            // The good archive, once extracted into MAESTROS, loses both flags and leaves TMP
            // empty. The broken one keeps Descargar set for a later round.
            Assert.False(v.Entrada("padrones/p-0001.rar").Descargar || v.Entrada("padrones/p-0001.rar").Actualizar);
            Assert.Empty(Directory.GetFiles(Path.Combine(v.H, "TMP")));
            Assert.True(v.Entrada("padrones/p-0002.rar").Descargar);
            // FSUPDATE.INI may be missing or empty here but must not hold content.
            Assert.False(File.Exists(Path.Combine(v.H, "FSUPDATE.INI")) && new FileInfo(Path.Combine(v.H, "FSUPDATE.INI")).Length > 0);
        }

        [Fact]
        public void TransferenciaDiaria_SeAplicaCuandoExisteFSUPDATEFINYSubeLosResultados()
        {
            Publicar(servidores, Primario, ("transfer/DI" + Hoy + ".rar", Transferencia(
                ("MAESTROS/TABLA-US", "tabla"), ("MAESTROS/preciosd", "precios"), ("OBJETOS/PROG.FXP", "prog"), ("SISTEMA/MENSAJES.TXT", "hola"))));
            // The secondary site's folder must exist because the results are uploaded to both
            // sites.
            Directory.CreateDirectory(Path.Combine(servidores.Datos, Secundario));
            // Mono has no Windows folder, so the drive C: that Windows gives is put in Ambiente's cache.
            typeof(Ambiente).GetField("_rutaLocalC", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(v.Raiz, "C:") + "/");
            // The text of this file is the name the results are uploaded under, as the expected
            // upload paths below show.
            File.WriteAllText(Path.Combine(v.Raiz, "C:", "GARDAREN", "SERVIDOR.GARDAREN"), "FARMACIA SUR-0000004321");
            // Result files that processing must upload and then delete.
            string[] resultados = { Path.Combine(v.H, "MAESTROS", "ULT-ACT.GARDAREN"), Path.Combine(v.H, "TMP", "MEDICOSE.TXT") };
            foreach (string resultado in resultados) File.WriteAllText(resultado, "resultado");
            ChequeoFTP chequeo = Chequeo();
            chequeo.HayNuevoArchivosTXTParaActualizar();

            Task proceso = Task.Run(() => chequeo.ProcesarArchivosFTP());
            // The test waits for COMPRJHA.RAR in TMP before looking at what has already been
            // applied.
            Assert.True(Esperar(() => File.Exists(Path.Combine(v.H, "TMP", "COMPRJHA.RAR"))));
            // MAESTROS and SISTEMA files are already in place at this point, while OBJETOS is
            // applied only once FSUPDATE.FIN appears.
            Assert.Equal("tabla", File.ReadAllText(Path.Combine(v.H, "MAESTROS", "TABLA-US")));
            Assert.Equal("hola", File.ReadAllText(Path.Combine(v.H, "SISTEMA", "MENSAJES.TXT")));
            // The code stops waiting at 14 h, the latest hour it updates.
            if (DateTime.Now.Hour != 14)
            {
                // Half a second without FSUPDATE.FIN must leave the task still waiting and
                // PROG.FXP not yet copied.
                Thread.Sleep(500);
                Assert.False(proceso.IsCompleted);
                Assert.False(File.Exists(Path.Combine(v.H, "OBJETOS", "PROG.FXP")));
            }

            Assert.True(TerminarConFIN(proceso));

            Assert.Equal("prog", File.ReadAllText(Path.Combine(v.H, "OBJETOS", "PROG.FXP")));
            Assert.True(File.Exists(Path.Combine(v.H, "OBJETOS.GARDAREN")));
            // After applying, "~di" loses its Actualizar flag and the ini records today as the
            // last update.
            Assert.False(v.Entrada("~di").Actualizar);
            Assert.Contains("UltimaActualizacion=" + DateTime.Today.ToString("dd/MM/yyyy"), File.ReadAllText(Path.Combine(v.Servicio, "PrireBex.ini")));
            // The results go up to both sites under the pharmacy's name and are deleted.
            Assert.True(Esperar(() => !resultados.Any(File.Exists)));
            // Each site must receive two uploads: the plain name and the one ending in "-ME".
            foreach (string sitio in new[] { Primario, Secundario })
                foreach (string nombre in new[] { "FARMACIA SUR-0000004321", "FARMACIA SUR-0000004321-ME" })
                    Assert.True(File.Exists(Path.Combine(servidores.Datos, sitio, "subidas", nombre)), sitio + " " + nombre);
        }

        [Fact]
        public void TransferenciaUrgente_NoEsperaArchivosAbiertosNiTraePrecios()
        {
            Publicar(servidores, Primario, ("transfer/DU" + Hoy + ".rar", Transferencia(("MAESTROS/preciosd", "precios"), ("OBJETOS/PROG.FXP", "prog"))));
            // FILE1.BAT is created empty in SISTEMA before the round; the urgent transfer must
            // complete with it present.
            File.WriteAllText(Path.Combine(v.H, "SISTEMA", "FILE1.BAT"), "");

            // While the service's round waits for FSUPDATE.FIN, a cancel ends it and leaves the transfer pending.
            ChequeadorTransferencia chequeador = ServiceLocator.Chequeador;
            Task ciclo = Task.Run(() => chequeador.ComenzarChequeo());
            Assert.True(Esperar(() => File.Exists(Path.Combine(v.H, "TMP", "COMPRJHA.RAR"))));
            Task.Run(() => chequeador.CancelarChequeo());
            Assert.True(ciclo.Wait(10000));
            // The cancelled round leaves "~du" marked to apply, so the direct call below picks it
            // up.
            Assert.True(v.Entrada("~du").Actualizar);

            ChequeoFTP chequeo = Chequeo();
            chequeo.HayNuevoArchivosTXTParaActualizar();
            Assert.True(TerminarConFIN(Task.Run(() => chequeo.ProcesarArchivosFTP())));

            Assert.Equal("prog", File.ReadAllText(Path.Combine(v.H, "OBJETOS", "PROG.FXP")));
            // An urgent transfer leaves the price file out of MAESTROS and leaves FSUPDATE.URG in
            // D-A.
            Assert.False(File.Exists(Path.Combine(v.H, "MAESTROS", "preciosd")));
            Assert.True(File.Exists(Path.Combine(v.H, "D-A", "FSUPDATE.URG")));
            Assert.False(v.Entrada("~du").Actualizar);
        }

        [Fact]
        public void TransferenciaDeManana_QuedaParaDespues()
        {
            // A transfer named with tomorrow's date must not be applied. D-A stays empty and both
            // flags stay set.
            Publicar(servidores, Primario, ("transfer/DI" + DateTime.Today.AddDays(1).ToString("yyMMdd") + ".rar", Transferencia(("OBJETOS/PROG.FXP", "prog"))));
            ChequeoFTP chequeo = Chequeo();
            chequeo.HayNuevoArchivosTXTParaActualizar();

            chequeo.ProcesarArchivosFTP();

            Assert.Empty(Directory.GetFiles(Path.Combine(v.H, "D-A")));
            Assert.True(v.Entrada("~di").Descargar && v.Entrada("~di").Actualizar);
        }

        private static string Carpeta => AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The first three characters of the executable's full path followed by JHA/SERVIDOR.JHA;
        /// the startup test creates and deletes this marker.
        /// </summary>
        private static string Marca => Path.Combine(Carpeta, "PrireBex.exe").Substring(0, 3) + "JHA/SERVIDOR.JHA";

        /// <summary>Starts PrireBex.exe as the machine would, with its settings checking all day.</summary>
        private Process Arrancar()
        {
            // The ini is written into the test output folder, where the executable looks for it.
            v.EscribirIni("01/12/2026", carpeta: Carpeta);
            // Runs under mono with the output folder as working directory, so the process uses the
            // ini and log in that folder.
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Carpeta, "PrireBex.exe") + "\"") { UseShellExecute = false, WorkingDirectory = Carpeta });
        }

        [Fact]
        public void Arranque_SoloEnElServidorSinCentinelaNOyQuedaChequeando()
        {
            string no = Path.Combine(Carpeta, "FSUPDATE.NO"), log = Path.Combine(Carpeta, "FSUPDATE.log");
            // Remembers whether the marker existed, so the finally block removes it only if this
            // test created it.
            bool habiaMarca = File.Exists(Marca);
            try
            {
                File.Delete(log);
                File.Delete(Marca);
                Process proceso = Arrancar();
                // Without the marker the executable exits on its own with code 0.
                Assert.True(proceso.WaitForExit(30000));
                Assert.Equal(0, proceso.ExitCode);

                Directory.CreateDirectory(Path.GetDirectoryName(Marca));
                File.WriteAllText(Marca, "");
                File.WriteAllText(no, "");
                proceso = Arrancar();
                Assert.True(proceso.WaitForExit(30000));
                // With the marker present, FSUPDATE.NO makes it exit with code 1 before it writes
                // its log.
                Assert.Equal(1, proceso.ExitCode);
                Assert.False(File.Exists(log));

                File.Delete(no);
                proceso = Arrancar();
                try
                {
                    // With the marker and no FSUPDATE.NO, it keeps running and logs that it
                    // entered the checker; it is killed afterward.
                    Assert.True(Esperar(() => File.Exists(log) && File.ReadAllText(log).Contains("Entro al Chequeador de Archivos")));
                    Assert.False(proceso.HasExited);
                }
                finally
                {
                    proceso.Kill();
                }
            }
            finally
            {
                File.Delete(no);
                if (!habiaMarca) File.Delete(Marca);
            }
        }

        [Fact]
        public void Chequeador_BloqueaFSUPDATEJHAYTerminaAlCancelar()
        {
            ChequeadorTransferencia chequeador = ServiceLocator.Chequeador;
            Task ciclo = Task.Run(() => chequeador.ComenzarChequeo());

            // Once the loop is running, ServicioActivo is true and FSUPDATE.JHA exists in H:.
            Assert.True(Esperar(() => chequeador.ServicioActivo));
            Assert.True(File.Exists(Path.Combine(v.H, "FSUPDATE.JHA")));
            // After 1.5 s the loop must still be running, because only a cancel ends it.
            Thread.Sleep(1500);
            Assert.False(ciclo.IsCompleted);

            chequeador.CancelarChequeo();
            Assert.True(ciclo.Wait(10000));
            Assert.False(chequeador.ServicioActivo);
        }

        [Fact]
        public void Chequeador_CancelarEnUnaEsperaTerminaSinChequearNiReiniciar()
        {
            ChequeadorTransferencia chequeador = ServiceLocator.Chequeador;
            string log = Path.Combine(v.Servicio, "FSUPDATE.log");
            DateTime dia = DateTime.Today.AddDays(1);
            while (dia.DayOfWeek == DayOfWeek.Sunday || dia.DayOfWeek == DayOfWeek.Saturday) dia = dia.AddDays(1);
            // The second argument is the interval between checks, 600 ms here, and the third the
            // start hour.
            v.EscribirIni("01/12/2026", 600, "08:00");
            try
            {
                // Before the start hour, with FSUPDATE.JHA held by another program.
                Ambiente.FechaActual = dia.AddHours(6);
                Task ciclo;
                // FileShare.None keeps the loop from opening the file, and a cancel must still end
                // the loop within 10 s.
                using (new FileStream(Path.Combine(v.H, "FSUPDATE.JHA"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    ciclo = Task.Run(() => chequeador.ComenzarChequeo());
                    Thread.Sleep(1500);
                    chequeador.CancelarChequeo();
                    Assert.True(ciclo.Wait(10000));
                }

                // In the night's sleep until the next start hour.
                Ambiente.FechaActual = dia.AddHours(10);
                ciclo = Task.Run(() => chequeador.ComenzarChequeo());
                Assert.True(Esperar(() => chequeador.ServicioActivo));
                // Moving the clock to 23:59:30 sends the loop into its night sleep; the test waits
                // for the logged sleep length before cancelling.
                Ambiente.FechaActual = dia.AddHours(23).AddMinutes(59).AddSeconds(30);
                Assert.True(Esperar(() => File.ReadAllText(log).Contains("Durmiendo por: 00.07:57:30")));
                chequeador.CancelarChequeo();
                Assert.True(ciclo.Wait(10000));
                // Cancelling during that sleep must not log a restart.
                Assert.DoesNotContain("Reiniciando", File.ReadAllText(log));
            }
            finally
            {
                v.EscribirIni("01/12/2026");
                Ambiente.FechaActual = DateTime.MinValue;
                // Back on today, the service's settings are read again from the file just written.
                _ = Ambiente.Parametros.HoraComienzaActualizacion;
            }
        }

        [Fact]
        public void Parametros_PorOmisionValorMaloYDomingo()
        {
            string ini = Path.Combine(v.Servicio, "PrireBex.ini");
            try
            {
                // With no ini, Parametros writes defaults: a 300000 ms interval and a start at
                // 08:00. The end at 22:00 is also written to the copy under H:.
                File.Delete(ini);
                var porOmision = new Parametros();
                Assert.Equal(300000, porOmision.MilisegundosEntreChequeos);
                Assert.Contains("ComienzaChequeo=08:00", File.ReadAllText(ini));
                Assert.Contains("FinalizaChequeo=22:00", File.ReadAllText(Path.Combine(v.H, "VISUALFS", "UpdateService", "PrireBex.ini")));

                // 1234 is valid, but the malformed start "8:00 " makes both values fall back to
                // the defaults, as the next two assertions show.
                v.EscribirIni("05/12/2026", 1234, "8:00 ");
                var conError = new Parametros();
                Assert.Equal(300000, conError.MilisegundosEntreChequeos);
                Assert.Equal("08:00", conError.ComienzaChequeo);

                v.EscribirIni("05/12/2026", 1234, "08:30");
                // The clock is set to a Sunday at 10:00. The next start is the following Monday at
                // 08:30, and the valid interval of 1234 is kept.
                Ambiente.FechaActual = new DateTime(2026, 12, 13, 10, 0, 0);
                var domingo = new Parametros();
                Assert.Equal(1234, domingo.MilisegundosEntreChequeos);
                Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 0), domingo.HoraComienzaActualizacion);
            }
            finally
            {
                Ambiente.FechaActual = DateTime.MinValue;
                v.EscribirIni("01/12/2026");
            }
        }

        [Fact]
        public void ExeNuevoEnH_LanzaElActualizadorYElServicioTermina()
        {
            string servidor = Path.Combine(v.H, "VISUALFS", "UpdateService"), argumentos = Path.Combine(v.Raiz, "argumentos.txt");
            File.Copy(Path.Combine(Carpeta, "PrireBex.exe"), Path.Combine(servidor, "PrireBex.exe"), true);
            // Making the copy in H: six minutes newer than the running executable makes it count
            // as a new version.
            File.SetLastWriteTime(Path.Combine(servidor, "PrireBex.exe"), File.GetLastWriteTime(Path.Combine(Carpeta, "PrireBex.exe")).AddMinutes(6));
            // The compiled VFPROGUP.exe only writes its arguments joined by "|", so the test can
            // see how it was started.
            Compilar(Path.Combine(servidor, "VFPROGUP.exe"), "System.IO.File.WriteAllText(@\"" + argumentos + "\", string.Join(\"|\", a));");
            bool habiaMarca = File.Exists(Marca);
            Directory.CreateDirectory(Path.GetDirectoryName(Marca));
            File.WriteAllText(Marca, "");
            Process proceso = Arrancar();
            try
            {
                Assert.True(proceso.WaitForExit(60000));
                Assert.True(File.Exists(Path.Combine(Carpeta, "VFPROGUP.exe")));
                string[] recibidos = Servidores.Esperar(argumentos).Split('|');
                // The service copies VFPROGUP.exe next to itself and passes it three arguments:
                // the server folder, its own folder without the trailing slash, and its executable
                // name. It then exits.
                Assert.Equal(new[] { servidor, Carpeta.TrimEnd('/'), "PrireBex.exe" }, recibidos);
            }
            finally
            {
                if (!proceso.HasExited) proceso.Kill();
                if (!habiaMarca) File.Delete(Marca);
                File.Delete(Path.Combine(servidor, "PrireBex.exe"));
                File.Delete(Path.Combine(Carpeta, "VFPROGUP.exe"));
            }
        }

        private static void Compilar(string exe, string cuerpo)
        {
            var parametros = new System.CodeDom.Compiler.CompilerParameters { GenerateExecutable = true, OutputAssembly = exe };
            // The given text becomes the body of Main in a one-class program; any compile error
            // fails the test.
            var resultado = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parametros, "class P { static void Main(string[] a) { " + cuerpo + " } }");
            Assert.Empty(resultado.Errors);
        }

        [Fact]
        public void Log_CuentaRegistrosYReiniciaPasadoElLimite()
        {
            string log = Path.Combine(v.Servicio, "FSUPDATE.log");
            IServiceLoggeo loggeo = ServiceLocator.ServicioLoggeo;

            loggeo.LoggearInformacion("uno");
            loggeo.LoggearError("dos", new Exception("detalle"));

            string texto = File.ReadAllText(log);
            // The first 10 characters of the log hold a count that must equal the file length
            // divided by 143.
            Assert.Equal(new FileInfo(log).Length / 143, int.Parse(texto.Substring(0, 10)));
            string[] lineas = File.ReadAllLines(log);
            // An error line ends with its message, and the next line holds the exception text
            // indented 20 spaces and padded to 141 characters.
            Assert.EndsWith("|ERROR: dos", lineas[lineas.Length - 2].TrimEnd(' ', '|'));
            Assert.Equal(new string(' ', 20) + "detalle", lineas[lineas.Length - 1].TrimEnd(' ', '|'));
            Assert.Equal(141, lineas[lineas.Length - 1].Length);
            // The same entry, prefixed by the machine name, also goes to FSUPDATE.log in H:.
            Assert.Contains(Environment.MachineName + "|ERROR: dos", File.ReadAllText(Path.Combine(v.H, "FSUPDATE.log")));

            // A log of 1000001 characters is past the size limit, so the next write starts the
            // file over and it ends under 300 bytes.
            File.WriteAllText(log, new string('x', 1000001));
            loggeo.LoggearInformacion("tres");
            Assert.True(new FileInfo(log).Length < 300);
        }
    }
}
