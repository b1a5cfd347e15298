using System.Linq;

namespace vFrmFact.Model
{
    /// <summary>
    /// The right-hand totals box: a title row and seven totals rows. ToString is the text of all
    /// rows, which is what CHICHE compares to tell a new box from the one on screen.
    /// </summary>
    public class CHICHETotalesDerecha : ModelBase
    {
        private TotalesCuadroDerecho _titulo;
        private TotalesCuadroDerecho _total1;
        private TotalesCuadroDerecho _total2;
        private TotalesCuadroDerecho _total3;
        private TotalesCuadroDerecho _total4;
        private TotalesCuadroDerecho _total5;
        private TotalesCuadroDerecho _total6;
        private TotalesCuadroDerecho _total7;

        public TotalesCuadroDerecho Titulo { get { return _titulo; } set { Asignar(ref _titulo, value); } }
        public TotalesCuadroDerecho Total1 { get { return _total1; } set { Asignar(ref _total1, value); } }
        public TotalesCuadroDerecho Total2 { get { return _total2; } set { Asignar(ref _total2, value); } }
        public TotalesCuadroDerecho Total3 { get { return _total3; } set { Asignar(ref _total3, value); } }
        public TotalesCuadroDerecho Total4 { get { return _total4; } set { Asignar(ref _total4, value); } }
        public TotalesCuadroDerecho Total5 { get { return _total5; } set { Asignar(ref _total5, value); } }
        public TotalesCuadroDerecho Total6 { get { return _total6; } set { Asignar(ref _total6, value); } }
        public TotalesCuadroDerecho Total7 { get { return _total7; } set { Asignar(ref _total7, value); } }

        public override string ToString()
        {
            return string.Join("\n", new[] { Titulo, Total1, Total2, Total3, Total4, Total5, Total6, Total7 }.Select(r => r == null ? "" : r.ToString()));
        }
    }
}
