using System.IO;

namespace DHAGeneral.Archivos
{
    /// <summary>
    /// Archivo relativo que además se graba: los campos se arman en el registro y GrabarRegistro
    /// lo escribe en la posición actual.
    /// </summary>
    public class ArchivoRelativoRW : ArchivoRelativo
    {
        public ArchivoRelativoRW(string Directorio, string NombreArchivo, int LargoRegistro)
            : base(Directorio, NombreArchivo, LargoRegistro) { }

        /// <summary>
        /// Abre el archivo existente para leer y grabar.
        /// </summary>
        public override void AbrirArchivo()
        {
            Abrir(FileMode.Open, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Abre el archivo para grabar, creándolo si no existe.
        /// </summary>
        public void AbrirArchivoParaEscritura()
        {
            Directory.CreateDirectory(Directorio);
            Abrir(FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Pone el valor en el registro, completado con espacios o cortado al largo del campo.
        /// </summary>
        public void setCampo(string Valor, int Posicion, int Largo)
        {
            byte[] bytes = CodigoDOS.GetBytes((Valor ?? "").PadRight(Largo));
            System.Array.Copy(bytes, 0, Registro, Posicion, Largo);
        }

        public void GrabarRegistro()
        {
            Archivo.Seek((long)(RegistroNumero - 1) * LargoRegistro, SeekOrigin.Begin);
            Archivo.Write(Registro, 0, LargoRegistro);
            Archivo.Flush();
            RegistroNumero++;
        }

        public int getCantidadRegistros()
        {
            long largo = Archivo != null ? Archivo.Length : new FileInfo(getRutaArchivo()).Length;
            return (int)(largo / LargoRegistro);
        }
    }
}
