using System.Windows.Controls;

namespace WPF.Common
{
	/// <summary>
	/// Interaction logic for EmptyCanvas.xaml
	/// </summary>
	public partial class EmptyCanvas : UserControl
	{
		public EmptyCanvas()
		{
			InitializeComponent();
		}
	}
}
