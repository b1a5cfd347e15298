/*
 * Wraps common file and folder operations so callers can copy, move or delete without preparing
 * folders first. Destination folders are created as needed and existing files are overwritten. The
 * IgnorarErrores flag decides whether an exception is swallowed or rethrown, and the folder
 * helpers build on the single-file ones.
 */
using System;
using System.IO;

namespace DHAGeneral.Archivos
{
    /// <summary>
    /// Operaciones de archivos y carpetas. Con IgnorarErrores en true, un error no sale de aquí.
    /// </summary>
    public static class ManejoArchivos
    {
        public static void EliminarArchivo(string Ruta, bool IgnorarErrores = true)
        {
            try
            {
                // A missing file is not an error, and the method just returns.
                if (File.Exists(Ruta))
                {
                    File.Delete(Ruta);
                }
            }
            catch (Exception)
            {
                if (!IgnorarErrores) throw;
            }
        }

        public static void CopiarArchivo(string Origen, string Destino, bool IgnorarErrores)
        {
            try
            {
                string carpeta = Path.GetDirectoryName(Destino);
                // A bare file name has no folder part, so no folder is created and the copy goes
                // relative to the current directory.
                if (!string.IsNullOrEmpty(carpeta)) Directory.CreateDirectory(carpeta);
                File.Copy(Origen, Destino, true);
            }
            catch (Exception)
            {
                if (!IgnorarErrores) throw;
            }
        }

        /// <summary>
        /// Copia el archivo a la carpeta con el mismo nombre, reemplazando el que hubiera.
        /// </summary>
        public static void CopiarArchivoACarpeta(string Archivo, string Carpeta)
        {
            // Passes false, so any copy failure reaches the caller.
            CopiarArchivo(Archivo, Path.Combine(Carpeta, Path.GetFileName(Archivo)), false);
        }

        public static void MoverArchivoACarpeta(string Archivo, string Carpeta)
        {
            string destino = Path.Combine(Carpeta, Path.GetFileName(Archivo));
            Directory.CreateDirectory(Carpeta);
            // File.Move fails if the destination exists, so that file is deleted first. Because
            // false is passed, a file that cannot be deleted stops the move with an exception.
            EliminarArchivo(destino, false);
            File.Move(Archivo, destino);
        }

        /// <summary>
        /// Deja la carpeta vacía: borra sus archivos y subcarpetas.
        /// </summary>
        public static void EliminarContenidoCarpeta(string Carpeta)
        {
            var dir = new DirectoryInfo(Carpeta);
            if (!dir.Exists) return;
            // Files are deleted with errors ignored, but a subfolder that cannot be deleted
            // throws.
            foreach (FileInfo archivo in dir.GetFiles())
                EliminarArchivo(archivo.FullName);
            foreach (DirectoryInfo sub in dir.GetDirectories())
                sub.Delete(true);
        }

        public static void CopiarCarpeta(DirectoryInfo Origen, DirectoryInfo Destino, bool IncluirSubcarpetas)
        {
            Destino.Create();
            foreach (FileInfo archivo in Origen.GetFiles())
                archivo.CopyTo(Path.Combine(Destino.FullName, archivo.Name), true);
            if (IncluirSubcarpetas)
                foreach (DirectoryInfo sub in Origen.GetDirectories())
                    CopiarCarpeta(sub, new DirectoryInfo(Path.Combine(Destino.FullName, sub.Name)), true);
        }
    }
}
