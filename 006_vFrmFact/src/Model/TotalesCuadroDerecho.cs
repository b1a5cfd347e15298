/*
 * Holds one row of a totals table. Renglon tags the row as Nada, Titulo or Totales, the other
 * columns are plain strings, and ToString returns TextoCompleto, so anything that displays the row
 * through ToString shows that text.
 */
namespace vFrmFact.Model
{
    public class TotalesCuadroDerecho
    {
        public enum TipoRenglon
        {
            Nada, Titulo, Totales
        }
        public TipoRenglon Renglon { get; set; }
        public string Prod { get; set; }
        public string Unid { get; set; }
        public string Ptos { get; set; }
        public string SubTotal1 { get; set; }
        public string SubTotal2 { get; set; }
        public string SubTotal3 { get; set; }
        public string TextoCompleto { get; set; }
        public override string ToString()
        {
            return TextoCompleto;
        }
    }
}
