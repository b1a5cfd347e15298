using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Compressors.Deflate;
using SharpCompress.Readers;
using SharpCompress.Writers.Zip;

namespace DHAGeneral.Descompresor
{
    /// <summary>
    /// Testea y extrae archivos comprimidos (RAR, RAR autoextraíble .EXE, ZIP) y crea ZIP.
    /// </summary>
    public class Compresor
    {
        public FileInfo Archivo { get; private set; }

        public Compresor(string RutaArchivo)
        {
            Archivo = new FileInfo(RutaArchivo);
        }

        public bool TestearArchivo()
        {
            return SoloTestearArchivo();
        }

        /// <summary>
        /// Lee todo el contenido sin extraerlo; false si el archivo falta, está dañado o no es un comprimido.
        /// </summary>
        public bool SoloTestearArchivo()
        {
            try
            {
                using (IArchive comprimido = Abrir())
                {
                    foreach (IArchiveEntry entrada in comprimido.Entries.Where(e => !e.IsDirectory))
                    {
                        using (Stream datos = entrada.OpenEntryStream())
                            datos.CopyTo(Stream.Null);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Extrae todo en Ruta: con ExcluyeRutas, cada archivo va directo a Ruta sin sus carpetas.
        /// ArchivosExcluidos son rutas internas (sin distinguir mayúsculas) que no se extraen.
        /// </summary>
        public ArchivoComprimido[] ExtraerArchivos(string Ruta, bool ExcluyeRutas, IList<string> ArchivosExcluidos = null)
        {
            var excluidos = new HashSet<string>((ArchivosExcluidos ?? new string[0]).Select(Normalizar), StringComparer.OrdinalIgnoreCase);
            var extraidos = new List<ArchivoComprimido>();
            using (IArchive comprimido = Abrir())
            {
                foreach (IArchiveEntry entrada in comprimido.Entries.Where(e => !e.IsDirectory))
                {
                    string interna = Normalizar(entrada.Key);
                    if (excluidos.Contains(interna))
                        continue;
                    string destino = ExcluyeRutas ? Path.Combine(Ruta, Path.GetFileName(interna)) : Path.Combine(Ruta, interna);
                    extraidos.Add(Extraer(entrada, interna, destino));
                }
            }
            return extraidos.ToArray();
        }

        /// <summary>
        /// Extrae una sola entrada, por su ruta interna, en Ruta con sus carpetas.
        /// </summary>
        public ArchivoComprimido ExtraerArchivo(string Ruta, string RutaInterna)
        {
            string buscada = Normalizar(RutaInterna);
            using (IArchive comprimido = Abrir())
            {
                IArchiveEntry entrada = comprimido.Entries.FirstOrDefault(e => !e.IsDirectory && string.Equals(Normalizar(e.Key), buscada, StringComparison.OrdinalIgnoreCase));
                if (entrada == null)
                    throw new FileNotFoundException("No existe " + RutaInterna + " en " + Archivo.Name);
                string interna = Normalizar(entrada.Key);
                return Extraer(entrada, interna, Path.Combine(Ruta, interna));
            }
        }

        /// <summary>
        /// Crea el ZIP con los archivos existentes de la lista (admite comodines en el nombre).
        /// NivelCompresion: "" el normal, "0" a "9" el nivel de Deflate. SinRutas: guarda solo el nombre.
        /// </summary>
        public static void ComprimirArchivoZIP(string ArchivoZIP, string[] Archivos, string NivelCompresion, bool SinRutas)
        {
            var opciones = new ZipWriterOptions(CompressionType.Deflate);
            if (!string.IsNullOrEmpty(NivelCompresion))
                opciones.DeflateCompressionLevel = (CompressionLevel)int.Parse(NivelCompresion);

            using (ZipArchive zip = ZipArchive.Create())
            {
                foreach (string patron in Archivos)
                {
                    string carpeta = Path.GetDirectoryName(patron);
                    if (!Directory.Exists(carpeta))
                        continue;
                    foreach (string archivo in Directory.GetFiles(carpeta, Path.GetFileName(patron)))
                    {
                        string nombre = SinRutas ? Path.GetFileName(archivo) : archivo.Substring(Path.GetPathRoot(archivo).Length);
                        zip.AddEntry(nombre.Replace('\\', '/'), new FileInfo(archivo));
                    }
                }
                using (FileStream salida = File.Create(ArchivoZIP))
                    zip.SaveTo(salida, opciones);
            }
        }

        private IArchive Abrir()
        {
            return ArchiveFactory.Open(Archivo, new ReaderOptions { LookForHeader = true });
        }

        private static ArchivoComprimido Extraer(IArchiveEntry Entrada, string RutaInterna, string Destino)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Destino));
            using (FileStream salida = File.Create(Destino))
                Entrada.WriteTo(salida);
            return new ArchivoComprimido { Nombre = Path.GetFileName(RutaInterna), ArchivoDestino = new FileInfo(Destino) };
        }

        /// <summary>
        /// Ruta interna con el separador de esta máquina.
        /// </summary>
        private static string Normalizar(string Ruta)
        {
            return Ruta.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
        }
    }
}
