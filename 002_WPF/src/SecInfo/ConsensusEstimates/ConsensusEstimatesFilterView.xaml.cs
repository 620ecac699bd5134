/*
 * Code-behind for the filter view; the constructor only loads the XAML-defined content whose host
 * slots the filter component fills.
 */
namespace WPF.SecInfo.ConsensusEstimates
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ConsensusEstimatesFilterView.xaml
    /// </summary>
    public partial class ConsensusEstimatesFilterView : UserControl
    {
        public ConsensusEstimatesFilterView()
        {
            InitializeComponent();
        }
    }
}
