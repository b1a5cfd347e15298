/*
 * Tracks whether a PID is current and the last CHICHE value, which reads as "23" whenever nothing
 * has been stored.
 */
namespace vFrmFact.Model
{
    internal class PIDVelralix
    {
        private string _ultimoChiche;
        public bool EsPIDActual { get; set; }
        public string UltimoCHICHE
        {
            get
            {
                if (_ultimoChiche != null)
                {
                    return _ultimoChiche;
                }
                else
                {
                    return "23";
                }
            }
            // A null assignment is stored as "23", so the getter's own fallback applies only
            // before the first assignment.
            set { if (value == null)
            {
                this._ultimoChiche = "23";
            } else _ultimoChiche  = value; }
        }    
    }
}
