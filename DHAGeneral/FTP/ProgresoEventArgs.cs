/*
 * Defines the handler type and the argument object that ManejoFTP passes to its progress and
 * completion events. Each argument is immutable once built.
 */
using System;

namespace DHAGeneral.FTP
{
    /// <summary>
    /// The sender is typed as ManejoFTP, not object, so handlers get the client without casting.
    /// </summary>
    public delegate void ProgresoFTPEventHandler(ManejoFTP sender, ProgresoEventArgs e);

    /// <summary>
    /// Avance de una transferencia: bytes movidos, tiempo transcurrido y, al terminar, el error si lo hubo.
    /// </summary>
    public class ProgresoEventArgs : EventArgs
    {
        public string Archivo { get; private set; }
        public long BytesTransferidos { get; private set; }
        public long BytesTotales { get; private set; }
        public TimeSpan TiempoTranscurrido { get; private set; }
        public Exception Excepcion { get; private set; }

        public ProgresoEventArgs(string Archivo, long BytesTransferidos, long BytesTotales, TimeSpan TiempoTranscurrido, Exception Excepcion = null)
        {
            this.Archivo = Archivo;
            this.BytesTransferidos = BytesTransferidos;
            this.BytesTotales = BytesTotales;
            this.TiempoTranscurrido = TiempoTranscurrido;
            this.Excepcion = Excepcion;
        }

        public override string ToString()
        {
            // Integer division truncates, so 1500 of 4000 bytes gives 37%. With a total of 0, the
            // percentage is left out instead of dividing by zero.
            string porcentaje = BytesTotales > 0 ? " (" + (BytesTransferidos * 100 / BytesTotales) + "%)" : "";
            // hh is only the hours part, so whole days are not shown.
            return BytesTransferidos + " de " + BytesTotales + " bytes" + porcentaje + " en " + TiempoTranscurrido.ToString(@"hh\:mm\:ss");
        }
    }
}
