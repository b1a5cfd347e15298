using System.Globalization;
using vFrmFact.Infrastructure;
using vFrmFact.Model;

namespace DHAGeneral.Archivos.ViewModel
{
    /// <summary>
    /// The CHICHE file (C:\JHA\CHICHE) that the terminal writes after each keystroke on its sales
    /// screen and the overlay reads: one record of 1055 bytes in code page 437, with the fields
    /// laid out for the terminal's 80 x 25 screen. Positions are 0-based:
    ///   0  Tipo (2): box on the right, "TD" totals, "23" coverage totals, "SC" without coverage
    ///   2  Linea, Posicion, Tamano of the product row on the screen (2 digits each, 1-based)
    ///   8  TipoPrecio (1): "G" big price, "O" price hidden
    ///   9  Precio (12), 21 Cobertura (12): es-AR numbers ("12345,67"); blank means none
    ///  33  product row: Troquel 10, Nombre 40, AccionTerapeutica 30, Asociacion 30, Proveedor 20,
    ///      RecetaArchivada 1 ("A"), Psicotropico 1 ("P"/"E"), PrecioUnidad 10, Existencia 6,
    ///      Faltas 6, DiasStock 6, PromVtaUlt 10, StockMinimo 6, ExistenciasDer 6, Pedir 12,
    ///      PromDiario 8, VentasDelAno 6
    /// 241  Vendidas: 12 months of 6 characters, January first; all blank means no figures
    /// 313  MensajeIzq 38, MensajeIzqCUIDADO 38 (left box, columns 2-39), MensajeDer 36 (right box,
    ///      columns 42-77), MensajeCentral 78, MensajeCentralCAMOYTE 78, UltimoMensajeIzq 76,
    ///      MensajeCobertura 36, MensajeCoberturaTotal 36, MensajeOdontologo 36
    /// 765  TotalesDerecha: 8 rows of 36 (the title row, then Total1 to Total7)
    /// 1053 CR LF
    /// </summary>
    internal class ArchivoCHICHE : ArchivoRelativoRW
    {
        private const int Vendidas = 241, Totales = 765, AnchoCuadroDerecho = 36;

        public ArchivoCHICHE() : base(@"C:\JHA", "CHICHE", 1055) { }

        /// <summary>
        /// The text of the last record read; the overlay keeps it per terminal window.
        /// </summary>
        public string RegAnterior { get; private set; }

        /// <summary>
        /// Makes the next LeerRegistro report the record even if it did not change.
        /// </summary>
        public bool LeerDeTodosModos { get; set; }

        /// <summary>
        /// Reads the record; true when it differs from the last one read (or LeerDeTodosModos).
        /// </summary>
        public new bool LeerRegistro()
        {
            setRegistroNumero(1);
            if (!base.LeerRegistro()) return false;
            string registro = CodigoDOS.GetString(Registro);
            if (registro == RegAnterior && !LeerDeTodosModos) return false;
            RegAnterior = registro;
            LeerDeTodosModos = false;
            return true;
        }

        /// <summary>
        /// Puts a whole record (as RegAnterior returned it) to be written by GrabarRegistro.
        /// </summary>
        public void ColocarMemoria(string Memoria)
        {
            setRegistroNumero(1);
            setCampo(Memoria, 0, LargoRegistro);
        }

        public bool EsTotalesDerecha { get { return Campo(0, 2) == "TD"; } }
        public bool EsCobertura23 { get { return Campo(0, 2) == "23"; } }
        public bool EsSinCobertura { get { return Campo(0, 2) == "SC"; } }

        public LinePosSize PosicionRenglon
        {
            get
            {
                int linea, posicion, tamano;
                if (int.TryParse(Campo(2, 2), out linea) && int.TryParse(Campo(4, 2), out posicion) && int.TryParse(Campo(6, 2), out tamano) && linea > 0 && posicion > 0 && tamano > 0)
                    return new LinePosSize(linea, posicion, tamano);
                return null;
            }
        }

        public bool EsPrecioGrande { get { return Campo(8, 1) == "G"; } }
        public bool OcultarPrecio { get { return Campo(8, 1) == "O"; } }
        public decimal Precio { get { return Ambiente.StringToDecimal(Campo(9, 12)); } }
        public bool EsPrecioNulo { get { return Precio == 0; } }
        public decimal Cobertura { get { return Ambiente.StringToDecimal(Campo(21, 12)); } }
        public bool EsCoberturaNulo { get { return Campo(21, 12).Length == 0; } }

