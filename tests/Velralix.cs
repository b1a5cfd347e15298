/*
 * Builds a throwaway server layout for PrireBex tests under a temporary root, which also becomes
 * the current directory; C: and H: are plain folder names inside it. The constructor creates the
 * folders, maps H:\ through an environment variable, puts the stubs folder first on PATH, writes
 * the service's ini, resets H: and creates a ServiceLocator. The helpers then use its static
 * DatosArchivosFTP. Tests publish files on the two site folders under the fixture's data folder,
 * packed as nested zip archives, and then inspect the service's table through Entrada.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PrireBex;
using PrireBex.Models;

namespace Tests
{
    /// <summary>
    /// What PrireBex finds on a server: an H: folder reached through the subst stand-in, and a
    /// working folder holding the paths the code names with drive letters (C:\VISUALFS\UpdateService,
    /// where the service lives when there is no entry assembly, C:\GARDAREN and H:).
    /// </summary>
    public class Velralix
    {
        /// <summary>
        /// Used as folder names under the fixture's data folder, one per site.
        /// </summary>
        public const string Primario = "www.primary-server.example", Secundario = "www.secondary-server.example";
        /// <summary>
        /// Each instance gets its own temporary root; H and Servicio are recomputed from it on
        /// every read.
        /// </summary>
        public string Raiz { get; } = Servidores.Temporal();
        public string H => Path.Combine(Raiz, "H:");
        public string Servicio => Path.Combine(Raiz, "C:", "VISUALFS", "UpdateService");
        /// <summary>
        /// Six digits: two each for year, month and day.
        /// </summary>
        public static string Hoy => DateTime.Today.ToString("yyMMdd");

        public Velralix()
        {
            // From here on, relative paths used by the code under test resolve inside Raiz, for
            // the whole process.
            Environment.CurrentDirectory = Raiz;
            Directory.CreateDirectory(Servicio);
            Directory.CreateDirectory(Path.Combine(Raiz, "C:", "GARDAREN"));
            Environment.SetEnvironmentVariable("SUBST_MAPEO", @"H:\: => " + H);
            // The stubs folder is prepended with ':' as separator, so executables there win over
            // any of the same name later on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Servidores.Raiz, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            EscribirIni("01/12/2026");
            // With null it only rebuilds H: and deletes the service's list files; ServiceLocator
            // is not touched, since it has not been created yet.
            Reiniciar(null);
            // Created after the ini and folders exist; the instance itself is dropped, and only
            // the static DatosArchivosFTP is used afterwards.
            new ServiceLocator();
        }

        public void EscribirIni(string ultimaActualizacion, int milisegundos = 600, string comienza = "00:00", string carpeta = null)
        {
            // Writes five CRLF-terminated key=value lines; carpeta defaults to Servicio, so a test
            // can put an ini elsewhere by naming a folder.
            File.WriteAllText(Path.Combine(carpeta ?? Servicio, "PrireBex.ini"), $"MilisegundosEntreChequeos={milisegundos}\r\nRegistrarEjecucion=False\r\n" +
                $"UltimaActualizacion={ultimaActualizacion}\r\nComienzaChequeo={comienza}\r\nFinalizaChequeo=23:59\r\n");
        }

        /// <summary>Empties H:, the service's table and the stand-in's sites.</summary>
        public void Reiniciar(Servidores servidores)
        {
            // Deletes H: recursively, then recreates every subfolder empty, including H:'s own
            // VISUALFS/UpdateService.
            if (Directory.Exists(H)) Directory.Delete(H, true);
            foreach (string d in new[] { "MAESTROS", "TMP", "D-A", "SISTEMA", "OBJETOS", Path.Combine("VISUALFS", "UpdateService") })
                Directory.CreateDirectory(Path.Combine(H, d));
            // File.Delete does not throw when the file is absent, so the first reset works on a
            // fresh root.
            File.Delete(Path.Combine(Servicio, "ListaArchivosFTP.cfg"));
            File.Delete(Path.Combine(Servicio, "archivos.txt"));
            if (servidores == null) return;
            // Reloads the table now that its files are gone, then wipes both sites' folders so no
            // earlier publication remains.
            ServiceLocator.DatosArchivosFTP.CargarInfo();
            foreach (string sitio in new[] { Primario, Secundario })
                if (Directory.Exists(Path.Combine(servidores.Datos, sitio))) Directory.Delete(Path.Combine(servidores.Datos, sitio), true);
        }

        /// <summary>Puts files on a site and writes its archivos.txt listing them (ruta|fecha|tamaño).</summary>
        public static void Publicar(Servidores servidores, string sitio, params (string Ruta, byte[] Datos)[] archivos)
        {
            // archivos.txt is overwritten, so one call describes the whole site.
            string carpeta = Path.Combine(servidores.Datos, sitio);
            var listado = new StringBuilder();
            foreach (var (ruta, datos) in archivos)
            {
                // A path may contain subfolders, which are created before the file is written.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(carpeta, ruta)));
                File.WriteAllBytes(Path.Combine(carpeta, ruta), datos);
                // Each line records the write time and byte count; a three-byte file ends its line
                // with |3.
                listado.Append($"{ruta}|{DateTime.Now:dd/MM/yyyy HH:mm:ss}|{datos.Length}\r\n");
            }
            File.WriteAllText(Path.Combine(carpeta, "archivos.txt"), listado.ToString());
        }

        public static byte[] Zip(params (string Nombre, object Contenido)[] entradas)
        {
            using (var memoria = new MemoryStream())
            {
                // The archive is disposed before ToArray so that its central directory reaches the
                // stream; MemoryStream.ToArray still works once the stream is closed.
                using (var zip = new ZipArchive(memoria, ZipArchiveMode.Create))
                    foreach (var (nombre, contenido) in entradas)
                        using (Stream s = zip.CreateEntry(nombre).Open())
                        {
                            // Content is either raw bytes or a string encoded as ASCII; a value of
                            // any other type makes the cast throw.
                            byte[] datos = contenido as byte[] ?? Encoding.ASCII.GetBytes((string)contenido);
                            s.Write(datos, 0, datos.Length);
                        }
                return memoria.ToArray();
            }
        }

        /// <summary>A transfer as the sites publish it: one COMPRJHA.RAR holding OTROS.RAR.</summary>
        public static byte[] Transferencia(params (string Nombre, object Contenido)[] otros)
        {
            // Three levels: the given entries go into OTROS.RAR, which goes with ACT!SIST.BAT into
            // COMPRJHA.RAR, the single entry of the returned archive; despite the .RAR names, all
            // three are zip archives.
            return Zip(("COMPRJHA.RAR", Zip(("OTROS.RAR", Zip(otros)), ("ACT!SIST.BAT", "ECHO\r\n"))));
        }

        public ArchivoInfo Entrada(string clave) => ServiceLocator.DatosArchivosFTP.ListaArchivosFTP[clave];
    }
}
