/*
 * Holds the screen's display state as bindable properties: visibility flags, window placement, and
 * the borders of a row, a left box and a right box. The constructor fills in sample values in the
 * designer or starts hidden at run time. It then creates ServiceManejoCHICHE and subscribes to its
 * CambioDatosPantalla event. Each event passes a Pantalla: its flags are copied as they are, and
 * its Posicion is turned into border coordinates, with the character size used for the row. Every
 * setter notifies through the overridden RaisePropertyChanged, which stays silent at run time
 * unless Parametros.VisualizaCambios is set, so fields can change without the view being told.
 */
using GalaSoft.MvvmLight;
using static vFrmFact.Infrastructure.Ambiente;
using vFrmFact.Model;
using vFrmFact.Services;
using System.Windows;
using System;

namespace vFrmFact.ViewModel
{
    /// <summary>
    /// ViewModelLocator builds the instance. Most setters return early on an unchanged value, so an
    /// event that repeats the current state raises no notification for those properties.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the visibility flags; every screen-data event overwrites each of
        /// them.
        /// </summary>
        private bool _renglonVisible;
        private bool _cuadrosVisible;
        private bool _precioVisible;

        private bool _mensajeIzqVisible;
        private bool _mensajeCentralCAMOYTEVisible;
        private bool _mensajeDerCUIDADOVisible;
        private bool _mensajeCentralVisible;

        private bool _totalesDerechaVisible;
        private bool _cuadroGrandeVisible;
        private bool _cuadroIzquierdoVisible;
        private bool _cuadroDerechoVisible;

        private bool _movimientosVisible;
        private bool _vendidasVisible;
        private bool _sinMovimientosVisible;
        private bool _coberturaVisible;
        private bool _cobertura23Visible;
        private bool _sinCoberturaVisible;
        private bool _pantallaVisible;
        private bool _precioGrandeVisible;

        /// <summary>
        /// Holds the last timestamp string written by the handler; its setter decides when a
        /// notification goes out.
        /// </summary>
        private string _chequeoTamanoFuente;
        /// <summary>
        /// Window placement and size; in this class only the constructor sets these four.
        /// </summary>
        private double _left;
        private double _top;
        private double _width;
        private double _height;
        /// <summary>
        /// MargenRenglon and MargenCuadros are set only in design mode; the handler takes every
        /// margin from Pantalla.Posicion rather than from these four.
        /// </summary>
        private Thickness _margenRenglon;
        private Thickness _margenCuadros;
        private Thickness _margenCuadroIzquierdo;
        private Thickness _margenCuadroDerecho;
        /// <summary>
        /// The single TamanoCaracter instance this view model keeps. The setter writes into it
        /// instead of replacing it, so it stays non-null once the constructor has made it.
        /// </summary>
        private TamanoCaracter _tamanoCaracter;
        private bool _depuracionVisible;
        private string _pIDActual;
        private string _memoria;
        private string _grabo;

        /// <summary>
        /// Borders of the left box, right box and row, recomputed from Posicion on each screen-data
        /// event.
        /// </summary>
        private double _bordeIzqleft;
        private double _bordeIzqtop;
        private double _bordeIzqwidth;
        private double _bordeIzqheight;

        private double _bordeDerleft;
        private double _bordeDertop;
        private double _bordeDerwidth;
        private double _bordeDerheight;

        private double _bordeRenglonleft;
        private double _bordeRenglontop;
        private double _bordeRenglonwidth;
        private double _bordeRenglonheight;

