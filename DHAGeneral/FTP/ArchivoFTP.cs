using System;
using System.IO;

namespace DHAGeneral.FTP
{
    /// <summary>
    /// Un archivo del servidor (carpeta y nombre, tamaño y fecha) y la carpeta local adonde se descarga.
    /// </summary>
    public class ArchivoFTP
    {
        public string DirectorioFTP { get; private set; }
        public string Nombre { get; private set; }
        public int Tamano { get; set; }
        public DateTime Fecha { get; set; }
        public string DirectorioDestino { get; set; }

        public ArchivoFTP(ManejoFTP Servidor, string DirectorioFTP, string Nombre, int Tamano, DateTime Fecha)
        {
            this.DirectorioFTP = DirectorioFTP ?? "";
            this.Nombre = Nombre;
            this.Tamano = Tamano;
            this.Fecha = Fecha;
            this.DirectorioDestino = "";
        }

        public string getRutaCompletaDestinoArchivo()
        {
            return Path.Combine(DirectorioDestino, Nombre);
        }

        /// <summary>
        /// Ruta del archivo dentro del servidor, p. ej. "transfer/DI261214.RAR".
        /// </summary>
        public string getRutaFTP()
        {
            return DirectorioFTP.Length > 0 ? DirectorioFTP.TrimEnd('/') + "/" + Nombre : Nombre;
        }
    }
}
