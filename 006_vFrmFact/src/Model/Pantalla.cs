/*
 * Passes a whole screen state as event data. This includes a CHICHE model, one visibility flag per
 * screen element, the screen position and size, an integer PID and two free strings. A receiver
 * can show or hide each element from the flags and place the window from Posicion.
 */
using System;
using System.Windows;

namespace vFrmFact.Model
{
    public class Pantalla : EventArgs
    {
        public bool PantallaVisible { get; set; }
        public CHICHE Chiche { get; set; }
        public bool RenglonVisible { get; set; }
        public bool CuadrosVisible { get; set; }
        public bool PrecioVisible { get; set; }
        public bool PrecioGrandeVisible { get; set; }
        public bool MensajeIzqVisible { get; set; }
        public bool MensajeCentralVisible { get; set; }
        public bool MensajeCentralCAMOYTEVisible { get; set; }
        public bool MensajeDerCUIDADOVisible { get; set; }
        public bool CuadroGrandeVisible { get; set; }

        public bool CuadroIzquierdoVisible { get; set; }
        public bool CuadroDerechoVisible { get; set; }
        public bool TotalesDerechaVisible { get; set; }
        public bool MovimientosVisible { get; set; }
        public bool VendidasVisible { get; set; }
        public bool SinMovimientosVisible { get; set; }
        public bool CoberturaVisible { get; set; }
        public bool Cobertura23Visible { get; set; }
        public bool SinCoberturaVisible { get; set; }
        public PosicionPantalla Posicion { get; set; }
        public bool DepuracionVisible { get; set; }

        public int PIDActual { get; set; }

        public string Memoria { get; set; }

        public string Grabo { get; set; }

        /// <summary>
        /// Posicion is created so callers can set its members at once. Chiche and both strings
        /// start null, and every flag starts false.
        /// </summary>
        public Pantalla()
        {
            Posicion = new PosicionPantalla();
        }
    }
}