        /// <summary>
        /// Two branches build the defaults: the designer gets a sample layout, while run time
        /// starts with the main parts hidden.
        /// </summary>
        public MainViewModel()
        {
            // Must come before any property is set, because the TamanoCaracter setter compares
            // against this instance and writes into it, and would throw on null.
            _tamanoCaracter = new TamanoCaracter();
            // Defaults for window and borders; later events overwrite the borders but never the
            // window placement.
            Top = 100;
            Left = 100;
            Width = 1400;
            Height = 700;
            BordeIzqWidth = 1400;
            BordeIzqHeight = 350;
            BordeDerWidth = 600;
            BordeDerHeight = 350;
            BordeRenglonHeight = 35; 
            BordeRenglonWidth = 650;
            // Modo Diseño
            if (IsInDesignMode)
            {
                PantallaVisible = true;
                DepuracionVisible = false;
                // The setter passes Alto first and Ancho second to setValores, so here 33 is the
                // character height and 18 its width; through the handler those sizes give a row 33
                // high and 18 * 39 = 702 wide.
                TamanoCaracter.setValores(33, 18);              
                RenglonVisible = true;
                CuadrosVisible = true;
                CuadroGrandeVisible = false;
                PrecioGrandeVisible = true;
                MensajeCentralCAMOYTEVisible = false;
                MensajeCentralVisible = false;
                CuadroIzquierdoVisible = true;
                PrecioVisible = true;
                MensajeIzqVisible = false;
                CuadroDerechoVisible = true;
                MovimientosVisible = false;
                VendidasVisible = false;
                SinMovimientosVisible = false;
                CoberturaVisible = false;
                Cobertura23Visible = false;
                SinCoberturaVisible = true;
                TotalesDerechaVisible = false;
                MensajeDerCUIDADOVisible = false;

                // Thickness takes left, top, right, bottom, so the sample row sits 10 from the top
                // with a 600 right and 650 bottom margin.
                MargenRenglon = new Thickness(0, 10, 600, 650);
                MargenCuadros = new Thickness(0, 100, 0, 250);

                // These design-mode row values replace the defaults set above: height 80 instead
                // of 35 and width 600 instead of 650.
                BordeRenglonTop = 50;
                BordeRenglonHeight = 80;

                BordeRenglonLeft = 10;
                BordeRenglonWidth = 600;

                BordeIzqTop = 0;
                BordeIzqHeight = 350;

                BordeIzqLeft = 0;
                BordeIzqWidth = 1400;

                
            }
            // Modo Ejecución
            else
            {
                // Every flag is false at run time until the first screen-data event supplies real
                // values.
                DepuracionVisible = false;
                PantallaVisible = false;  
                PrecioVisible = false;
                CuadroDerechoVisible = false;
                RenglonVisible = false;
                
            }
            // The handler is attached after the defaults, so each event from the service overrides
            // them. Chiche is read once here, and this class never reassigns it.
            ServCHICHE = new ServiceManejoCHICHE();
            ServCHICHE.CambioDatosPantalla += CHICHE_CambioDatosPantalla;
            Chiche = ServCHICHE.Chiche;
        }

