/*
 * Groups a window's bounds, a character size and the margins of its text blocks.
 */
using System.Windows;

namespace vFrmFact.Model
{
    public class PosicionPantalla
    {
        public TamanoCaracter TamanoCaracter { get; set; }

        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Thickness MargenRenglon { get; set; }
        public Thickness MargenCuadros { get; set; }
        public Thickness MargenCuadroIzquierdo { get; set; }
        public Thickness MargenCuadroDerecho { get; set; }
        public Thickness MargenCuadroDerechoSinMovimientos { get; set; }

        /// <summary>
        /// Thickness is a struct, so these assignments give the all-zero default. MargenCuadros is
        /// not assigned but starts all zero as well.
        /// </summary>
        public PosicionPantalla()
        {
            this.TamanoCaracter = new TamanoCaracter();
            this.MargenRenglon = new Thickness();
            this.MargenCuadroIzquierdo = new Thickness();
            this.MargenCuadroDerecho = new Thickness();
            this.MargenCuadroDerechoSinMovimientos = new Thickness();

        }
    }
}
