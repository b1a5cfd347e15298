using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace DHAGeneral.Archivos
{
    /// <summary>
    /// Guarda y lee un objeto [Serializable] entero en un archivo (formato binario de .NET).
    /// </summary>
    public static class Serializador
    {
        public static void GuardarObjeto(object Objeto, string Ruta)
        {
            using (var archivo = new FileStream(Ruta, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(archivo, Objeto);
            }
        }

        public static object LeerObjeto(string Ruta)
        {
            using (var archivo = new FileStream(Ruta, FileMode.Open, FileAccess.Read))
            {
                return new BinaryFormatter().Deserialize(archivo);
            }
        }
    }
}
