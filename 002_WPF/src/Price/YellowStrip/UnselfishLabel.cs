/*
 * Label that claims no height while measuring and then limits itself to the height it is arranged
 * in, so wrapped content cannot push its row taller. Its tooltip shows either the full unformatted
 * market maker text or DefaultToolTip.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPF.Price.YellowStrip
{

    public class UnselfishLabel : Label
    {
        #region Have to set... Hide if Single line, needed for wrapping
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            size.Height = 0;
            return size;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            MaxHeight = arrangeBounds.Height + 1;
            return base.ArrangeOverride(arrangeBounds);

        }
        #endregion

        public string DefaultToolTip
        {
            get { return (string)GetValue(DefaultToolTipProperty); }
            set { SetValue(DefaultToolTipProperty, value); }
        }
        public static readonly DependencyProperty DefaultToolTipProperty =
            DependencyProperty.Register("DefaultToolTip", typeof(string), typeof(UnselfishLabel));

        /// <summary>
        /// Content must be a MarketMakerTextBlock, or the cast throws. An empty unformatted or
        /// formatted string marks the event handled, which suppresses the tooltip. Otherwise the
        /// full list is shown only when the block reports it is trimming, and DefaultToolTip is
        /// shown in every other case.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            var cont = (MarketMakerTextBlock)this.Content;
            var UnFormatedMarketMakers = cont.GetUnformatedString();
            var FormatedMarketMakers = cont.Text;
            if (UnFormatedMarketMakers.Length <= 0 || FormatedMarketMakers.Length <= 0)
            {
                e.Handled = true;
                return;
            }
            base.OnToolTipOpening(e);
            this.ToolTip = cont.IsTrimmingString ? UnFormatedMarketMakers : DefaultToolTip;
        }

    }
}
