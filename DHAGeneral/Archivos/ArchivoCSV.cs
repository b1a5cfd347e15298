using System;
using System.IO;
using System.Text;

namespace DHAGeneral.Archivos
{
    /// <summary>
    /// Archivo de texto con un registro por línea y los campos separados por Separador.
    /// Los campos del registro leído se numeran desde 1.
    /// </summary>
    public class ArchivoCSV : IDisposable
    {
        private readonly string rutaArchivo;
        private StreamReader lector;
        private string[] campos = new string[0];

        public char Separador { get; set; }

        public ArchivoCSV(string Directorio, string NombreArchivo)
        {
            rutaArchivo = Path.Combine(Directorio, NombreArchivo);
            Separador = ',';
        }

        public FileInfo DatosArchivo
        {
            get { return new FileInfo(rutaArchivo); }
        }

        public string getNombreArchivo()
        {
            return Path.GetFileName(rutaArchivo);
        }

        public void AbrirArchivo()
        {
            CerrarArchivo();
            lector = new StreamReader(rutaArchivo, Encoding.GetEncoding(437));
        }

        public void CerrarArchivo()
        {
            if (lector != null)
            {
                lector.Dispose();
                lector = null;
            }
        }

        /// <summary>
        /// Lee la siguiente línea no vacía; devuelve false al final del archivo.
        /// </summary>
        public bool LeerRegistro()
        {
            string linea;
            do
            {
                linea = lector.ReadLine();
                if (linea == null)
                {
                    campos = new string[0];
                    return false;
                }
            } while (linea.Trim().Length == 0);

            campos = linea.Split(Separador);
            return true;
        }

        /// <summary>
        /// Campo número Numero (desde 1) del registro leído, sin espacios; vacío si no lo tiene.
        /// </summary>
        public string getCampoDelArray(int Numero)
        {
            return Numero >= 1 && Numero <= campos.Length ? campos[Numero - 1].Trim() : "";
        }

        public void Dispose()
        {
            CerrarArchivo();
        }
    }
}
