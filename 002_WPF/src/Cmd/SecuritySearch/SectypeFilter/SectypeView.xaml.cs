/*
 * Code-behind for the security type user control; its constructor only loads the XAML markup
 * through InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WPF.Common;
using WPF.Controls;

namespace WPF.Cmd.SecuritySearch.SectypeFilter
{

    /// <summary>
    /// Interaction logic for SectypeView.xaml
    /// </summary>
    public partial class SectypeView : UserControl
    {
        public SectypeView()
        {
            InitializeComponent();
        }
    }
}
