using System.Windows.Controls;

namespace WPF.Common
{
	/// <summary>
	/// Interaction logic for DownArrow.xaml
	/// </summary>
	public partial class DownArrow : UserControl
	{
		public DownArrow()
		{
			InitializeComponent();
		}
	}
}
