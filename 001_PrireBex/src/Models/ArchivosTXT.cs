/*
 * Reads the '|'-separated archivos.txt in the service folder. It exposes fields 1 to 3 of the
 * current line as a path, a date and a size, along with the file's own last write time.
 */
using System;
using System.Globalization;
using PrireBex.Infrastructure;
using DHAGeneral.Archivos;

namespace PrireBex.Models
{
    public class ArchivosTXT : ArchivoCSV
    {
        public ArchivosTXT(): base(Ambiente.RutaServicio, "archivos.txt") { this.Separador = '|'; }

        public string Ruta { get { return getCampoDelArray(1); } }
        public DateTime Fecha
        {
            get
            {
                DateTime retorno;
                string rutaDatetime = getCampoDelArray(2);
                // The date is parsed with es-AR rules, day before month, and an unparsable value
                // gives DateTime.MinValue; an unparsable size gives 0.
                if(DateTime.TryParse(rutaDatetime, new CultureInfo("es-AR", false), DateTimeStyles.NoCurrentDateDefault, out retorno)) return retorno;
                else return DateTime.MinValue;
            }
        }
        public int Tamano 
        {
            get
            {
                int retorno;
                string rutaTamano = getCampoDelArray(3);
                if (int.TryParse(rutaTamano, out retorno)) return retorno;
                else return 0;
            }
        }
        
        internal DateTime getFechaArchivo()
        {
            return this.DatosArchivo.LastWriteTime;
        }
    }
}
