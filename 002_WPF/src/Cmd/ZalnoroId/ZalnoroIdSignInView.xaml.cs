/*
 * Code-behind for the sign-in view that only loads its XAML, leaving behaviour to the markup and
 * the DataContext assigned by the host.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPF.Cmd.ZalnoroId
{
    /// <summary>
    /// Interaction logic for ZalnoroIdSignInView.xaml
    /// </summary>
    public partial class ZalnoroIdSignInView : UserControl
    {
        public ZalnoroIdSignInView()
        {
            InitializeComponent();
        }


    }

}
