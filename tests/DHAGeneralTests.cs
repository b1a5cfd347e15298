/*
 * Tests the DHAGeneral helpers against real files and a local FTP server. The helpers covered are
 * drive mappings read from an environment variable, archive checks and extraction, wildcard
 * zipping, and FTP listing, download and upload. Each test works in its own temporary folder. The
 * Velralix fixture shared through the "Servidores" collection supplies the H: path that the first
 * test puts back when it is done. The FTP test starts pyftpdlib on a free loopback port, retries
 * its first listing until the server answers, and kills the server at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DHAGeneral.Archivos;
using DHAGeneral.Descompresor;
using DHAGeneral.FTP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Being in the "Servidores" collection makes xUnit inject the shared fixtures and run these
    /// tests one after another with the other classes that change the same environment variables
    /// and files.
    /// </summary>
    [Collection("Servidores")]
    public class DHAGeneralTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty folder.
        /// </summary>
        private readonly string carpeta = Servidores.Temporal();
        private readonly Velralix v;

        public DHAGeneralTests(Velralix velralix)
        {
            v = velralix;
        }

        [Fact]
        public void UnidadesSUBST_LeeLaUnidadAsignadaYNadaParaOtra()
        {
            // The variable holds one "drive => path" pair per line. The lookup below finds H: from
            // a lowercase 'h', and a letter with no line, such as J, gives an empty string.
            Environment.SetEnvironmentVariable("SUBST_MAPEO", "K:\\: => /tmp/otra\nH:\\: => /tmp/velralix");
            try
            {
                Assert.Equal("/tmp/velralix", UnidadesSUBST.GetDriveMapping('h'));
                Assert.Equal("", UnidadesSUBST.GetDriveMapping('J'));
            }
            finally
            {
                // Puts back the mapping of H: to the fixture's folder that other tests depend on,
                // even when an assertion failed.
                Environment.SetEnvironmentVariable("SUBST_MAPEO", @"H:\: => " + v.H);
            }
        }

        [Fact]
        public void Compresor_RechazaDaniadosYCreaZipConComodines()
        {
            byte[] zip = Velralix.Zip(("A/UNO.TXT", "uno"));
            // Cutting the last 30 bytes removes the end of the archive, so even the plain
            // integrity test must reject it.
            File.WriteAllBytes(Path.Combine(carpeta, "corto.rar"), zip.Take(zip.Length - 30).ToArray());
            // An HTML page saved under an archive name, as when a download returns a web page,
            // must also fail TestearArchivo.
            File.WriteAllText(Path.Combine(carpeta, "aviso.rar"), "<html><body>Abone el servicio</body></html>");
            Assert.False(new Compresor(Path.Combine(carpeta, "corto.rar")).SoloTestearArchivo());
            Assert.False(new Compresor(Path.Combine(carpeta, "aviso.rar")).TestearArchivo());
            File.WriteAllBytes(Path.Combine(carpeta, "bueno.rar"), zip);
            // Asking the intact archive for an entry it does not hold raises FileNotFoundException
            // instead of quietly extracting nothing.
            Assert.Throws<FileNotFoundException>(() => new Compresor(Path.Combine(carpeta, "bueno.rar")).ExtraerArchivo(carpeta, @"A\DOS.TXT"));

            File.WriteAllText(Path.Combine(carpeta, "P-1.TXT"), "p1");
            File.WriteAllText(Path.Combine(carpeta, "P-2.TXT"), "p2");
            File.WriteAllText(Path.Combine(carpeta, "CLOSE-UP.TXT"), "cu");
            string destino = Path.Combine(carpeta, "C-U.zip");
            // The list mixes an existing file, a missing one and a wildcard pattern. The expected
            // entries show that the missing name is skipped and that P-*.TXT expands to both P
            // files. CLOSE-UP.TXT does not match that pattern and appears once.
            Compresor.ComprimirArchivoZIP(destino, new[] { Path.Combine(carpeta, "CLOSE-UP.TXT"), Path.Combine(carpeta, "FALTA.TXT"), Path.Combine(carpeta, "P-*.TXT") }, "", true);

            using (ZipArchive leido = ZipFile.OpenRead(destino))
                Assert.Equal(new[] { "CLOSE-UP.TXT", "P-1.TXT", "P-2.TXT" }, leido.Entries.Select(e => e.FullName).OrderBy(n => n));
        }

        [Fact]
        public void ManejoFTP_ListaOrdenadoDescargaYSube()
        {
            // The parent of the created "transfer" folder becomes the FTP root, so the server
            // exposes the files as /transfer/.
            string raizFTP = Directory.CreateDirectory(Path.Combine(carpeta, "ftp", "transfer")).Parent.FullName;
            File.WriteAllText(Path.Combine(raizFTP, "transfer", "B.RAR"), "bbbbbb");
            File.WriteAllText(Path.Combine(raizFTP, "transfer", "A.RAR"), "aa");
            // Making B.RAR two days older means date order and name order give opposite sequences,
            // so each sort is actually tested.
            File.SetLastWriteTime(Path.Combine(raizFTP, "transfer", "B.RAR"), DateTime.Now.AddDays(-2));
            File.WriteAllText(Path.Combine(raizFTP, "transfer", "NOTAS.TXT"), "n");
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the FTP server can take that port.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            // -w grants write permission, which the upload checks need; -u and -P create the
            // single account the client logs in with.
            Process servidor = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m pyftpdlib -i 127.0.0.1 -p {puerto} -w -d \"{raizFTP}\" -u usuario -P clave") { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                var ftp = new ManejoFTP();
                ftp.setParametrosServidorFTP("ftp://127.0.0.1:" + puerto, "usuario", "clave");
                ftp.setDirectorio("/transfer/");
                // The server process needs time to start, so the first listing is retried while
                // connecting fails.
                var lista = Reintentar(() => ftp.getContenidoDirectorio("*.rar", ManejoFTP.E_CampoOrdenamiento.Fecha));
                // Date order puts the older B.RAR first. The lowercase pattern still matches the
                // uppercase names and leaves out NOTAS.TXT.
                Assert.Equal(new[] { "B.RAR", "A.RAR" }, lista.Select(a => a.Nombre));
                Assert.Equal(new[] { "A.RAR", "B.RAR" }, ftp.getContenidoDirectorio("*.RAR", ManejoFTP.E_CampoOrdenamiento.Nombre).Select(a => a.Nombre));
                // lista[0] is B.RAR, whose six characters "bbbbbb" give a size of 6.
                Assert.Equal(6, lista[0].Tamano);

                // The folder "bajado" is not created by the test, so DescargarArchivo must create
                // the entry's DirectorioDestino itself.
                lista[0].DirectorioDestino = Path.Combine(carpeta, "bajado");
                ftp.DescargarArchivo(lista[0]);
                Assert.Equal("bbbbbb", File.ReadAllText(Path.Combine(carpeta, "bajado", "B.RAR")));

                // It starts with a non-null value, so the null check below proves the event fired
                // and reported no exception.
                Exception error = new Exception("sin aviso");
                ftp.FinalizoSubidaFTP += (sender, e) => error = e.Excepcion;
                // The checks right after Wait rely on FinalizoSubidaFTP having been raised by the
                // time the returned task completes.
                ftp.SubirArchivo(Path.Combine(carpeta, "bajado", "B.RAR"), "FARMACIA-1-PF").Wait();
                Assert.Null(error);
                // The upload lands in the current directory /transfer/ under the remote name
                // given, not under the local file's name.
                Assert.Equal("bbbbbb", File.ReadAllText(Path.Combine(raizFTP, "transfer", "FARMACIA-1-PF")));

                // Uploading into a directory the server lacks must report the failure through the
                // event's Excepcion; Wait itself does not throw here.
                ftp.setDirectorio("no-existe");
                ftp.SubirArchivo(Path.Combine(carpeta, "bajado", "B.RAR"), "X").Wait();
                Assert.NotNull(error);
            }
            finally
            {
                // Kills the server even when an assertion failed, so no process outlives the test.
                servidor.Kill();
            }
        }

        /// <summary>
        /// After the first failure it retries 50 times, 200 ms apart (about 10 s). On the 51st
        /// failure the filter is false and the WebException reaches the test.
        /// </summary>
        private static T Reintentar<T>(Func<T> accion)
        {
            for (int i = 0; ; i++)
            {
                try { return accion(); }
                catch (WebException) when (i < 50) { Thread.Sleep(200); }
            }
        }
    }
}
