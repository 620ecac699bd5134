using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPF.Controls;
using WPF.Price.Depth.MarketSummary;
using WPF.Price.YellowStrip;
using System.Windows.Threading;

namespace WPF.Price.Depth
{

    /// <summary>
    /// Interaction logic for DepthDetailView.xaml
    /// </summary>
    public partial class DepthDetailView : UserControl
    {
        //command to inform the controller that the depth grid view width has been adjusted
        public static readonly DependencyProperty DepthStackResizeCommandProperty = DependencyProperty.Register("DepthStackResizeCommand", typeof(ICommand), typeof(DepthDetailView));
        public static readonly DependencyProperty MarketMakerSizeCommandProperty = DependencyProperty.Register("MarketMakerSizeCommand", typeof(ICommand), typeof(DepthDetailView));

        private DateTime _lastMarketMakerTrigger = DateTime.Now;
        private DispatcherTimer _marketMakerResizeTimer;
        private bool BypassMfcResizeCallback = false;

        //number of milliseconds used to throttle the market makers resize callbacks
        private const int MarketMakerTriggerDelay = 500;

        public ICommand DepthStackResizeCommand
        {
            get { return (ICommand)GetValue(DepthStackResizeCommandProperty); }
            set { SetValue(DepthStackResizeCommandProperty, value); }
        }
        public ICommand MarketMakerSizeCommand
        {
            get { return (ICommand)GetValue(MarketMakerSizeCommandProperty); }
            set { SetValue(MarketMakerSizeCommandProperty, value); }
        }

        public DepthDetailView(DepthDetailViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            GridLayout.SizeChanged += viewModel.Grids_SizeChanged;

            DepthContendedInfoText.SizeChanged += DepthContendedInfoText_SizeChanged;

            MarketMakerDepthGrid.MarketMakersMainGrid.SizeChanged += OnMarketMakersSizeChanged;
            MarketMakerDepthGrid.IsVisibleChanged += MarketMakerVisiblityChanged;

            _marketMakerResizeTimer = new DispatcherTimer();
            _marketMakerResizeTimer.Tick += OnMarketMakerResizeTimer;
        }

        private void DepthContendedInfoText_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var top = (Label)sender;
            if (top.IsVisible)
            {
                // The yellow strip is narrowed by one scrollbar width from the label's explicit
                // width, or from its actual width when no width is set.
                YellowStrip.Width = (double.IsNaN(top.Width) ? top.ActualWidth : top.Width) - SystemParameters.VerticalScrollBarWidth;
            }
        }
        private void OnMarketMakersSizeChanged(object sender, SizeChangedEventArgs e)
        {
            MarketMakersSizeChanged();
        }
        private void MarketMakersSizeChanged()
        {
            double newWidth = MarketMakerDepthGrid.ActualWidth;

            //only resize when we should;
            // a) it's visible 
            // b) actual width is not 0 (it's not fully loaded yet)
            if (newWidth == 0 || !MarketMakerDepthGrid.IsVisible)
            {
                return;
            }

            // The market-maker width is the floor for the strip, the summary and the depth column.
            YS_MS_MM_ColumnDefinition.MinWidth = newWidth;
            MFCGridColumn.MinWidth = newWidth;
            YellowStrip.MinWidth = newWidth;
            MarketSummary.MinWidth = newWidth;
            MarketMakerDepthGrid.MinWidth = newWidth;

            YellowStrip.Width = newWidth;
            MarketSummary.Width = newWidth;
            MarketMakerHeader.Width = newWidth;

            // This flag suppresses OnMfcDepthGridResize while the command executes, so that any
            // width callbacks it causes do not feed back into another resize.
            BypassMfcResizeCallback = true;
            if (MarketMakerSizeCommand != null && MarketMakerSizeCommand.CanExecute(null))
            {
                MarketMakerSizeCommand.Execute(newWidth);
            }
            BypassMfcResizeCallback = false;
        }

