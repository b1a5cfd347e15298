/*
 * Reads credential records from the CLAVESDR relative file in H:\MAESTROS. Each public property
 * reads one fixed record number, 1 to 5, and returns it as a ClaveDrogueria. Every read opens the
 * file, reads the record, closes it and disposes the object, so nothing stays open between
 * properties.
 */
using System;
using DHAGeneral.Archivos;

namespace PrireBex.Descargas
{
    internal class ArchivoCLAVESDR : ArchivoRelativo
    {
        public ClaveDrogueria DrogueriaSur { get { return this.DatosDrogueria(1); } }
        public ClaveDrogueria DrogueriaDelSud { get { return this.DatosDrogueria(2); } }
        public ClaveDrogueria DrogueriaMonroe { get { return this.DatosDrogueria(3); } }
        public ClaveDrogueria DrogueriaKellerhoff { get { return this.DatosDrogueria(4); } }
        public ClaveDrogueria DrogueriaSuizo { get { return this.DatosDrogueria(5); } }

        public ArchivoCLAVESDR() : base(@"H:\MAESTROS", "CLAVESDR", 38) { }

        private ClaveDrogueria DatosDrogueria(int Registro)
        {
            ClaveDrogueria c = new ClaveDrogueria();
            try
            {
                AbrirArchivo();
                setRegistroNumero(Registro);
                LeerRegistro();

                string usuario = Campo(0, 18);
                string clave = Campo(18, 18);
                string funcion = "";
                // A key stored as "ABC|xyz" yields Funcion "ABC" and Clave "xyz"; without a '|'
                // the whole field is the key and Funcion stays empty.
                if (clave.Contains("|"))
                {
                    int position = clave.IndexOf('|');
                    funcion = clave.Substring(0, position);
                    clave = clave.Substring(position + 1);
                }

                c.Usuario = usuario;
                c.Clave = clave;
                c.Funcion = funcion;
                if (!String.IsNullOrEmpty(usuario)) c.DatosValidos = true;
                
                CerrarArchivo();
                c.Leyo = true;
            }
            catch (Exception Ex)
            {
                // Any failure leaves both flags false, so callers check DatosValidos before using
                // the values.
                c.Leyo = false;
                c.DatosValidos = false;
            }
            finally { this.Dispose(); }
            return c;
        }
    }
}
