using System.Windows;
using System.Windows.Controls;

namespace WPF.SecInfo.CompanyFinancials
{
    /// <summary>
    /// Filter view for secinfo company financials.
    /// </summary>
    public partial class CompanyFinancialsFilterView
    {
        /// <summary>
        /// Initializes a new instance of the FilterView Class.
        /// </summary>
        public CompanyFinancialsFilterView()
        {
            // Named parts such as ExpandCollapseButton are used by the component, so they must
            // keep their names.
            this.InitializeComponent();
        }
    }
}
