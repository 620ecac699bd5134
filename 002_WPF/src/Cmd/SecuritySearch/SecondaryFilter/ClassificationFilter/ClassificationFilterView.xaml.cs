/*
 * Code-behind for a user control that only loads its XAML markup through InitializeComponent; it
 * declares no fields, handlers or other behavior.
 */
using System.Windows;
using System.Windows.Controls;
using WPF.Cmd.SecuritySearch;
using WPF.Common;
using WPF.Controls;

namespace WPF.Cmd.SecuritySearch.SecondaryFilter.ClassificationFilter
{
    /// <summary>
    /// Interaction logic for ClassificationFilterView.xaml
    /// </summary>
    public partial class ClassificationFilterView : UserControl
    {
        public ClassificationFilterView()
        {
            InitializeComponent();
        }
    }
}
