/*
 * Holds the text and flags of the current product row for display. Each property keeps a private
 * backing field and passes every write to ModelBase's Asignar, together with that field by
 * reference, so whatever Asignar does on a change applies alike to all of them. Nothing here reads
 * or parses the values, so whoever fills the row converts them to text first.
 */
namespace vFrmFact.Model
{
    /// <summary>
    /// The product row the terminal is on (the renglón box): its data as the overlay shows it.
    /// </summary>
    public class CHICHERenglon : ModelBase
    {
        /// <summary>
        /// Text fields start as empty strings, so a fresh row shows blanks instead of null until it
        /// is filled.
        /// </summary>
        private string _troquel = "";
        private string _nombre = "";
        private string _accionTerapeutica = "";
        private string _asociacion = "";
        private string _proveedor = "";
        private string _psicofarmaco = "";
        private string _precioUnidad = "";
        private string _existencia = "";
        private string _faltas = "";
        private string _diasStock = "";
        private string _promVtaUlt = "";
        private string _stockMinimo = "";
        private string _existenciasDer = "";
        private string _pedir = "";
        private string _promDiario = "";
        private string _ventasDelAno = "";
        private string _mensajeCobertura = "";
        private string _mensajeCoberturaTotal = "";
        private string _coberturaPorOdontologo = "";
        /// <summary>
        /// The flags start false until the row is filled.
        /// </summary>
        private bool _recetaArchivada;
        private bool _pedirNada;
        private bool _pedirSin;
        private bool _pedirSobre;

        /// <summary>
        /// A new property should follow the same shape, reading the field in the getter and calling
        /// Asignar with ref in the setter, or it will bypass whatever Asignar does.
        /// </summary>
        public string Troquel { get { return _troquel; } set { Asignar(ref _troquel, value); } }
        public string Nombre { get { return _nombre; } set { Asignar(ref _nombre, value); } }
        public string AccionTerapeutica { get { return _accionTerapeutica; } set { Asignar(ref _accionTerapeutica, value); } }
        public string Asociacion { get { return _asociacion; } set { Asignar(ref _asociacion, value); } }
        public string Proveedor { get { return _proveedor; } set { Asignar(ref _proveedor, value); } }
        public string Psicofarmaco { get { return _psicofarmaco; } set { Asignar(ref _psicofarmaco, value); } }
        /// <summary>
        /// Price, stock and sales figures are strings, so any number format, such as a decimal
        /// comma, is kept exactly as given.
        /// </summary>
        public string PrecioUnidad { get { return _precioUnidad; } set { Asignar(ref _precioUnidad, value); } }
        public string Existencia { get { return _existencia; } set { Asignar(ref _existencia, value); } }
        public string Faltas { get { return _faltas; } set { Asignar(ref _faltas, value); } }
        public string DiasStock { get { return _diasStock; } set { Asignar(ref _diasStock, value); } }
        public string PromVtaUlt { get { return _promVtaUlt; } set { Asignar(ref _promVtaUlt, value); } }
        public string StockMinimo { get { return _stockMinimo; } set { Asignar(ref _stockMinimo, value); } }
        public string ExistenciasDer { get { return _existenciasDer; } set { Asignar(ref _existenciasDer, value); } }
        public string Pedir { get { return _pedir; } set { Asignar(ref _pedir, value); } }
        public string PromDiario { get { return _promDiario; } set { Asignar(ref _promDiario, value); } }
        public string VentasDelAno { get { return _ventasDelAno; } set { Asignar(ref _ventasDelAno, value); } }
        public string MensajeCobertura { get { return _mensajeCobertura; } set { Asignar(ref _mensajeCobertura, value); } }
        public string MensajeCoberturaTotal { get { return _mensajeCoberturaTotal; } set { Asignar(ref _mensajeCoberturaTotal, value); } }
        public string CoberturaPorOdontologo { get { return _coberturaPorOdontologo; } set { Asignar(ref _coberturaPorOdontologo, value); } }
        public bool RecetaArchivada { get { return _recetaArchivada; } set { Asignar(ref _recetaArchivada, value); } }
        /// <summary>
        /// PedirNada, PedirSin and PedirSobre are three separate flags, and nothing in this class
        /// keeps more than one of them from being true at once.
        /// </summary>
        public bool PedirNada { get { return _pedirNada; } set { Asignar(ref _pedirNada, value); } }
        public bool PedirSin { get { return _pedirSin; } set { Asignar(ref _pedirSin, value); } }
        public bool PedirSobre { get { return _pedirSobre; } set { Asignar(ref _pedirSobre, value); } }
    }
}
