/*
 * Keeps a display model in step with the record read through ArchivoCHICHE, and tells listeners
 * which parts of an overlay window to show and where to place them. ServiceForegroundCheck raises
 * a focus-gained event and a focus-lost event. Both handlers run on the UI dispatcher, report the
 * window ID to ServiceManejoPID, and end by raising CambioDatosPantalla with the shared Pantalla
 * object. On focus gain, a successful LeerCHICHE copies the file's fields into the CHICHE model
 * and picks a set of visibility flags. A nonzero window size then lays the boxes out on an
 * 80-column by 25-line grid. IDVelralixAnterior links the two handlers: it holds the window last
 * seen with focus and is reset to 0 when focus is lost.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using vFrmFact.Model;
using GalaSoft.MvvmLight;
using System.Windows.Threading;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Threading;
using System.Collections.Concurrent;

using DHAGeneral.Archivos.ViewModel;
using DHAGeneral.Archivos;



namespace vFrmFact.Services
{
    /// <summary>
    /// After construction, DatosPantalla and IDVelralixAnterior are changed only inside actions
    /// sent to the UI dispatcher, so those changes happen on one thread.
    /// </summary>
    public class ServiceManejoCHICHE : ViewModelBase
    {

        /// <summary>
        /// Reader for the record file, created in the constructor and passed to ServiceManejoPID,
        /// which receives this same instance. The LeerDeTodosModos flag set in the focus handler is
        /// therefore set on the reader that ServiceManejoPID holds.
        /// </summary>
        private ArchivoCHICHE ArchChiche;
        /// <summary>
        /// Source of both focus events; it is started at the end of the constructor and stopped in
        /// Cleanup.
        /// </summary>
        private ServiceForegroundCheck ChequeoForeground;

        /// <summary>
        /// Raised at the end of both focus handlers, with DatosPantalla as its data.
        /// </summary>
        public event CambioDatosPantallaDelegate CambioDatosPantalla;
        /// <summary>
        /// ID of the window that last had focus; 0 means none, which is its value after
        /// construction and after focus is lost.
        /// </summary>
        private int IDVelralixAnterior = 0;
        /// <summary>
        /// Visibility flags, layout and model shared by both handlers and passed to listeners; its
        /// Chiche is set to the same CHICHE object as the Chiche property.
        /// </summary>
        private Pantalla DatosPantalla = new Pantalla();



        /// <summary>
        /// Receives focus changes with the window ID, and through LeerCHICHE decides whether a
        /// record is to be shown.
        /// </summary>
        ServiceManejoPID ManejoPID;

        /// <summary>
        /// The sample values below give the designer something to draw. In design mode the
        /// constructor stops right after them, so no file is touched and no focus check starts. At
        /// run time they stay in the model until a successful read replaces the fields it copies.
        /// </summary>
        public ServiceManejoCHICHE()
        {

            // Created first so that DatosPantalla and the sample data below refer to the same
            // object.
            Chiche = new CHICHE();
            DatosPantalla.Chiche  = Chiche;


            //******Datos de prueba
            this.Chiche.Precio = 12345.67m;
         
            this.Chiche.Renglon.Troquel = "631222-2";
            this.Chiche.Renglon.Nombre = "AMOXIDAL 500 MG.COMP.x 16";
            this.Chiche.Renglon.AccionTerapeutica = "ANTIBIOTICO";
            this.Chiche.Renglon.Asociacion = "AMOXICILINA";
            this.Chiche.Renglon.Proveedor = "ROEMMERS";
            this.Chiche.Renglon.RecetaArchivada = true;
            this.Chiche.Renglon.Psicofarmaco = "PSICOTR";
            this.Chiche.Renglon.PrecioUnidad = "$ 12,34";
            this.Chiche.Renglon.Existencia = "12";
            this.Chiche.Renglon.Faltas = "1";
            this.Chiche.Renglon.DiasStock = "30";
            this.Chiche.Renglon.PromVtaUlt = "76 Dias";
            this.Chiche.Renglon.StockMinimo = "3";
            this.Chiche.Renglon.ExistenciasDer = "2";
            this.Chiche.Renglon.Pedir = " Pedir=   1";
            this.Chiche.Renglon.PedirNada = false;
            this.Chiche.Renglon.PedirSin = false;
            this.Chiche.Renglon.PedirSobre = true;
            this.Chiche.Renglon.PromDiario = "0,4146";
            this.Chiche.Renglon.VentasDelAno = "152";
            this.Chiche.Renglon.MensajeCobertura = "•PRODUCTO EXCLUIDO DEL VADEMECUM!•";
            this.Chiche.Renglon.MensajeCoberturaTotal = "Obra Social: 50% Cubre($):   20,13";
            this.Chiche.Renglon.CoberturaPorOdontologo = "Puede ser Expendido por Odontólogo";

            this.Chiche.MensajeIzq = "MENSAJE IMPORTANTE   ";

            this.Chiche.TotalesDerecha.Titulo = new TotalesCuadroDerecho() { Renglon = TotalesCuadroDerecho.TipoRenglon.Titulo, TextoCompleto = "Prod\u0010: 1  Unid\u0010: 1  Ptos:   4/   0" };
            this.Chiche.TotalesDerecha.Total1 = new TotalesCuadroDerecho() { Renglon = TotalesCuadroDerecho.TipoRenglon.Totales, TextoCompleto = "Total Importe  Tique       40,27  " };
            this.Chiche.TotalesDerecha.Total7 = new TotalesCuadroDerecho()
            {
                Renglon = TotalesCuadroDerecho.TipoRenglon.Totales,
                SubTotal1 = "16/04/13",
                SubTotal2 = "   0,00  ",
                TextoCompleto = "Fecha 16/04/13    Dto/Rgo   0,00  "
            };

            // The chart holds twelve month entries plus a final "Prom" entry; the read path builds
            // the same 13-entry shape.
            this.Chiche.VendidasEnAno = new ObservableCollectionFix
            {
                  new KeyValuePair<string, double>("Ene", 30),
                    new KeyValuePair<string, double>("Feb", 25),
                    new KeyValuePair<string, double>("Mar", 5),
                    new KeyValuePair<string, double>("Abr", 8),
                    new KeyValuePair<string, double>("May", 8),
                    new KeyValuePair<string, double>("Jun", 8),
                    new KeyValuePair<string, double>("Jul", 8),
                    new KeyValuePair<string, double>("Ago", 8),
                    new KeyValuePair<string, double>("Sep", 8),
                    new KeyValuePair<string, double>("Oct", 10),
                    new KeyValuePair<string, double>("Nov", 11),
                    new KeyValuePair<string, double>("Dic", 12),
                     new KeyValuePair<string, double>("Prom", 1)
            };

            if (IsInDesignMode)
                return;


            // If the record file does not exist, one record is written so that later reads find a
            // file. Any failure here is only logged, and construction goes on.
            try
            {
                ArchChiche = new ArchivoCHICHE();
                if (!ArchChiche.ExisteArchivo())
                {
                    // The order is open for writing, write one record, close.
                    ArchChiche.AbrirArchivoParaEscritura();
                    ArchChiche.GrabarRegistro();
                    ArchChiche.CerrarArchivo();
                }
            }
            catch (Exception err)
            {
                ServiceUpdate.getInstancia().ServicioLoggeo.LoggearError(err);
            }

            // Created even if the file step above failed, with whatever ArchChiche holds at that
            // point.
            ManejoPID = new ServiceManejoPID(ArchChiche);

            ChequeoForeground = new ServiceForegroundCheck();
            // Each handler sends its work to DispatcherHelper.UIDispatcher, so the model and flags
            // change on the UI thread whichever thread raises the event.
            ChequeoForeground.VelralixEnPrimerPlano += new VelralixEnPrimerPlanoDelegate(ChequeoForeground_VelralixEnPrimerPlano);
            ChequeoForeground.VelralixFueraDelPrimerPlano += new VelralixFueraDelPrimerPlanoDelegate(ChequeoForeground_VelralixFueraDelPrimerPlano);
            // Started last, after both handlers are attached and ManejoPID exists, so the handlers
            // have everything they use when the first event arrives.
            ChequeoForeground.ComenzarChequeoControl();

        }

        /// <summary>
        /// Runs synchronously on the UI thread through Invoke, so it returns only after listeners
        /// have been told the screen is hidden. Errors are logged, not rethrown.
        /// </summary>
        void ChequeoForeground_VelralixFueraDelPrimerPlano(object sender, EventArgs e)
        {
            DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                 {
                     try
                     {
                         // The PID handler is told about the window that had focus before.
                         // IDVelralixAnterior is then cleared, so the next focus event counts as a
                         // different window.
                         this.ManejoPID.PerdioFocoPID(IDVelralixAnterior);
                         this.IDVelralixAnterior = 0;
                         // Set before notifying, so listeners see PantallaVisible false in the
                         // same call.
                         DatosPantalla.PantallaVisible = false;
                         AvisarCambioDatosPantalla();
                     }
                     catch (Exception err)
                     {
                         ServiceUpdate.getInstancia().ServicioLoggeo.LoggearError(err);

                     }
                 }));
        }

     
        /// <summary>
        /// Also receives repeated events for the same window. All work runs on the UI thread at
        /// Send priority, and exceptions inside or around the dispatch are logged.
        /// </summary>
        void ChequeoForeground_VelralixEnPrimerPlano(object sender, PrimerPlanoEventArgs e)
        {
            try
            {
            Dispatcher dispAcomoda = DispatcherHelper.UIDispatcher;
            Action action = new Action(() =>
                   {
                       try
                       {
                           {

                             
                           // There are three cases. Same window with the screen hidden:
                           // LeerDeTodosModos is set on the shared reader before TieneFocoPID. A
                           // different window: leftovers are hidden and the new ID is recorded.
                           // Same window with the screen visible: neither branch runs. Example:
                           // after focus loss the stored ID is 0, so an event with ID 7 takes the
                           // second branch and stores 7. If LeerCHICHE then fails, the screen
                           // stays hidden, and the next event with ID 7 takes the first branch.
                           if (!DatosPantalla.PantallaVisible && this.IDVelralixAnterior == e.IDVelralix)
                           {
                               this.ArchChiche.LeerDeTodosModos = true;
                                ManejoPID.TieneFocoPID(e.IDVelralix);
                           }
                           else if (this.IDVelralixAnterior != e.IDVelralix)
                           {
                               DatosPantalla.PantallaVisible = false; //Si al volver a obtener el foco contenía cosas viejas del anterior, las borro.
                               ManejoPID.TieneFocoPID(e.IDVelralix);
                               IDVelralixAnterior = e.IDVelralix;
                           }
                           // Everything inside this if runs only when LeerCHICHE reports a record.
                           // The layout and the listener notice after it run on every event.
                           if (ManejoPID.LeerCHICHE())
                           {

                               //Resetear todos los Visibles / Colapsados
                               DatosPantalla.PantallaVisible = true;
                               DatosPantalla.DepuracionVisible = false;
                               DatosPantalla.CuadrosVisible = false;
                               DatosPantalla.CuadroIzquierdoVisible = false;
                               DatosPantalla.MensajeIzqVisible = false;
                               DatosPantalla.PrecioVisible = false;
                               DatosPantalla.CuadroDerechoVisible = false;
                               DatosPantalla.SinMovimientosVisible = false;
                               DatosPantalla.MovimientosVisible = false;
                               DatosPantalla.VendidasVisible = false;
                               DatosPantalla.CoberturaVisible = false;
                               DatosPantalla.SinCoberturaVisible = false;
                               DatosPantalla.Cobertura23Visible = false;
                               DatosPantalla.TotalesDerechaVisible = false;
                               DatosPantalla.MensajeDerCUIDADOVisible = false;
                               DatosPantalla.CuadroGrandeVisible = false;
                               DatosPantalla.PrecioGrandeVisible = false;
                               DatosPantalla.MensajeCentralCAMOYTEVisible = false;
                               DatosPantalla.MensajeCentralVisible = false;

                               this.Chiche.Precio = ArchChiche.Precio;
                               this.Chiche.Cobertura = ArchChiche.Cobertura;

                               this.Chiche.Renglon.Troquel = ArchChiche.RenglonTroquel;
                               this.Chiche.Renglon.Nombre = ArchChiche.RenglonNombre;
                               this.Chiche.Renglon.AccionTerapeutica = ArchChiche.RenglonAccionTerapeutica;
                               this.Chiche.Renglon.Asociacion = ArchChiche.RenglonAsociacion;
                               this.Chiche.Renglon.Proveedor = ArchChiche.RenglonProveedor;
                               // The file marks an archived prescription with "A"; any other value
                               // gives false.
                               this.Chiche.Renglon.RecetaArchivada = ArchChiche.RenglonRecetaArchivada == "A";

                               //Para el Psico/Estupe hay que traducir lo que sale en el Frame
                               if (ArchChiche.RenglonPsicotropico == "P") 
                               { this.Chiche.Renglon.Psicofarmaco = "PSICOTR"; }
                               else if (ArchChiche.RenglonPsicotropico == "E")
                               { this.Chiche.Renglon.Psicofarmaco = "ESTUPEF"; }
                               else
                               {
                                   // Any code other than P or E, including an empty one, clears
                                   // the field, so a label from an earlier product does not
                                   // remain.
                                   this.Chiche.Renglon.Psicofarmaco = "";
                               }
                               
                             

                               this.Chiche.Renglon.PrecioUnidad = ArchChiche.RenglonPrecioUnidad;
                               this.Chiche.Renglon.Existencia = ArchChiche.RenglonExistencia;
                               this.Chiche.Renglon.Faltas = ArchChiche.RenglonFaltas;
                               this.Chiche.Renglon.DiasStock = ArchChiche.RenglonDiasStock;
                               this.Chiche.Renglon.PromVtaUlt = ArchChiche.RenglonPromVtaUlt;
                               this.Chiche.Renglon.StockMinimo = ArchChiche.RenglonStockMinimo;
                               this.Chiche.Renglon.ExistenciasDer = ArchChiche.RenglonExistenciasDer;
                               this.Chiche.Renglon.Pedir = ArchChiche.RenglonPedir;
                               this.Chiche.Renglon.PromDiario = ArchChiche.RenglonPromDiario;
                               this.Chiche.Renglon.VentasDelAno = ArchChiche.RenglonVentasDelAno;

                               this.Chiche.MensajeIzq = ArchChiche.MensajeIzq;
                               this.Chiche.MensajeIzqCUIDADO = ArchChiche.MensajeIzqCUIDADO;

                               this.Chiche.MensajeDer = ArchChiche.MensajeDer;
                               this.Chiche.MensajeCentral = ArchChiche.MensajeCentral;

                                
                               //********** Visibilidad dependiendo de lo que haya cambiado

                               //Cuadro Renglón
                               if (ArchChiche.PosicionRenglon != null && this.Chiche.Renglon.Troquel.Length > 0 && this.Chiche.Renglon.Nombre.Length > 0)
                               { DatosPantalla.RenglonVisible = true; }
                               else
                               { DatosPantalla.RenglonVisible = false; }


                                //Mensajes y Cuadro Precio
                               if (ArchChiche.MensajeCentral.Length > 0)
                               {
                                   // The central message has first claim on the boxes, then
                                   // MensajeCentralCAMOYTE. Only when both are empty does the
                                   // price and left/right box logic run.
                                   DatosPantalla.CuadrosVisible = true;
                                   DatosPantalla.CuadroGrandeVisible = true;
                                   DatosPantalla.MensajeCentralVisible = true;
                               }
                               else if (ArchChiche.MensajeCentralCAMOYTE.Length > 0)
                               {
                                   DatosPantalla.CuadrosVisible = true;
                                   DatosPantalla.CuadroGrandeVisible = true;
                                   DatosPantalla.MensajeCentralCAMOYTEVisible = true;
                               }

                               else if (ArchChiche.EsPrecioNulo && !ArchChiche.HayMensajes)
                               {
                                   // A null price with no messages leaves the whole box area
                                   // hidden for this record.
                                   DatosPantalla.CuadrosVisible = false;
                               }
                               else
                               {
                                   // The left box starts visible. The branches below choose its
                                   // content in this order: big price, left messages, last left
                                   // message when the price is hidden or null, otherwise the
                                   // price.
                                   DatosPantalla.CuadroIzquierdoVisible = true;
                                   DatosPantalla.CuadrosVisible = true;

                                   if (ArchChiche.EsPrecioGrande)
                                   {
                                       // A big price replaces the left box with the large central
                                       // box. The check just below also keeps the right box off in
                                       // this case.
                                       DatosPantalla.CuadroIzquierdoVisible = false;
                                       DatosPantalla.CuadroGrandeVisible = true;
                                       DatosPantalla.PrecioGrandeVisible = true;
                                   }
                                   else if (ArchChiche.MensajeIzq.Length > 0 || ArchChiche.MensajeIzqCUIDADO.Length > 0)
                                   {
                                       DatosPantalla.MensajeIzqVisible = true;
                                       DatosPantalla.CuadroIzquierdoVisible = true;
                                   }
                                   else if (ArchChiche.OcultarPrecio || (ArchChiche.EsPrecioNulo && ArchChiche.HayMensajes))
                                   {
                                       DatosPantalla.MensajeIzqVisible = true;
                                       // UltimoMensajeIzq goes to MensajeIzq when it is longer
                                       // than 50 characters and to MensajeIzqCUIDADO otherwise,
                                       // and the other field is emptied. A 60-character message
                                       // lands in MensajeIzq; a 20-character one lands in
                                       // MensajeIzqCUIDADO.
                                       if (ArchChiche.UltimoMensajeIzq.Length > 50)
                                       {
                                           this.Chiche.MensajeIzq = ArchChiche.UltimoMensajeIzq;
                                           this.Chiche.MensajeIzqCUIDADO = "";
                                       }
                                       else
                                       {
                                           this.Chiche.MensajeIzq = "";
                                           this.Chiche.MensajeIzqCUIDADO = ArchChiche.UltimoMensajeIzq;
                                       }
                                   }
                                   else
                                   {
                                       // With nothing else claiming the left box, the plain price
                                       // is shown there.
                                       DatosPantalla.PrecioVisible = true;
                                   }

                                   if (!ArchChiche.EsPrecioGrande)
                                   {
                                       DatosPantalla.CuadroDerechoVisible = true;
                                   }

                                   // Loads the totals rows each time the box area is used, before
                                   // the copies below read the TotalesDerecho properties.
                                   ArchChiche.CargarRenglonesTotalesDerecho();

                                   // Full totals copy the title and seven rows. Cobertura23 copies
                                   // only rows 1 to 4, leaving the title and rows 5 to 7 as they
                                   // were. The writes go through DatosPantalla.Chiche, which is
                                   // the same object as Chiche.
                                   if (ArchChiche.EsTotalesDerecha)
                                   {
                                       DatosPantalla.Chiche.TotalesDerecha.Titulo = ArchChiche.TotalesDerechoTitulo;
                                       DatosPantalla.Chiche.TotalesDerecha.Total1 = ArchChiche.TotalesDerechoTotal1;
                                       DatosPantalla.Chiche.TotalesDerecha.Total2 = ArchChiche.TotalesDerechoTotal2;
                                       DatosPantalla.Chiche.TotalesDerecha.Total3 = ArchChiche.TotalesDerechoTotal3;
                                       DatosPantalla.Chiche.TotalesDerecha.Total4 = ArchChiche.TotalesDerechoTotal4;
                                       DatosPantalla.Chiche.TotalesDerecha.Total5 = ArchChiche.TotalesDerechoTotal5;
                                       DatosPantalla.Chiche.TotalesDerecha.Total6 = ArchChiche.TotalesDerechoTotal6;
                                       DatosPantalla.Chiche.TotalesDerecha.Total7 = ArchChiche.TotalesDerechoTotal7;
                                   }
                                   else if (ArchChiche.EsCobertura23)
                                   {
                                       DatosPantalla.Chiche.TotalesDerecha.Total1 = ArchChiche.TotalesDerechoTotal1;
                                       DatosPantalla.Chiche.TotalesDerecha.Total2 = ArchChiche.TotalesDerechoTotal2;
                                       DatosPantalla.Chiche.TotalesDerecha.Total3 = ArchChiche.TotalesDerechoTotal3;
                                       DatosPantalla.Chiche.TotalesDerecha.Total4 = ArchChiche.TotalesDerechoTotal4;
                                   }

                                   //******* Guardo los valores del Gráfico de Vendidas
                                   KeyValuePair<string, double>[] kvpVendidas = new KeyValuePair<string, double>[13];
                                   bool HayVendidas = false;
                                   // Months 0 to 11 from VendidasEnMes become entries labelled by
                                   // NumeroAMes(i + 1), so index 0 is "Ene" and index 11 is "Dic".
                                   // HayVendidas turns true at the first month above 0 and stays
                                   // true.
                                   for (int i = 0; i < 12; i++)
                                   {
                                       if (ArchChiche.VendidasEnMes(i) > 0 && !HayVendidas)
                                           HayVendidas = true;

                                       kvpVendidas[i] = new KeyValuePair<string, double>(NumeroAMes(i + 1), ArchChiche.VendidasEnMes(i));


                                   }
                                   // The thirteenth entry, labelled "Prom", takes its value from
                                   // Cobertura cast to double.
                                   kvpVendidas[12] = new KeyValuePair<string, double>("Prom", (double)ArchChiche.Cobertura);

                                   if (HayVendidas)
                                   {//Por si el programa está apagado o activado en vacío.

                                       // With no month above 0, the chart keeps its earlier values
                                       // (the sample ones at first), and the movements branch
                                       // below shows the no-movements panel instead of the chart.
                                       Chiche.VendidasEnAno.setNuevosValores(kvpVendidas);
                                      
                                   }
                                  
                                   // Right box content, first match wins: the caution text in
                                   // MensajeDer, then movements, full totals, Cobertura23 totals,
                                   // the no-coverage message, the coverage message, and finally
                                   // turning the right box off. If none matches, the right box
                                   // stays on with no content flag set.
                                   if (Chiche.MensajeDer.Length > 0)
                                   {
                                       DatosPantalla.MensajeDerCUIDADOVisible = true;
                                   }
                                   else if (!ArchChiche.EsVendidasNulo)
                                   {
                                       // Movements show whenever sales data is not null. The chart
                                       // shows only if some month had sales; otherwise the
                                       // no-movements panel shows.
                                       DatosPantalla.MovimientosVisible = true;
                                       //DatosPantalla.VendidasVisible - Depende del cálculo de HayVendidas más arriba.
                                       DatosPantalla.VendidasVisible = HayVendidas;
                                       DatosPantalla.SinMovimientosVisible =  !HayVendidas;

                                   }

                                   else if (ArchChiche.EsTotalesDerecha)
                                   {
                                       DatosPantalla.TotalesDerechaVisible = true;
                                   }

                                   else if (ArchChiche.EsCobertura23)
                                   {
                                       DatosPantalla.Cobertura23Visible = true;
                                   }

                                   else if (ArchChiche.EsSinCobertura)
                                   {
                                       // Only the coverage message text is copied for this panel;
                                       // the other coverage texts keep their earlier values.
                                       this.Chiche.Renglon.MensajeCobertura = ArchChiche.MensajeCobertura;
                                       DatosPantalla.SinCoberturaVisible = true;

                                   }

                                   //MensajeCobertura
                                   else if (!ArchChiche.EsCoberturaNulo && ArchChiche.EsVendidasNulo && !ArchChiche.EsPrecioGrande)
                                   {

                                       // Shown only when coverage exists, there is no sales data
                                       // and no big price. The value and three texts fill the
                                       // coverage panel.
                                       this.Chiche.Cobertura = ArchChiche.Cobertura;
                                       this.Chiche.Renglon.MensajeCobertura = ArchChiche.MensajeCobertura;
                                       this.Chiche.Renglon.MensajeCoberturaTotal = ArchChiche.MensajeCoberturaTotal;
                                       this.Chiche.Renglon.CoberturaPorOdontologo = ArchChiche.MensajeOdontologo;
                                       DatosPantalla.CoberturaVisible = true;

                                   }

                                   else if (ArchChiche.EsCoberturaNulo && !ArchChiche.EsTotalesDerecha && !ArchChiche.EsCobertura23)
                                   {
                                       // Null coverage with neither kind of totals turns the right
                                       // box back off, even though it was switched on above.
                                       DatosPantalla.CuadroDerechoVisible = false;
                                   }

                               } //Fin Else que maneja los Cuadritos de mensajes

                           }


                           // With a width of 0 the layout is left as it was; AcomodaVentana would
                           // otherwise work with columns of zero width.
                           if (e.Dimensiones.Width != 0)
                           {
                               AcomodaVentana(e.Dimensiones);
                           }
                           // Listeners are notified on every event, even when LeerCHICHE returned
                           // false and no flag changed.
                           AvisarCambioDatosPantalla();


                           }
                           }
                           catch (Exception err)
                           {
                               ServiceUpdate.getInstancia().ServicioLoggeo.LoggearError(err);
                           }
                           });

            // Send is the highest dispatcher priority, and Invoke blocks the calling thread until
            // the action has finished.
            dispAcomoda.Invoke(action, DispatcherPriority.Send);
            }
            catch (Exception err)
            {
                ServiceUpdate.getInstancia().ServicioLoggeo.LoggearError(err);
            }
        }

        /// <summary>
        /// Passes DatosPantalla to every subscriber; with no subscriber it does nothing.
        /// </summary>
        private void AvisarCambioDatosPantalla()
        {
            if (CambioDatosPantalla != null)
                CambioDatosPantalla(this, this.DatosPantalla);
        }

        /// <summary>
        /// Maps the 80-column by 25-line text grid of the focused window onto pixel margins. Each
        /// margin gets a new Thickness only when a compared side differs from the stored one.
        /// </summary>
        private void AcomodaVentana(System.Drawing.Rectangle rect)
        {
            // The height of one text line and the width of one column. For an 800x500 window,
            // AltoLinea = 20 and AnchoColumna = 10.
            double AltoLinea = rect.Height / 25.0;
            double AnchoColumna = rect.Width / 80.0;

            // The character size is stored before the margins that are derived from the same two
            // values.
            DatosPantalla.Posicion.TamanoCaracter.setValores(AltoLinea, AnchoColumna);


            //Aca me fijo si hay que mover algo de lugar asi el form no tiene que hacer 1000 cambios.
            bool HuboCambio = false;

            double Izq, Arr, Der, Aba;
            // With no field position, the row margin is left as it was.
            if (ArchChiche.PosicionRenglon != null)
            {
                HuboCambio = false;
                // Example for an 800x500 window with a field at Posicion 10, Linea 5, Tamano 30:
                // Left = 10*9 = 90, Top = 20*4+1 = 81, Right = 10*(80-10-30) = 400, Bottom =
                // 20*20-1 = 399.
                Izq = AnchoColumna * (ArchChiche.PosicionRenglon.Posicion - 1);
                if (Izq != DatosPantalla.Posicion.MargenRenglon.Left)
                { HuboCambio = true; }

                Arr = AltoLinea * (ArchChiche.PosicionRenglon.Linea - 1) + 1;
                // Once one side differs, the remaining comparisons are skipped, because the margin
                // will be replaced anyway.
                if (!HuboCambio)
                {
                    if (Arr != DatosPantalla.Posicion.MargenRenglon.Top)
                    { HuboCambio = true; }
                }

                Der = AnchoColumna * (80 - ArchChiche.PosicionRenglon.Posicion - ArchChiche.PosicionRenglon.Tamano);
                Aba = AltoLinea * (25 - ArchChiche.PosicionRenglon.Linea) - 1;
                // The field's size and the window's width move the right edge alone.
                if (Der != DatosPantalla.Posicion.MargenRenglon.Right || Aba != DatosPantalla.Posicion.MargenRenglon.Bottom)
                { HuboCambio = true; }

                if (HuboCambio)
                { DatosPantalla.Posicion.MargenRenglon = new Thickness(Izq, Arr, Der, Aba); }
            }

            //**********  Cuadro del medio
            HuboCambio = false;
            // The central box spans the full width. Only Left and Top are compared; Right is
            // always 0 and Bottom depends only on the line height, which Top also uses.
            Izq = 0;
            if (Izq != DatosPantalla.Posicion.MargenCuadros.Left)
            { HuboCambio = true; }

            // The boxes start on line 15 (offset 14) and stop 2 lines before the bottom. At
            // AltoLinea = 20 that gives Top 281 and Bottom 39.
            Arr = AltoLinea * 14 + 1;
            if (!HuboCambio)
            {
                if (Arr != DatosPantalla.Posicion.MargenCuadros.Top)
                { HuboCambio = true; }
            }

            Der = 0;
            Aba = AltoLinea * 2 - 1;

            if (HuboCambio)
            { DatosPantalla.Posicion.MargenCuadros = new Thickness(Izq, Arr, Der, Aba); }


            HuboCambio = false;
            // PrecioGrandeVisible is set here from EsPrecioGrande alone, whatever the focus
            // handler chose for this event. A big price uses the central box's margins: 0, 281, 0,
            // 39 at 800x500.
            if (ArchChiche.EsPrecioGrande)
            {
                DatosPantalla.PrecioGrandeVisible = true;
                Izq = 0;
                if (Izq != DatosPantalla.Posicion.MargenCuadroIzquierdo.Left)
                { HuboCambio = true; }

                Arr = AltoLinea * 14 + 1;
                if (!HuboCambio)
                {
                    if (Arr != DatosPantalla.Posicion.MargenCuadroIzquierdo.Top)
                    { HuboCambio = true; }
                }

                Der = 0;
                Aba = AltoLinea * 2 - 1;

                if (HuboCambio)
                { DatosPantalla.Posicion.MargenCuadroIzquierdo = new Thickness(Izq, Arr, Der, Aba); }
            }
            else
            {
                DatosPantalla.PrecioGrandeVisible = false;
                // Otherwise the left box starts near column 2 and stops 42 columns from the right.
                // At 800x500 that gives Left 19, Top 282, Right 420, Bottom 40.
                Izq = AnchoColumna * 2 - 1;
                if (Izq != DatosPantalla.Posicion.MargenCuadroIzquierdo.Left)
                { HuboCambio = true; }

                Arr = AltoLinea * 14 + 2;
                if (!HuboCambio)
                {
                    if (Arr != DatosPantalla.Posicion.MargenCuadroIzquierdo.Top)
                    { HuboCambio = true; }
                }

                Der = AnchoColumna * 42;
                Aba = AltoLinea * 2;

                if (HuboCambio)
                { DatosPantalla.Posicion.MargenCuadroIzquierdo = new Thickness(Izq, Arr, Der, Aba); }
            }

            //*** Cuadro Derecho
            HuboCambio = false;

            double Izq2 = 0;
            double Arr2 = 0;
            double Der2 = 0;
            double Aba2 = 0;

            // The right box starts after column 41 and leaves 2 columns on the right. At
            // AnchoColumna = 10 that gives Left 411 and Right 20.
            Izq2 = AnchoColumna * 41 + 1;
            if (Izq2 != DatosPantalla.Posicion.MargenCuadroDerecho.Left)
            { HuboCambio = true; }

            Arr2 = AltoLinea * 14 + 2;
            if (!HuboCambio)
            {
                if (Arr2 != DatosPantalla.Posicion.MargenCuadroDerecho.Top)
                { HuboCambio = true; }
            }

            // Right and Bottom are not compared; they use the same column width and line height as
            // Left and Top.
            Der2 = AnchoColumna * 2;
            Aba2 = AltoLinea * 2;

            if (HuboCambio)
            { DatosPantalla.Posicion.MargenCuadroDerecho = new Thickness(Izq2, Arr2, Der2, Aba2); }

            // The window rectangle is copied on every call, without the change check used for the
            // margins.
            DatosPantalla.Posicion.Left = rect.Left;
            DatosPantalla.Posicion.Top = rect.Top;
            DatosPantalla.Posicion.Width = rect.Width;
            DatosPantalla.Posicion.Height = rect.Height;

        }

        /// <summary>
        /// Turns 1 to 12 into the three-letter Spanish month labels used by the chart; any other
        /// number gives an empty string.
        /// </summary>
        private string NumeroAMes(int Mes)
        {
            switch (Mes)
            {
                case 1: return "Ene";
                case 2: return "Feb";
                case 3: return "Mar";
                case 4: return "Abr";
                case 5: return "May";
                case 6: return "Jun";
                case 7: return "Jul";
                case 8: return "Ago";
                case 9: return "Sep";
                case 10: return "Oct";
                case 11: return "Nov";
                case 12: return "Dic";
                default: return "";
            }
        }




        #region modelo
        /// <summary>
        /// Set once in the constructor; DatosPantalla.Chiche refers to the same object.
        /// </summary>
        public CHICHE Chiche { get; private set; }
        #endregion


        /// <summary>
        /// Stops the foreground check through CancelarServicioUpdate, then runs the base MVVM Light
        /// cleanup.
        /// </summary>
        public override void Cleanup()
        {
            this.ChequeoForeground.CancelarServicioUpdate();
            base.Cleanup();
        }
    }



    /// <summary>
    /// Data for the focus-gained event. The handler uses IDVelralix to pick its branch and skips
    /// layout when Dimensiones has a width of 0.
    /// </summary>
    public class PrimerPlanoEventArgs : EventArgs
    {
        /// <summary>
        /// ID of the window that gained focus; it is compared with IDVelralixAnterior.
        /// </summary>
        public int IDVelralix { get; private set; }
        /// <summary>
        /// Rectangle of the focused window. AcomodaVentana divides its height by 25 lines and its
        /// width by 80 columns.
        /// </summary>
        public System.Drawing.Rectangle Dimensiones { get; private set; }
        public bool DepuracionVisible { get; private set; }

        /// <summary>
        /// All three values are fixed here; the private setters keep them unchanged afterwards.
        /// </summary>
        public PrimerPlanoEventArgs(int IDVelralix, System.Drawing.Rectangle Dimensiones, bool DepuracionVisible)
        {
            this.IDVelralix = IDVelralix;
            this.Dimensiones = Dimensiones;
            this.DepuracionVisible = DepuracionVisible;
        }
    }

}