        /// <summary>
        /// Runs on each screen-data change from the service. It copies the flags, then derives the
        /// row, left-box and right-box borders from Posicion.
        /// </summary>
        void CHICHE_CambioDatosPantalla(object sender, Pantalla DatosPantalla)
        {
            // Must come first: the row height and width below read the character size back through
            // this property.
            TamanoCaracter = DatosPantalla.Posicion.TamanoCaracter;
            // Flags are copied unchanged, except RenglonVisible and CuadrosVisible, which are
            // forced off further down when PantallaVisible is false.
            CuadroGrandeVisible = DatosPantalla.CuadroGrandeVisible;
            CuadroIzquierdoVisible = DatosPantalla.CuadroIzquierdoVisible;
            CuadroDerechoVisible = DatosPantalla.CuadroDerechoVisible;
            PrecioVisible = DatosPantalla.PrecioVisible;
            PrecioGrandeVisible = DatosPantalla.PrecioGrandeVisible;
            MensajeCentralCAMOYTEVisible = DatosPantalla.MensajeCentralCAMOYTEVisible;
            MensajeCentralVisible = DatosPantalla.MensajeCentralVisible;
            MensajeIzqVisible = DatosPantalla.MensajeIzqVisible;
            MensajeDerCUIDADOVisible = DatosPantalla.MensajeDerCUIDADOVisible;
            CoberturaVisible = DatosPantalla.CoberturaVisible;
            Cobertura23Visible = DatosPantalla.Cobertura23Visible;
            SinCoberturaVisible = DatosPantalla.SinCoberturaVisible;
            MovimientosVisible = DatosPantalla.MovimientosVisible;
            VendidasVisible = DatosPantalla.VendidasVisible;
            SinMovimientosVisible = DatosPantalla.SinMovimientosVisible;
            TotalesDerechaVisible = DatosPantalla.TotalesDerechaVisible;
            PantallaVisible = DatosPantalla.PantallaVisible;
            // Row top is the screen top plus the row margin's top; for example, Top 100 and margin
            // top 10 give 110. The row uses no left margin.
            BordeRenglonTop = DatosPantalla.Posicion.Top + DatosPantalla.Posicion.MargenRenglon.Top;
            BordeRenglonHeight = TamanoCaracter.Alto;
            BordeRenglonLeft = DatosPantalla.Posicion.Left;
            // Row width is 39 character widths: with Ancho 18 that is 702.
            BordeRenglonWidth = TamanoCaracter.Ancho*39;
            // Taken from the event first and then cleared when the whole screen is hidden, so a
            // hidden screen never shows the row. The flag can briefly turn true and notify before
            // being set back to false.
            RenglonVisible = DatosPantalla.RenglonVisible;
            if(!(DatosPantalla.PantallaVisible))
            {
                RenglonVisible = false;
            }
            // The left box applies only its top and bottom margins. With Top 100, Height 700 and
            // margins top 100, bottom 250, it starts at 200 and is 700 - 250 - 100 = 350 high,
            // while its left and width follow Posicion as they are.
            BordeIzqTop = DatosPantalla.Posicion.Top + DatosPantalla.Posicion.MargenCuadroIzquierdo.Top;
            BordeIzqHeight = DatosPantalla.Posicion.Height - DatosPantalla.Posicion.MargenCuadroIzquierdo.Bottom - DatosPantalla.Posicion.MargenCuadroIzquierdo.Top;
            BordeIzqLeft = DatosPantalla.Posicion.Left;
            BordeIzqWidth = DatosPantalla.Posicion.Width;
            // The right box keeps its margins on all four sides, from column 42 to two columns
            // before the right edge.
            BordeDerTop = DatosPantalla.Posicion.Top + DatosPantalla.Posicion.MargenCuadroDerecho.Top;
            BordeDerHeight = DatosPantalla.Posicion.Height - DatosPantalla.Posicion.MargenCuadroDerecho.Bottom - DatosPantalla.Posicion.MargenCuadroDerecho.Top;
            // With Left 100, Width 1400 and margins left 750, right 50, the box starts at 850 and
            // is 1400 - 750 - 50 = 600 wide. Its height follows the same rule as the left box.
            BordeDerLeft = DatosPantalla.Posicion.Left + DatosPantalla.Posicion.MargenCuadroDerecho.Left;
            BordeDerWidth = DatosPantalla.Posicion.Width - DatosPantalla.Posicion.MargenCuadroDerecho.Left - DatosPantalla.Posicion.MargenCuadroDerecho.Right;
            // Same rule as the row: hidden whenever the screen is hidden, possibly after a brief
            // true notification.
            CuadrosVisible = DatosPantalla.CuadrosVisible;
            if (!(DatosPantalla.PantallaVisible))
                CuadrosVisible = false;
            // Writes the current time as a 14-digit yyyyMMddHHmmss string. Events within the same
            // second produce the same string and hit the setter's early return.
            ChequeoTamanoFuente = DateTime.Now.ToString("yyyyMMddHHmmss");
        }
        
        public CHICHE Chiche { get; private set; }

