/*
 * Holds three integers, Linea, Posicion and Tamano, which only the constructor sets; the private
 * setters keep them fixed afterwards.
 */
namespace vFrmFact.Model
{
    class LinePosSize
    {
        public int Linea { get; private set; }
        public int Posicion { get; private set; }
        public int Tamano { get; private set; }
        public LinePosSize(int Linea, int Posicion, int Tamano)
        {
            this.Linea = Linea;
            this.Posicion = Posicion;
            this.Tamano = Tamano;
        }
    }
}