        public string RenglonTroquel { get { return Campo(33, 10); } }
        public string RenglonNombre { get { return Campo(43, 40); } }
        public string RenglonAccionTerapeutica { get { return Campo(83, 30); } }
        public string RenglonAsociacion { get { return Campo(113, 30); } }
        public string RenglonProveedor { get { return Campo(143, 20); } }
        public string RenglonRecetaArchivada { get { return Campo(163, 1); } }
        public string RenglonPsicotropico { get { return Campo(164, 1); } }
        public string RenglonPrecioUnidad { get { return Campo(165, 10); } }
        public string RenglonExistencia { get { return Campo(175, 6); } }
        public string RenglonFaltas { get { return Campo(181, 6); } }
        public string RenglonDiasStock { get { return Campo(187, 6); } }
        public string RenglonPromVtaUlt { get { return Campo(193, 10); } }
        public string RenglonStockMinimo { get { return Campo(203, 6); } }
        public string RenglonExistenciasDer { get { return Campo(209, 6); } }
        public string RenglonPedir { get { return Campo(215, 12); } }
        public string RenglonPromDiario { get { return Campo(227, 8); } }
        public string RenglonVentasDelAno { get { return Campo(235, 6); } }

        /// <summary>
        /// Units sold in the month (0 is January).
        /// </summary>
        public double VendidasEnMes(int Mes)
        {
            return (double)Ambiente.StringToDecimal(Campo(Vendidas + Mes * 6, 6));
        }

        public bool EsVendidasNulo { get { return Campo(Vendidas, 72).Length == 0; } }

        public string MensajeIzq { get { return Campo(313, 38); } }
        public string MensajeIzqCUIDADO { get { return Campo(351, 38); } }
        public string MensajeDer { get { return Campo(389, 36); } }
        public string MensajeCentral { get { return Campo(425, 78); } }
        public string MensajeCentralCAMOYTE { get { return Campo(503, 78); } }
        public string UltimoMensajeIzq { get { return Campo(581, 76); } }
        public bool HayMensajes { get { return UltimoMensajeIzq.Length > 0; } }
        public string MensajeCobertura { get { return Campo(657, 36); } }
        public string MensajeCoberturaTotal { get { return Campo(693, 36); } }
        public string MensajeOdontologo { get { return Campo(729, 36); } }

        public TotalesCuadroDerecho TotalesDerechoTitulo { get; private set; }
        public TotalesCuadroDerecho TotalesDerechoTotal1 { get; private set; }
        public TotalesCuadroDerecho TotalesDerechoTotal2 { get; private set; }
        public TotalesCuadroDerecho TotalesDerechoTotal3 { get; private set; }
        public TotalesCuadroDerecho TotalesDerechoTotal4 { get; private set; }
        public TotalesCuadroDerecho TotalesDerechoTotal5 { get; private set; }
        public TotalesCuadroDerecho TotalesDerechoTotal6 { get; private set; }
        public TotalesCuadroDerecho TotalesDerechoTotal7 { get; private set; }

        /// <summary>
        /// Builds the eight rows of the right-hand totals box from the record read.
        /// </summary>
        public void CargarRenglonesTotalesDerecho()
        {
            TotalesDerechoTitulo = RenglonTotales(0, TotalesCuadroDerecho.TipoRenglon.Titulo);
            TotalesDerechoTotal1 = RenglonTotales(1, TotalesCuadroDerecho.TipoRenglon.Totales);
            TotalesDerechoTotal2 = RenglonTotales(2, TotalesCuadroDerecho.TipoRenglon.Totales);
            TotalesDerechoTotal3 = RenglonTotales(3, TotalesCuadroDerecho.TipoRenglon.Totales);
            TotalesDerechoTotal4 = RenglonTotales(4, TotalesCuadroDerecho.TipoRenglon.Totales);
            TotalesDerechoTotal5 = RenglonTotales(5, TotalesCuadroDerecho.TipoRenglon.Totales);
            TotalesDerechoTotal6 = RenglonTotales(6, TotalesCuadroDerecho.TipoRenglon.Totales);
            TotalesDerechoTotal7 = RenglonTotales(7, TotalesCuadroDerecho.TipoRenglon.Totales);
        }

        private TotalesCuadroDerecho RenglonTotales(int Fila, TotalesCuadroDerecho.TipoRenglon Tipo)
        {
            string texto = CodigoDOS.GetString(Registro, Totales + Fila * AnchoCuadroDerecho, AnchoCuadroDerecho).TrimEnd();
            return new TotalesCuadroDerecho { Renglon = texto.Length == 0 ? TotalesCuadroDerecho.TipoRenglon.Nada : Tipo, TextoCompleto = texto };
        }
    }
}