        #region Property Syncrhonization Textblocks
        /// <summary>
        /// Like the other flag setters, this returns before notifying when the value is unchanged,
        /// so repeated events cause no extra updates.
        /// </summary>
        public bool RenglonVisible
        {
            get { return _renglonVisible; }
            set
            {
                if (_renglonVisible == value)
                    return;
                _renglonVisible = value;
                RaisePropertyChanged("RenglonVisible");
            }
        }
        public bool CuadrosVisible
        {
            get { return _cuadrosVisible; }
            set
            {
                if (_cuadrosVisible == value)
                    return;
                _cuadrosVisible = value;
                RaisePropertyChanged("CuadrosVisible");
            }
        }            
        public bool PrecioVisible
        {
            get { return _precioVisible; }
            set
            {
                if (_precioVisible == value)
                    return;
                _precioVisible = value;
                RaisePropertyChanged("PrecioVisible");
            }
        }
        public bool MensajeIzqVisible
        {
            get { return _mensajeIzqVisible; }
            set
            {
                if (_mensajeIzqVisible == value)
                    return;
                _mensajeIzqVisible = value;
                RaisePropertyChanged("MensajeIzqVisible");
            }
        }          
        public bool MensajeCentralCAMOYTEVisible
        {
            get { return _mensajeCentralCAMOYTEVisible; }
            set
            {
                if (_mensajeCentralCAMOYTEVisible == value)
                    return;
                _mensajeCentralCAMOYTEVisible = value;
                RaisePropertyChanged("MensajeCentralCAMOYTEVisible");
            }
        }  
        public bool MensajeDerCUIDADOVisible
        {
            get { return _mensajeDerCUIDADOVisible; }
            set
            {
                if (_mensajeDerCUIDADOVisible == value)
                    return;
                _mensajeDerCUIDADOVisible = value;
                RaisePropertyChanged("MensajeDerCUIDADOVisible");
            }
        }                    
        public bool MensajeCentralVisible
        {
            get { return _mensajeCentralVisible; }
            set
            {
                if (_mensajeCentralVisible == value)
                    return;
                _mensajeCentralVisible = value;
                RaisePropertyChanged("MensajeCentralVisible");
            }
        }                
        public bool TotalesDerechaVisible
        {
            get { return _totalesDerechaVisible; }
            set
            {
                if (_totalesDerechaVisible == value)
                    return;
                _totalesDerechaVisible = value;
                RaisePropertyChanged("TotalesDerechaVisible");
            }
        }           
        public bool CuadroGrandeVisible
        {
            get { return _cuadroGrandeVisible; }
            set
            {
                if (_cuadroGrandeVisible == value)
                    return;
                _cuadroGrandeVisible = value;
                RaisePropertyChanged("CuadroGrandeVisible");
            }
        }    
        public bool CuadroIzquierdoVisible
        {
            get { return _cuadroIzquierdoVisible; }
            set
            {
                if (_cuadroIzquierdoVisible == value)
                    return;
                _cuadroIzquierdoVisible = value;
                RaisePropertyChanged("CuadroIzquierdoVisible");
            }
        }          
        public bool CuadroDerechoVisible
        {
            get { return _cuadroDerechoVisible; }
            set
            {
                if (_cuadroDerechoVisible == value)
                    return;
                _cuadroDerechoVisible = value;
                RaisePropertyChanged("CuadroDerechoVisible");
            }
        }                 
        public bool MovimientosVisible
        {
            get { return _movimientosVisible; }
            set
            {
                if (_movimientosVisible == value)
                    return;
                _movimientosVisible = value;
                RaisePropertyChanged("MovimientosVisible");
            }
        }        
        public bool VendidasVisible
        {
            get { return _vendidasVisible; }
            set
            {
                if (_vendidasVisible == value)
                    return;
                _vendidasVisible = value;
                RaisePropertyChanged("VendidasVisible");
            }
        }        
        public bool SinMovimientosVisible
        {
            get { return _sinMovimientosVisible; }
            set
            {
                if (_sinMovimientosVisible == value)
                    return;
                _sinMovimientosVisible = value;
                RaisePropertyChanged("SinMovimientosVisible");
            }
        }              
        public bool CoberturaVisible
        {
            get { return _coberturaVisible; }
            set
            {
                if (_coberturaVisible == value)
                    return;
                _coberturaVisible = value;
                RaisePropertyChanged("CoberturaVisible");
            }
        }
        public bool Cobertura23Visible
        {
            get { return _cobertura23Visible; }
            set
            {
                if (_cobertura23Visible == value)
                    return;
                _cobertura23Visible = value;
                RaisePropertyChanged("Cobertura23Visible");
            }
        }         
        public bool SinCoberturaVisible
        {
            get { return _sinCoberturaVisible; }
            set
            {
                if (_sinCoberturaVisible == value)
                    return;
                _sinCoberturaVisible = value;
                RaisePropertyChanged("SinCoberturaVisible");
            }
        }   
        public bool PantallaVisible
        {
            get { return _pantallaVisible; }
            set
            {
                if (_pantallaVisible == value)
                    return;
                _pantallaVisible = value;
                RaisePropertyChanged("PantallaVisible");
            }
        } 
        public bool PrecioGrandeVisible
        {
            get { return _precioGrandeVisible; }
            set
            {
                if (_precioGrandeVisible == value)
                    return;
                _precioGrandeVisible = value;
                RaisePropertyChanged("PrecioGrandeVisible");
            }
        }        
        /// <summary>
        /// Notifies only when the parsed number is a multiple of 9, which is when its digits add up
        /// to a multiple of 9. Even then, the notification reaches the view only if
        /// RaisePropertyChanged lets it through.
        /// </summary>
        public string ChequeoTamanoFuente
        {
            get { return _chequeoTamanoFuente; }
            set
            {
                if (_chequeoTamanoFuente == value)
                    return;
                _chequeoTamanoFuente = value;
                // The value is stored even when no notification follows. A 14-digit string fits
                // easily in a long, but a non-numeric one would be stored before long.Parse
                // throws.
                long numero = long.Parse(value);
                if (numero % 9 == 0)
                    RaisePropertyChanged("ChequeoTamanoFuente");                
            }
        }
        /// <summary>
        /// Window position and size use the same skip-if-equal pattern; doubles compare exactly, so
        /// any difference at all triggers a notification.
        /// </summary>
        public double Left
        {
            get { return _left; }
            set
            {
                if (_left == value)
                    return;
                _left = value;
                RaisePropertyChanged("Left");
            }
        }
        public double Top
        {
            get { return _top; }
            set
            {
                if (_top == value)
                    return;
                _top = value;
                RaisePropertyChanged("Top");
            }
        }
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width == value)
                    return;
                _width = value;
                RaisePropertyChanged("Width");
            }
        }
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height == value)
                    return;
                _height = value;
                RaisePropertyChanged("Height");
            }
        }
        /// <summary>
        /// Thickness compares field by field with ==, so an identical margin built anew raises
        /// nothing.
        /// </summary>
        public Thickness MargenRenglon
        {
            get { return _margenRenglon; }
            set
            {
                if (_margenRenglon == value)
                    return;
                _margenRenglon = value;
                RaisePropertyChanged("MargenRenglon");
            }
        }
        public Thickness MargenCuadros
        {
            get { return _margenCuadros; }
            set
            {
                if (_margenCuadros == value)
                    return;
                _margenCuadros = value;
                RaisePropertyChanged("MargenCuadros");
            }
        }
        public Thickness MargenCuadroIzquierdo
        {
            get { return _margenCuadroIzquierdo; }
            set
            {
                if (_margenCuadroIzquierdo == value)
                    return;
                _margenCuadroIzquierdo = value;
                RaisePropertyChanged("MargenCuadroIzquierdo");
            }
        }
        public Thickness MargenCuadroDerecho
        {
            get { return _margenCuadroDerecho; }
            set
            {
                if (_margenCuadroDerecho == value)
                    return;
                _margenCuadroDerecho = value;
                RaisePropertyChanged("MargenCuadroDerecho");
            }
        }
        /// <summary>
        /// Equality is judged by Alto and Ancho, not by reference; a null value throws when its
        /// Alto is read.
        /// </summary>
        public TamanoCaracter TamanoCaracter
        {
            get { return _tamanoCaracter; }
            set { 
                if (_tamanoCaracter.Alto==value.Alto && _tamanoCaracter.Ancho==value.Ancho)
                    return;
                // Only Alto and Ancho are passed on and value itself is not kept, so later changes
                // to the passed object do not reach this view model, and bindings keep seeing the
                // same instance.
                _tamanoCaracter.setValores(value.Alto, value.Ancho);
                RaisePropertyChanged("TamanoCaracter");
            }
        }
        /// <summary>
        /// Set to false in both constructor branches; the screen-data handler never changes it.
        /// </summary>
        public bool DepuracionVisible
        {
            get { return _depuracionVisible; }
            set
            {
                if (_depuracionVisible == value)
                    return;
                _depuracionVisible = value;
                RaisePropertyChanged("DepuracionVisible");
            }
        }
        /// <summary>
        /// String properties compare by value, so assigning an equal string raises no notification.
        /// </summary>
        public string PIDActual
        {
            get { return _pIDActual; }
            set
            {
                if (_pIDActual == value)
                    return;
                _pIDActual = value;
                RaisePropertyChanged("PIDActual");
            }
        }
        public string Memoria
        {
            get { return _memoria; }
            set
            {
                if (_memoria == value)
                    return;
                _memoria = value;
                RaisePropertyChanged("Memoria");
            }
        }
        public string Grabo
        {
            get { return _grabo; }
            set
            {
                if (_grabo == value)
                    return;
                _grabo = value;
                RaisePropertyChanged("Grabo");
            }
        }
        /// <summary>
        /// Unlike most setters here, this one and BordeIzqWidth notify on every assignment, even
        /// with an unchanged value, so each screen-data event raises both.
        /// </summary>
        public double BordeIzqLeft
        {
            get { return _bordeIzqleft; }
            set
            {
                _bordeIzqleft = value;
                RaisePropertyChanged("BordeIzqLeft");
            }
        }
        public double BordeIzqTop
        {
            get { return _bordeIzqtop; }
            set
            {
                if (_bordeIzqtop == value)
                    return;
                _bordeIzqtop = value;
                RaisePropertyChanged("BordeIzqTop");
            }
        }
        public double BordeIzqWidth
        {
            get { return _bordeIzqwidth; }
            set
            {
                _bordeIzqwidth = value;
                RaisePropertyChanged("BordeIzqWidth");
            }
        }
        public double BordeIzqHeight
        {
            get { return _bordeIzqheight; }
            set
            {
                if (_bordeIzqheight == value)
                    return;
                _bordeIzqheight = value;
                RaisePropertyChanged("BordeIzqHeight");
            }
        }        
        public double BordeDerLeft
        {
            get { return _bordeDerleft; }
            set
            {
                if (_bordeDerleft == value)
                    return;
                _bordeDerleft = value;
                RaisePropertyChanged("BordeDerLeft");
            }
        }
        public double BordeDerTop
        {
            get { return _bordeDertop; }
            set
            {
                if (_bordeDertop == value)
                    return;
                _bordeDertop = value;
                RaisePropertyChanged("BordeDerTop");
            }
        }
        public double BordeDerWidth
        {
            get { return _bordeDerwidth; }
            set
            {
                if (_bordeDerwidth == value)
                    return;
                _bordeDerwidth = value;
                RaisePropertyChanged("BordeDerWidth");
            }
        }
        public double BordeDerHeight
        {
            get { return _bordeDerheight; }
            set
            {
                if (_bordeDerheight == value)
                    return;
                _bordeDerheight = value;
                RaisePropertyChanged("BordeDerHeight");
            }
        }
        public double BordeRenglonLeft
        {
            get { return _bordeRenglonleft; }
            set
            {
                if (_bordeRenglonleft == value)
                    return;
                _bordeRenglonleft = value;
                RaisePropertyChanged("BordeRenglonLeft");
            }
        }
        public double BordeRenglonTop
        {
            get { return _bordeRenglontop; }
            set
            {
                if (_bordeRenglontop == value)
                    return;
                _bordeRenglontop = value;
                RaisePropertyChanged("BordeRenglonTop");
            }
        }
        public double BordeRenglonWidth
        {
            get { return _bordeRenglonwidth; }
            set
            {
                if (_bordeRenglonwidth == value)
                    return;
                _bordeRenglonwidth = value;
                RaisePropertyChanged("BordeRenglonWidth");
            }
        }
        public double BordeRenglonHeight
        {
              get { return _bordeRenglonheight; }
              set
              {
                  if (_bordeRenglonheight == value)
                      return;
                  _bordeRenglonheight = value;
                  RaisePropertyChanged("BordeRenglonHeight");
              }
        }   
        #endregion

        /// <summary>
        /// Set only in the constructor; Cleanup checks it for null before use.
        /// </summary>
        private ServiceManejoCHICHE ServCHICHE { get; set; }
        /// <summary>
        /// The sealed gate for every notification in this class. In the designer it always
        /// forwards; at run time it forwards only while Parametros.VisualizaCambios is true.
        /// Because the setters have already stored their values, turning VisualizaCambios on later
        /// does not replay notifications that were held back.
        /// </summary>
        public override sealed void RaisePropertyChanged(string propertyName)
        {
           if (IsInDesignMode || Parametros.VisualizaCambios)
                base.RaisePropertyChanged(propertyName);            
        }
        /// <summary>
        /// Releases the service before the base view model; ViewModelLocator.ClearMain calls this
        /// before dropping the instance.
        /// </summary>
        public override void Cleanup()
        {
            if (ServCHICHE != null)
                ServCHICHE.Cleanup();
            base.Cleanup();
        }
    }
}
