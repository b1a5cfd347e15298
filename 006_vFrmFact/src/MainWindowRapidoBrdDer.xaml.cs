/*
 * Code-behind for a WPF window that calls ViewModelLocator.Cleanup while the window closes and
 * hands each resized label to ControlHelper.AcomodarTamanoFuente.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using vFrmFact.Controls;
using vFrmFact.Infrastructure;
using vFrmFact.ViewModel;

namespace vFrmFact
{
	public partial class MainWindowRapidoBrdDer : Window
	{
		public MainWindowRapidoBrdDer()
		{
			InitializeComponent();
			base.Closing += delegate
			{
				ViewModelLocator.Cleanup();
			};
		}

		private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// If the sender is not a Label, the cast yields null, and that null is passed on.
			ControlHelper.AcomodarTamanoFuente(sender as Label);
		}
	}
}
