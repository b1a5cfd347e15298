/*
 * Holds one credential record: user, key, optional function, and whether it was read and is valid.
 */
namespace PrireBex.Descargas
{
    public class ClaveDrogueria
    {
        public bool Leyo { get; set; }
        public bool DatosValidos { get; set; }

        public string Usuario { get; set; }
        public string Clave { get; set; }
        public string Funcion { get; set; }
    }
}
