/*
 * Window code-behind that clears the view models when the window closes and refits a label's font
 * whenever that label changes size.
 */
using System.Windows;
using System.Windows.Controls;
using vFrmFact.ViewModel;

namespace vFrmFact
{
    public partial class MainWindowRapidoBrdIzq : Window
    {
        public MainWindowRapidoBrdIzq()
        {
            InitializeComponent();

            Closing += (s, e) => ViewModelLocator.Cleanup();
        }
        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Infrastructure.ControlHelper.AcomodarTamanoFuente(sender as Label);
        }
    }
}
