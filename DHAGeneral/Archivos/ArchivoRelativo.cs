using System;
using System.IO;
using System.Text;

namespace DHAGeneral.Archivos
{
    /// <summary>
    /// Archivo de registros de largo fijo (archivo relativo de DOS), en la página de códigos 437.
    /// Los registros se numeran desde 1; leer o grabar un registro avanza al siguiente.
    /// </summary>
    public class ArchivoRelativo : IDisposable
    {
        protected static readonly Encoding CodigoDOS = Encoding.GetEncoding(437);

        protected FileStream Archivo;
        protected byte[] Registro;
        protected int RegistroNumero = 1;

        public string Directorio { get; private set; }
        public string NombreArchivo { get; private set; }
        public int LargoRegistro { get; private set; }

        public ArchivoRelativo(string Directorio, string NombreArchivo, int LargoRegistro)
        {
            this.Directorio = Directorio;
            this.NombreArchivo = NombreArchivo;
            this.LargoRegistro = LargoRegistro;
            this.Registro = new byte[LargoRegistro];
            LimpiarRegistro();
        }

        /// <summary>
        /// Ruta del archivo con el separador de esta máquina (las rutas de los llamadores usan '\').
        /// </summary>
        public string getRutaArchivo()
        {
            return Path.Combine(Directorio, NombreArchivo).Replace('\\', Path.DirectorySeparatorChar);
        }

        public bool ExisteArchivo()
        {
            return File.Exists(getRutaArchivo());
        }

        public bool ArchivoAbierto()
        {
            return Archivo != null;
        }

        /// <summary>
        /// Abre el archivo existente para leer, sin impedir que otro programa lo siga grabando.
        /// </summary>
        public virtual void AbrirArchivo()
        {
            Abrir(FileMode.Open, FileAccess.Read);
        }

        protected void Abrir(FileMode Modo, FileAccess Acceso)
        {
            CerrarArchivo();
            Archivo = new FileStream(getRutaArchivo(), Modo, Acceso, FileShare.ReadWrite);
            RegistroNumero = 1;
        }

        public void CerrarArchivo()
        {
            if (Archivo != null)
            {
                Archivo.Dispose();
                Archivo = null;
            }
        }

        public void setRegistroNumero(int Numero)
        {
            RegistroNumero = Numero;
        }

        /// <summary>
        /// Lee el registro actual; devuelve false pasado el final del archivo.
        /// Un registro incompleto al final se completa con espacios.
        /// </summary>
        public bool LeerRegistro()
        {
            LimpiarRegistro();
            Archivo.Seek((long)(RegistroNumero - 1) * LargoRegistro, SeekOrigin.Begin);
            int leidos = 0, n;
            while (leidos < LargoRegistro && (n = Archivo.Read(Registro, leidos, LargoRegistro - leidos)) > 0)
                leidos += n;
            if (leidos == 0)
                return false;
            RegistroNumero++;
            return true;
        }

        /// <summary>
        /// Texto del registro leído desde la posición (base 0), sin los espacios ni nulos de los extremos.
        /// </summary>
        public string Campo(int Posicion, int Largo)
        {
            return CodigoDOS.GetString(Registro, Posicion, Largo).Trim(' ', '\0');
        }

        protected void LimpiarRegistro()
        {
            for (int i = 0; i < Registro.Length; i++) Registro[i] = (byte)' ';
        }

        public void Dispose()
        {
            CerrarArchivo();
        }
    }
}
