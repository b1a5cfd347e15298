using System.Windows;
using System.Windows.Controls;
using vFrmFact.Infrastructure;
using vFrmFact.ViewModel;

namespace vFrmFact
{
    public partial class MainWindowRapidoRenglon : Window
    {
        MainViewModel main;
        public MainWindowRapidoRenglon()
        {
            InitializeComponent();

            Closing += (s, e) => ViewModelLocator.Cleanup();
            // The DataContext is read once, straight after InitializeComponent, so it has to be
            // set by the XAML.
            main = this.DataContext as MainViewModel;
        }
        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ControlHelper.AcomodarTamanoFuente(sender as Label);
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Hasta que no esté incializado todo, no hacemos nada
            if (main.BordeRenglonWidth == 0)
            {
                return;
            }

            //Cuando se muestra por primera vez la ventana, los label se acomodan al ancho de pantalla 
            //y no al del Borde, por lo tanto hay que reajustarlos. Esta variable de control está
            //para que sólo lo haga la primera vez.
            //Recién cuando se acomodaron a su tamaño verdadero (distinto de width y height)
            //la guardamos en 'true', de otra forma, este cambio nefasto, nos hubiera anulado
            //el posible cambio de tamaño posterior
            if (!CambioTamaño)
            {
                // Each one-pixel shrink forces another layout pass, and this branch repeats until
                // the size differs from the border's.
                if (Width == main.BordeRenglonWidth || Height == main.BordeRenglonHeight)
                {
                    Top = main.BordeRenglonTop;
                    Left = main.BordeRenglonLeft;
                    Width--;
                    Height--;
                    //Si sobresale un poco, no hace el Scroll por si mismo y se come el último caracter
                }
                else
                {
                    CambioTamaño = true;
                }
            }
            //Cuando se carga por primera vez el renglón, no puedo utilizar las propiedades Actual porque
            //todavía no se produjo la invalidación (o Loaded por ej para que los calcule)
            //por lo tanto tengo que hardcodear cambiar el evento de nuevo
            //Ahora lo hago recursivo para encontrar todos los textblock en todos los niveles, 
            //si se necesitara.
            ControlHelper.AcomodarTamanoFuenteDeEtiquetas(this.Content);
        }
        /// <summary>
        /// Set only once and never cleared for the life of the window.
        /// </summary>
        private bool CambioTamaño = false;
    }
}
