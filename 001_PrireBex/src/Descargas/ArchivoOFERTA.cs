/*
 * Writes offer records into the fixed-length file OFERTASD.<extension>, 28 characters per record:
 * '|', a 13-digit barcode, '|', a 4-digit discount, '|', a 3-digit minimum quantity, '|', a
 * one-letter application code, '|' and CRLF. The write-only properties each place a value at its
 * offset, and GrabarOFERTA fills every field before writing the record.
 */
using System;
using DHAGeneral.Archivos;

namespace PrireBex.Descargas
{
    internal class ArchivoOFERTA : ArchivoRelativoRW
    {
        public enum E_TipoAplicacionOferta
        {
            Publico,
            Costo,
            Bonificado,
            Especial
        }

        public ArchivoOFERTA(string Directorio, string Extension) : base(Directorio, "OFERTASD." + Extension, 28) { }

        public string Sep0 { set { setCampo(value, 0, 1); } }
        public string Barras { set { setCampo(CodigoBarra(value), 1, 13); } }
        public string Sep1 { set { setCampo(value, 14, 1); } }
        /// <summary>
        /// A whole percent is multiplied by 100 and written in four digits, so 15 becomes "1500".
        /// </summary>
        public int DescuentoEntero { set { setCampo((value * 100).ToString("0000"), 15, 4); } }
        /// <summary>
        /// Two digits on each side with the decimal separator removed: 12.5 gives "12.50", then
        /// "1250", the same layout as DescuentoEntero.
        /// </summary>
        public decimal Descuento { set { setCampo(value.ToString("00.00").Remove(2,1), 15, 4); } }
        public string Sep2 { set { setCampo(value, 19, 1); } }
        public int CantidadMinima { set { setCampo((value).ToString("000"), 20, 3); } }
        public string Sep3 { set { setCampo(value, 23, 1); } }
        public E_TipoAplicacionOferta AplicacionOferta
        {
            set
            {
                // Publico, and any value other than the three below, is written as "P".
                string codigoAplicacion = "P";
                if (value == E_TipoAplicacionOferta.Costo) codigoAplicacion = "C";
                else if (value == E_TipoAplicacionOferta.Bonificado) codigoAplicacion = "B";
                else if (value == E_TipoAplicacionOferta.Especial) codigoAplicacion = "E";
                setCampo(codigoAplicacion, 24, 1);
            }
        }
        public string Sep4 { set { setCampo(value, 25, 1); } }
        public string FinLinea { set { setCampo(value, 26, 2); } }

        public void GrabarOFERTA(string CodBarras, int Descuento, int CantidadMinima, E_TipoAplicacionOferta AplicacionOferta)
        {
            this.Barras = CodBarras;
            this.DescuentoEntero = Descuento;
            this.CantidadMinima = CantidadMinima;
            this.Sep0 = "|";
            this.Sep1 = "|";
            this.Sep2 = "|";
            this.Sep3 = "|";
            this.Sep4 = "|";
            this.AplicacionOferta = AplicacionOferta;
            this.FinLinea = "\r\n";
            this.GrabarRegistro();
        }

        /// <summary>
        /// Writes the same record as the integer overload, but the discount may carry two decimals.
        /// </summary>
        public void GrabarOFERTA(string CodBarras, decimal Descuento, int CantidadMinima, E_TipoAplicacionOferta AplicacionOferta)
        {
            this.Barras = CodBarras;
            this.Descuento = Descuento;
            this.CantidadMinima = CantidadMinima;
            this.Sep0 = "|";
            this.Sep1 = "|";
            this.Sep2 = "|";
            this.Sep3 = "|";
            this.Sep4 = "|";
            this.AplicacionOferta = AplicacionOferta;
            this.FinLinea = "\r\n";
            this.GrabarRegistro();
        }

        /// <summary>
        /// Normalizes a barcode to 13 characters: "123" is left-padded to "0000000000123", a
        /// 14-character code loses its first character, and a longer one keeps its first 13.
        /// </summary>
        private string CodigoBarra(string CodigoBarra)
        {
            //Verifica que no le haya agregado el 7 al principio.
            if (CodigoBarra.Length == 14 && CodigoBarra.StartsWith("777")) CodigoBarra = CodigoBarra.Substring(1);

            CodigoBarra = CodigoBarra.PadLeft(13, '0');
            if (CodigoBarra.Length == 14) CodigoBarra = CodigoBarra.Substring(1);
            else if (CodigoBarra.Length > 14) CodigoBarra = CodigoBarra.Substring(0, 13);

            return CodigoBarra;
        }

        public void VolverANTComoValido()
        {
            this.getRutaArchivo();
        }
    }
}
