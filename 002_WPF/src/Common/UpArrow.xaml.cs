using System.Windows.Controls;

namespace WPF.Common
{
	/// <summary>
	/// Interaction logic for UpArrow.xaml
	/// </summary>
	public partial class UpArrow : UserControl
	{
		public UpArrow()
		{
			InitializeComponent();
		}
	}
}
