/*
 * Code-behind for a user control that loads its XAML and reads its view model from the data
 * context, getting null when the context is another type.
 */
using System.Windows.Controls;

namespace WPF.Controls.Currency
{
	public partial class CurrencyCombo : UserControl
	{
		public CurrencyCombo()
		{
			InitializeComponent();
		}

		private CurrencyComboViewModel ViewModel()
		{
			return DataContext as CurrencyComboViewModel;
		}
	}
}
