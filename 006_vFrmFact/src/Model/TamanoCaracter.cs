/*
 * Holds a character height and width that can only be changed together through setValores.
 */
namespace vFrmFact.Model
{
    public class TamanoCaracter
    {
        public double Alto { get; private set; }
        public double Ancho { get; private set; }

        public void setValores(double Alto, double Ancho)
        {
            this.Alto = Alto;
            this.Ancho = Ancho;
        }
    }
}
