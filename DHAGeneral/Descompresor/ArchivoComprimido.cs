using System.IO;

namespace DHAGeneral.Descompresor
{
    /// <summary>
    /// Un archivo extraído: su nombre y dónde quedó.
    /// </summary>
    public class ArchivoComprimido
    {
        public string Nombre { get; set; }
        public FileInfo ArchivoDestino { get; set; }
    }
}
