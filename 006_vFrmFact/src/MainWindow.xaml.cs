using System.Windows;
using System.Windows.Controls;
using vFrmFact.ViewModel;
using vFrmFact.Infrastructure;

namespace vFrmFact

{
    public partial class MainWindow : Window

    {
        /// <summary>
        /// Stays null unless DataContext is a MainViewModel, yet TextChanged reads it unchecked.
        /// </summary>
        private MainViewModel main;
        bool CambioTamaño = false;
       
        public MainWindow()
        {
            this.InitializeComponent();
            this.Closing += (s, e) =>

            {
                ViewModelLocator.Cleanup();
            };
            
            // Insert code required on object creation below this point.
            main = this.DataContext as MainViewModel;
        }

        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ControlHelper.AcomodarTamanoFuente((sender as Label));            
        }       
        
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //solo redimenciona si no esta en disign
            if (main.BordeIzqWidth == 0)
                return;
            if (!CambioTamaño)
            {
                //si tiene el mismo tamaño dejo de hacerlo y pongo el tamaño real del mainwindow en la posicion por defecto                
                if (this.Width == main.BordeIzqWidth || this.Height == main.BordeIzqHeight)
                {
                    // Set so the TextChanged that comes next only clears the flag and skips the
                    // size check.
                    CambioTamaño = true;
                    this.Top = main.BordeIzqTop;
                    this.Left = main.BordeIzqLeft;
                    // Shrinking by 0.8 makes the size stop matching the main values, so while
                    // those stay the same the snap is not repeated.
                    this.Width = this.Width - 0.8;
                    this.Height = this.Height - 0.8;
                }

            }
            else
                CambioTamaño = false;
            ControlHelper.AcomodarTamanoFuenteDeEtiquetas(Content);            
        }
    }
}
