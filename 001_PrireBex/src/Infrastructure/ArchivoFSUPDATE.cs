/*
 * Wraps a log file as fixed records of 143 characters, which are the 141-character lines
 * ServiceLoggeo writes plus CRLF. It stores the total record count in the first 10 characters of
 * record 1.
 */
using System;
using DHAGeneral.Archivos;

namespace PrireBex.Infrastructure
{
    public class ArchivoFSUPDATE : ArchivoRelativoRW
    {
        public ArchivoFSUPDATE(string Ruta, string Nombre) : base(Ruta, Nombre, 143) { }

        public string CantidadRegistro
        {
            get { return Campo(0, 10); }
            set { setCampo(value, 0, 10); }
        }

        public void GrabarCantidadDeRegistros()
        {
            try
            {
                AbrirArchivo();
                setRegistroNumero(1);
                LeerRegistro();
                setRegistroNumero(1);
                // A count of 57 is written as "0000000057"; failures are ignored and the object is
                // always disposed.
                CantidadRegistro = getCantidadRegistros().ToString("0000000000");
                GrabarRegistro();
                CerrarArchivo();
            }
            catch (Exception) { }
            finally { this.Dispose(); }
        }
    }
}
