/*
 * Code-behind that creates its own view model and keeps the bid and ask volume labels equally
 * wide, or hides them when a market maker block needs a compact layout. Size changes and binding
 * updates check whether compact mode must switch. Leaving compact mode sets a flag. A
 * render-priority timer, running only while the view is visible, then measures both volumes on its
 * next tick and applies the wider width to both labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace WPF.Price.YellowStrip
{
    /// <summary>
    /// Interaction logic for YellowStripView.xaml
    /// </summary>
    public partial class YellowStripView : UserControl
    {

        /// <summary>
        /// Set when widths must be recalculated and cleared by the next timer tick, so several
        /// requests within one interval cost only one measurement.
        /// </summary>
        private bool mCalculateVolumeSize;
        private DispatcherTimer mCalculateVolumeSizeTimer;
        #region Constructors

        public YellowStripView()
        {
            DataContext = new YellowStripViewModel();
            InitializeComponent();
            BidMarketMakers.SizeChanged += new SizeChangedEventHandler(MarketMaker_SizeChange);

            // The timer is created on load, so the Unloaded handler relies on Loaded having run
            // first.
            Loaded += (s, e) =>
            {
                mCalculateVolumeSizeTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(200) };
                mCalculateVolumeSizeTimer.Tick += CalculateVolumeSize_Tick;
                if (IsVisible)
                    mCalculateVolumeSizeTimer.Start();
                IsVisibleChanged += (s2, e2) =>
                {
                    if (IsVisible)
                        mCalculateVolumeSizeTimer.Start();
                    else
                        mCalculateVolumeSizeTimer.Stop();
                };
            };
            Unloaded += (s, e) =>
            {
                mCalculateVolumeSizeTimer.Stop();
            };
        }
        #endregion
        
        //Not as easy to calculate the minimum desired width as the AutoSize on a mini market maker view....
        //So we set the max width to statically 0, so we know it won't be visible...
        //Then we time when we unstatic it, and calculate the MinWidth to which we want to display.
        //Simple to implement, no issue with trying to calculate when the other view modes are displayed, and only gets calculated when it could get dispayed.

        private void MarketMaker_SizeChange(object sender, SizeChangedEventArgs e)
        {
            if (CheckIfCompactLayoutNeeded())
                Volume_SizeUpdated(sender, null);
        }
        private void MarketMaker_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (CheckIfCompactLayoutNeeded())
                Volume_SizeUpdated(sender, null);
        }

        /// <summary>
        /// Returns true only when CompactVolume flips. If CompactVolume was false and either block
        /// needs the compact view, it is set to true and true is returned, and a second call then
        /// returns false. Without a view model nothing changes and false is returned.
        /// </summary>
        private bool CheckIfCompactLayoutNeeded()
        {
            bool Flag = false;
            var vmd = DataContext as YellowStripViewModel;
            if(AskMarketMakersTextBlock.NeedsCompactView || BidMarketMakersTextBlock.NeedsCompactView)
            {
                if (vmd != null)
                {
                    Flag = !vmd.CompactVolume;
                    vmd.CompactVolume = true;
                }
            }
            else if ((!AskMarketMakersTextBlock.NeedsCompactView && !BidMarketMakersTextBlock.NeedsCompactView) && vmd != null)
            {
                Flag = vmd.CompactVolume;
                vmd.CompactVolume = false;
            }

            return Flag;
            
        }
        
        /// <summary>
        /// Compact mode hides both volume labels by forcing MaxWidth to 0. Otherwise the method
        /// only schedules the measurement for the timer. DataContext must be a YellowStripViewModel
        /// here.
        /// </summary>
        private void Volume_SizeUpdated(object sender, DataTransferEventArgs e)
        {
            if ((DataContext as YellowStripViewModel).CompactVolume)
            {
                BidVolume.MaxWidth = 0;
                AskVolume.MaxWidth = 0;
            }
            else
                mCalculateVolumeSize = true;
        }

        private void CalculateVolumeSize_Tick(object sender, EventArgs e)
        {
            if (!mCalculateVolumeSize)
                return;

            mCalculateVolumeSize = false;

            // A zero MaxWidth left over from compact mode is lifted first so the labels can show
            // again.
            if (BidVolume.MaxWidth == 0) BidVolume.MaxWidth = double.PositiveInfinity;
            if (AskVolume.MaxWidth == 0) AskVolume.MaxWidth = double.PositiveInfinity;

            Label Measure1 = new Label()
            {
                Content = BidVolume.Content,
                Style = BidVolume.Style
            };
            // Detached copies with the same content and style are measured, and the unconstrained
            // pass gives the natural width, which is read from DesiredSize.
            Measure1.Measure(new Size(1, 1));
            Measure1.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            Label Measure2 = new Label()
            {
                Content = AskVolume.Content,
                Style = AskVolume.Style
            };
            Measure2.Measure(new Size(1, 1));
            Measure2.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Padding is added to each width, and the larger result goes to both labels so the bid
            // and ask columns line up; widths of 40 and 55 after padding give 55 to both.
            double max = Math.Max(Measure2.DesiredSize.Width + Measure2.Padding.Left + Measure2.Padding.Right,
                                                Measure1.DesiredSize.Width + Measure1.Padding.Left + Measure1.Padding.Right);

            if (BidVolume.MinWidth != max) BidVolume.MinWidth = max;
            if (AskVolume.MinWidth != max) AskVolume.MinWidth = max;
        }
    }
}