        /// <summary>
        /// Check if the secondary board height needs to be adjusted after adding or removing a board
        /// </summary>
        public void UpdateSecondaryBoardHeights()
        {
            if (MarketMakerDepthGrid.IsVisible)
            {
                bool needs = false;
                // Assumes every DepthGrids child is a Grid and every grandchild is a W32Control;
                // the scrollbar type is cast here as well.
                foreach (Grid mfcGrid in DepthGrids.Children)
                {
                    foreach (W32Control control in mfcGrid.Children)
                    {
                        // Controls ending in "_0" are skipped. The first visible control in each
                        // board sets the flag, and the last board examined decides the final
                        // value.
                        if (!control.Name.EndsWith("_0"))
                        {
                            needs = control.Visibility == Visibility.Visible;
                            if (needs)
                                break;
                        }
                    }
                }
                // The depth row takes space only while a secondary board is visible; otherwise it
                // collapses to auto.
                DepthGridsRow.Height = needs ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Auto);
            }
        }

        private void MarketMakerVisiblityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                UpdateSecondaryBoardHeights();
                // While market makers are shown, the primary board row is collapsed to zero pixels
                // and the top panel takes 3 star.
                DepthGrids.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                YellowStrip_MarkerSummary_MarketMakers_Row.Height = new GridLength(3, GridUnitType.Star);
                MarketMakersSizeChanged();
            }
            else
            {
                // Resets every minimum width set by MarketMakersSizeChanged, so the layout can
                // shrink again.
                YS_MS_MM_ColumnDefinition.MinWidth = 0;
                MFCGridColumn.MinWidth = 0;
                YellowStrip.MinWidth = 0;
                MarketSummary.MinWidth = 0;
                MarketMakerDepthGrid.MinWidth = 0;
                DepthGridsRow.Height = new GridLength(1, GridUnitType.Star);
                DepthGrids.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                YellowStrip_MarkerSummary_MarketMakers_Row.Height = new GridLength(0, GridUnitType.Auto);
            }
        }

        public void OnMfcDepthGridResize(Grid grid)
        {
            if (!grid.IsVisible)
            {
                return;
            }

            //we want to know how large each grid is with controls so we can appropriately assign
            //minimum width to the row, column definitions and grid splitters -- this is
            //fairly tricky since both depth grid columns appear very large but then get
            //right-sized on callback -- hack is to again disable the IsVisible (leaving
            //the width) and this leads to infinite growth.  Instead what we do is use FPM_GetCol
            //width on the task side which will return invaild if not width ... we include a call-back
            //if it's a valid value and then do the following to get a sensible minimum size
            if (BypassMfcResizeCallback)
            {
                return;
            }

            double newWidth = 0;
            // Width is the sum of the non-scrollbar children, using the explicit width when set
            // and the actual width otherwise.
            foreach (FrameworkElement child in grid.Children)
            {
                if (child.GetType() != typeof(W32ControlScrollBar))
                {
                    newWidth += double.IsNaN(child.Width) ? child.ActualWidth : child.Width;
                }
            }

            //set the width of the yellow strip, market summary and market maker header
            YellowStrip.Width = newWidth;
            MarketSummary.Width = newWidth;
            MarketMakerHeader.Width = newWidth;

            //MarketMakers throttling required because the market makers width reduces
            //by about 2 pixels when the secondary board grids are visible and initialising.
            //this has the effect of re-triggering an infinite loop of changing widths
            //while this adjustment is occurring
            if (DepthStackResizeCommand != null && DepthStackResizeCommand.CanExecute(null))
            {
                DepthStackResizeCommand.Execute(newWidth);
            }

            // The resize fires only when the depth grids are narrower than the market makers. It
            // is throttled to once per 500 ms: a call that comes too early waits out the rest of
            // the interval. For example, a call 200 ms after the last trigger waits 300 ms.
            if (MarketMakerDepthGrid.IsVisible && (int)newWidth < (int)MarketMakerDepthGrid.ActualWidth && YellowStripResize.IsEnabled)
            {
                _marketMakerResizeTimer.Stop();
                TimeSpan elapsedTime = (DateTime.Now - _lastMarketMakerTrigger);

                if (elapsedTime.TotalMilliseconds > MarketMakerTriggerDelay)
                {
                    MarketMakersSizeChanged();
                    _lastMarketMakerTrigger = DateTime.Now;
                }
                else
                {
                    double delay = MarketMakerTriggerDelay - elapsedTime.TotalMilliseconds;
                    _marketMakerResizeTimer.Interval = TimeSpan.FromMilliseconds(delay);
                    _marketMakerResizeTimer.Start();
                }
            }
        }

        private void OnMarketMakerResizeTimer(object sender, EventArgs e)
        {
            // This is a one-shot timer: it is stopped before the resize runs, and the throttle
            // time is then reset.
            _marketMakerResizeTimer.Stop();
            MarketMakersSizeChanged();
            _lastMarketMakerTrigger = DateTime.Now;
        }
    }
}
