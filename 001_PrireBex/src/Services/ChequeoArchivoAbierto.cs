/*
 * Decides whether the VELRALIX data folders are in use. HayArchivosAbiertos first runs the system
 * openfiles tool and parses its CSV listing into ArchivoCompartido records, treating any
 * network-opened file under a MAESTROS or OBJETOS folder as in use. Only if none is found does it
 * ask HandleFiles for local handles in the same kind of folders. When both checks come back empty,
 * the FILEn.BAT user markers are deleted, and afterwards the FILES.DHA listing is rewritten from
 * whichever markers still exist. If either check throws, the count of existing markers becomes the
 * answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using PrireBex.Infrastructure;

namespace PrireBex.Services
{
    public class ChequeoArchivoAbierto
    {
        /// <summary>
        /// Rebuilt from scratch by each RefreshData call, so it only reflects the latest openfiles
        /// run.
        /// </summary>
        private List<ArchivoCompartido> _ArchivosAbiertos;
        /// <summary>
        /// Number of FILE1.BAT to FILE9.BAT markers found by the last GeneraListadoFilesBAT pass;
        /// used as the answer when a check throws.
        /// </summary>
        private int _FilesExistentes;
        /// <summary>
        /// Returns true when files are in use. Resultado means nothing is open throughout the
        /// method, which is why it is negated on return.
        /// </summary>
        public Boolean HayArchivosAbiertos()
        {
            Boolean Resultado = true;
            try
            {
                RefreshData();

                int Cant = _ArchivosAbiertos.Count;
                if (Cant > 0)
                {
                    int CantEnMaestrosObjetos = 0;
                    ISet<string> HostNames = new HashSet<string>();
                    foreach (ArchivoCompartido Archivo in _ArchivosAbiertos)
                    {
                        if (Archivo.EsCarpetaMAESTROS || Archivo.EsCarpetaOBJETOS)
                        {
                            CantEnMaestrosObjetos++;
                            if (!HostNames.Contains(Archivo.HostName))
                                HostNames.Add(Archivo.HostName);
                            Resultado = false;
                        }
                    }
                    if (CantEnMaestrosObjetos > 0)
                    {
                        // Logs only when the current second is a multiple of three, so repeated
                        // calls in quick succession do not repeat the warning every time.
                        if (DateTime.Now.Second % 3 == 0)
                        {
                            String S = "Hay " + CantEnMaestrosObjetos.ToString() + " archivos abiertos en la red! Chequee las PC's de la Red y dele Fin a todos los VELRALIX!!!";
                            ServiceLocator.ServicioLoggeo.LoggearInformacion(S);
                        }
                    }
                }

                // The local handle check runs only when no network-opened file was found, since
                // otherwise the answer is already true.
                if (Resultado)
                {
                    try
                    {
                        int CantLocal = HandleFiles.GetCantidadArchivosAbiertos(Ambiente.RutaVELRALIX);
                        Resultado = CantLocal == 0;
                        if (Resultado)
                            BorrarFiles();
                    }
                    catch (Exception ex)
                    {
                        ServiceLocator.ServicioLoggeo.LoggearError("Error al obtener los archivos abiertos localmente.", ex);
                        // Nothing is known of the local files: the FILEn.BAT markers decide below.
                        throw;
                    }
                }

                // la idea es que genere el listado viejo de files
                GeneraListadoFilesBAT();
            }
            catch (Exception)
            {
                // Reached when openfiles or the local check throws. For example, with FILE2.BAT
                // and FILE5.BAT present, _FilesExistentes becomes 2 and the method reports files
                // in use.
                GeneraListadoFilesBAT();
                return _FilesExistentes > 0;
            }
            return !Resultado;
        }

        /// <summary>
        /// Actualiza la lista de archivos abiertos
        /// </summary>
        private void RefreshData()
        {
            // A new list on each refresh means entries from earlier queries never linger.
            _ArchivosAbiertos = new List<ArchivoCompartido>();

            // regresa la ruta del sistema
            string fp = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\";

            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = fp + "openfiles.exe";
            proc.StartInfo.Arguments = @"/query /FO CSV /v";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = true;

            try
            {
                proc.Start();
                if (proc.StandardOutput != null)
                {
                    // Get the output stream.
                    string output = proc.StandardOutput.ReadToEnd().Trim().Replace("\"", "");
                    // Split the lines.
                    string[] lines = output.Split('\n');
                    // Find the data after the next line starting with "---"
                    int p = 2 + lines.ToList().FindIndex(x => x.Contains("---------"));
                    // FindIndex gives the index of the dashed separator line. If the separator is
                    // at index 3, p is 5 and parsing starts there, skipping the line right after
                    // the separator.
                    for (int i = p; i < lines.Count() && p > 0; i++)
                    {
                        String[] S = lines[i].Split(',');
                        // Rows with fewer than seven comma-separated fields are skipped. The first
                        // seven fields go to the constructor in order, with the time of the query
                        // used as the opening time.
                        if (S.Length >= 7)
                        {
                            ArchivoCompartido Archivo = new ArchivoCompartido(DateTime.Now, S[0], S[1], S[2], S[3], S[4], S[5], S[6]);
                            _ArchivosAbiertos.Add(Archivo);
                        }
                    }
                }
                // Waiting only after the output has been read to the end keeps the child process
                // from blocking on a full output pipe.
                proc.WaitForExit();
            }
            catch (Exception ex)
            {
                // The failure propagates to HayArchivosAbiertos, whose catch falls back to the
                // marker count.
                throw ex;
            }
            finally
            {
                try
                {
                    if (proc != null)
                        proc.Close();
                }
                catch (Exception)
                {
                    // No hay nada que hacer
                }
            }
        }

        private void GeneraListadoFilesBAT()
        {
            StreamWriter SW = null;
            string RutaF = Path.Combine(Ambiente.RutaVELRALIX, "SISTEMA");
            try
            {
                // Reset before the markers are checked, so the count reflects only this pass.
                _FilesExistentes = 0;
                // FILES.DHA is overwritten (append is false) using code page 437. If it cannot be
                // created, the catch leaves _FilesExistentes at zero.
                SW = new StreamWriter(Path.Combine(RutaF, "FILES.DHA"), false, Encoding.GetEncoding(437));
                for (Int32 index = 1; index < 10; index++)
                    GrabaFILEBAT(SW, RutaF, "FILE" + index.ToString() + ".BAT", index);
                SW.Close();
            }
            catch (Exception)
            {
                // no hay nada que hacer
            }
            finally
            {
                if (SW != null)
                    SW.Dispose();
            }
        }

        /// <summary>
        /// Graba el FILE de la posición indicada.
        /// </summary>
        /// <param name="SW"></param>
        /// <param name="Ruta"></param>
        /// <param name="Nombre"></param>
        /// <param name="Numero"></param>
        private void GrabaFILEBAT(StreamWriter SW, String Ruta, String Nombre, Int32 Numero)
        {
            String R = Path.Combine(Ruta, Nombre);
            if (File.Exists(R))
            {
                _FilesExistentes++;
                // One line per existing marker, naming its user number. For example, FILE3.BAT
                // writes user 3.
                SW.WriteLine("▌EL USUARIO " + Numero + " ESTA ACTIVO!▐");
            }
        }

        private void BorrarFiles()
        {
            try
            {
                String RutaF = Path.Combine(Ambiente.RutaVELRALIX, "SISTEMA") + "\\";
                // Deletes from FILE9 down to FILE1. An exception on one file stops the remaining
                // deletions and is swallowed.
                if (File.Exists(RutaF + "FILE9.BAT")) File.Delete(RutaF + "FILE9.BAT");
                if (File.Exists(RutaF + "FILE8.BAT")) File.Delete(RutaF + "FILE8.BAT");
                if (File.Exists(RutaF + "FILE7.BAT")) File.Delete(RutaF + "FILE7.BAT");
                if (File.Exists(RutaF + "FILE6.BAT")) File.Delete(RutaF + "FILE6.BAT");
                if (File.Exists(RutaF + "FILE5.BAT")) File.Delete(RutaF + "FILE5.BAT");
                if (File.Exists(RutaF + "FILE4.BAT")) File.Delete(RutaF + "FILE4.BAT");
                if (File.Exists(RutaF + "FILE3.BAT")) File.Delete(RutaF + "FILE3.BAT");
                if (File.Exists(RutaF + "FILE2.BAT")) File.Delete(RutaF + "FILE2.BAT");
                if (File.Exists(RutaF + "FILE1.BAT")) File.Delete(RutaF + "FILE1.BAT");
            }
            catch (Exception)
            {
                // no hay nada que hacer
            }
        }
    }

    class ArchivoCompartido
    {

        public DateTime Openedat { get; private set; }
        public String HostName { get; private set; }
        public int ID { get; private set; }
        public String UserName { get; private set; }
        public String Type { get; private set; }
        public int Locks { get; private set; }
        public E_TipoApertura OpenMode { get; private set; }
        public String FileFolder { get; private set; }

        public Boolean EsCarpetaOBJETOS { get; private set; }
        public Boolean EsCarpetaMAESTROS { get; private set; }

        public ArchivoCompartido(DateTime Openedat, String HostName, String ID, String UserName, String Type, String Locks, String OpenMode, String FileFolder)
        {
            this.Openedat = Openedat;
            this.HostName = HostName;
            int C = 0;
            // An ID or Locks value that does not parse stays at zero.
            if (int.TryParse(ID, out C)) this.ID = C;
            this.UserName = UserName;
            this.Type = Type;
            C = 0;
            if (int.TryParse(Locks, out C)) this.Locks = C;
            // Matches the Spanish and English labels exactly. Any other text falls back to
            // Lectura.
            if (OpenMode == "Lectura y escritura" || OpenMode == "Write + Read") this.OpenMode = E_TipoApertura.LecturaEscritura;
            else if (OpenMode == "Lectura" || OpenMode == "Read") this.OpenMode = E_TipoApertura.Lectura;
            else if (OpenMode == "Escritura" || OpenMode == "Write") this.OpenMode = E_TipoApertura.Escritura;
            else this.OpenMode = E_TipoApertura.Lectura;

            // Output lines were split on '\n' only, so the last field still carries the '\r' of a
            // CRLF line ending.
            FileFolder = FileFolder.TrimEnd('\r');
            this.FileFolder = FileFolder;

            // A case-sensitive match on backslash-delimited folder names, unlike the lower-cased
            // check in pArchivoAbierto.
            this.EsCarpetaMAESTROS = FileFolder.Contains(@"\MAESTROS\");
            this.EsCarpetaOBJETOS = FileFolder.Contains(@"\OBJETOS\");
        }

        public override string ToString()
        {
            String Cadena = FileFolder + " [" + UserName + "]-" + OpenMode.ToString();
            return Cadena;
        }
    }

    public static class HandleFiles
    {
        /// <summary>
        /// Shared by GetCantidadArchivosAbiertos and the pArchivoAbierto callback. Because it is
        /// static, calls must not overlap, or their counts would mix.
        /// </summary>
        private static int cant;

        /// <summary>
        /// Devuelve la cantidad de archivos abiertos localmente en la ruta indicada.
        /// </summary>
        /// <param name="Ruta">Ruta en la se quiere comprobar si hay o no archivos abiertos.</param>
        /// <returns>Cantidad de archivos abiertos.</returns>
        public static int GetCantidadArchivosAbiertos(string Ruta)
        {
            // Reset on every call so the count covers only this enumeration.
            cant = 0;
            // pArchivoAbierto is passed as the callback, and cant is read only after
            // GetOpenedFiles returns.
            HandleFilesNative.GetOpenedFiles(Ruta, HandleFilesNative.OF_TYPE.FILES_ONLY, pArchivoAbierto, System.UIntPtr.Zero);
            return cant;
        }

        public static void pArchivoAbierto(HandleFilesNative.OF_INFO_t OpenedFileInfo, IntPtr uUserContext)
        {
            // Lower-cased so the folder and name checks below ignore case.
            string filePath = OpenedFileInfo.lpFile.ToLower();
            if (OpenedFileInfo.dwPID != 0x04) // 0x04 es el Id del proceso de Windows System
                if (filePath.Contains(@"\maestros\") || filePath.Contains(@"\objetos\"))
                {
                    // Paths containing any of these fragments are not counted, even inside
                    // MAESTROS or OBJETOS.
                    if (!filePath.Contains("fsupdate") && !filePath.Contains("apagados.cob") && !filePath.Contains("itemfact") && !filePath.Contains("itemterm"))
                    {
                        ServiceLocator.ServicioLoggeo.LoggearInformacion("Archivo abierto localmente: " + filePath + " (PID: " + OpenedFileInfo.dwPID + ")");
                        cant++;
                    }
                }
        }
    }
}
