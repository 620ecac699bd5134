using System.Windows.Controls;

namespace WPF.Cmd.SecuritySearch.SearchHistory
{
    /// <summary>
    /// Interaction logic for SearchHistoryView.xaml
    /// </summary>
    public partial class SearchHistoryView : UserControl
    {
        /// <summary>
        /// Has only the generated initialization; the list content is set up elsewhere.
        /// </summary>
        public SearchHistoryView()
        {
            InitializeComponent();
        }
    }
}
