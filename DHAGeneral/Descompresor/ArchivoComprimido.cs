using System.IO;

namespace DHAGeneral.Descompresor
{
    /// <summary>
    /// Un archivo extraído: su nombre, su ruta dentro del comprimido y dónde quedó.
    /// </summary>
    public class ArchivoComprimido
    {
        public string Nombre { get; set; }
        public string RutaInterna { get; set; }
        public FileInfo ArchivoDestino { get; set; }
    }
}
