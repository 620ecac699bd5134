using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;

namespace WPF.Price.DetailedQuote
{
    /// <summary>
    /// Contains Latest Price and Price Ranges.
    /// </summary>
    public class DetailedQuoteTopRowComponent : ZalnoroComponent
    {

        /// <summary>
        /// View component.
        /// </summary>
        private DetailedQuoteTopRowView view;

        /// <summary>
        /// View Model Component.
        /// </summary>
        private DetailedQuoteTopRowViewModel viewmodel;

        /// <summary>
        /// Initializes a new instance of the DetailedQuoteTopRowComponent class.
        /// </summary>
        public DetailedQuoteTopRowComponent()
        {
            this.viewmodel = new DetailedQuoteTopRowViewModel();
            this.view = new DetailedQuoteTopRowView(viewmodel);
            // Raises a size notice to the host whenever the price view resizes, so the host can
            // re-lay out.
            view.SizeChanged += (s, e) =>
            {
                NotifyComponentSizeChanged();
            };
            this.Content = view;

        }
    }
}
