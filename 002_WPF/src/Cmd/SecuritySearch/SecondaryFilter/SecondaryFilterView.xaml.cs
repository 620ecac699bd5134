/*
 * Hosts a stack of FilterGroupBoxes and collapses or expands them one at a time so that they fit
 * the control's height. Size changes on the outer SecFilter element set the direction: a shrink
 * means contraction, otherwise the last direction is kept. Size and visibility changes on a group
 * box, and a filter becoming active, also trigger a pass. Each pass is queued on the dispatcher
 * and changes at most one box by setting its Collapsable property. That resizes the box, whose
 * SizeChanged handler can queue the next pass in the same direction. The file also wires the reset
 * commands and an IValueConverter that turns a type string into a bool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WPF.Common;

namespace WPF.Cmd.SecuritySearch.SecondaryFilter
{
    /// <summary>
    /// Interaction logic for SecondaryFilterView.xaml
    /// </summary>
    public partial class SecondaryFilterView : UserControl
    {
        /// <summary>
        /// Direction for the next queued pass: true collapses a filter, false tries to expand one.
        /// Several handlers set it before calling ResizeFilters.
        /// </summary>
        private bool _bResizeContraction = false;

        #region Resize Vars
        /// <summary>
        /// Extra pixels of margin added to every fit test in both passes.
        /// </summary>
        private const double HeightBufferCheck = 10;
        #endregion

        public SecondaryFilterView()
        {
            InitializeComponent();

            // Only this handler decides the direction from a change in size. The per-box
            // SizeChanged handler reuses whatever direction was set last.
            SecFilter.SizeChanged += new SizeChangedEventHandler(OnSizeChangedEvent);
            Loaded += new RoutedEventHandler(SecondaryFilterView_Loaded);
            
            ResetCurrencyCommand = new DelegateCommand(() =>
                {
                    ResetCurrency();
                });

            ResetClassificationCommand = new DelegateCommand(() =>
            {
                ResetClassification();
            });
        }

        private void SecondaryFilterView_Loaded(object sender, RoutedEventArgs e)
        {
            //To accomodate the filter groupboxes dumped in a stackpanel on SecondaryFilterView.xaml for resizing/collapsing
            foreach (object obj in LogicalTreeHelper.GetChildren(FilterStack))
            {
                // The exact-type check only matches FilterGroupBox itself, not subclasses.
                // Removing each handler before adding it stops repeated Loaded events from
                // subscribing twice.
                if (obj.GetType() == typeof(FilterGroupBox))
                {
                    ((FilterGroupBox)obj).SizeChanged -= new SizeChangedEventHandler(SecondaryFilterView_SizeChanged);
                    ((FilterGroupBox)obj).SizeChanged += new SizeChangedEventHandler(SecondaryFilterView_SizeChanged);
                    ((FilterGroupBox)obj).IsVisibleChanged -= new DependencyPropertyChangedEventHandler(SecondaryFilterView_IsVisibleChanged);
                    ((FilterGroupBox)obj).IsVisibleChanged += new DependencyPropertyChangedEventHandler(SecondaryFilterView_IsVisibleChanged);
                    ((FilterGroupBox)obj).FilterActiveEvent -= new FilterGroupBox.FilterActiveEventHandler(SecondaryFilterView_FilterActiveEvent);
                    ((FilterGroupBox)obj).FilterActiveEvent += new FilterGroupBox.FilterActiveEventHandler(SecondaryFilterView_FilterActiveEvent);
                }
            }

            //Wiring of the event handling for filter reverting to disfault values event e.g. From/To Filter Display Dates to default
            if (DataContext is SecondaryFilterViewModel)
            {
                (this.DataContext as SecondaryFilterViewModel).ResetDisplayDateEvent -= new SecondaryFilterViewModel.OnResetDisplayHandler(ResetDisplayDates);
                (this.DataContext as SecondaryFilterViewModel).ResetDisplayDateEvent += new SecondaryFilterViewModel.OnResetDisplayHandler(ResetDisplayDates);
            }
        }

        /// <summary>
        /// Handles active filter event - "No-collapsing filters" for filters have enabled active reset buttons otherwise all filters collapse
        /// </summary>
        private void SecondaryFilterView_FilterActiveEvent(FilterGroupBox sender, bool filterActive)
        {
            // A collapsed filter that becomes active is expanded right away, then a contraction
            // pass runs to collapse some other filter and make room.
            if (filterActive == true && sender.Collapsable == true)
            {
                sender.Collapsable = false;
                _bResizeContraction = true;
                ResizeFilters();
            }
        }

        private void SecondaryFilterView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A box becoming visible needs room, so a contraction pass runs; a box becoming hidden
            // frees space, so an expansion pass runs.
            _bResizeContraction = (bool)e.NewValue;
            ResizeFilters();
        }

        private void SecondaryFilterView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeFilters();
        }

        /// <summary>
        /// Handles detection of collapsable and non-collapsable items in stackpanel
        /// </summary>
        protected void OnSizeChangedEvent(object sender, SizeChangedEventArgs e)
        {
            _bResizeContraction = e.NewSize.Height < e.PreviousSize.Height;
            ResizeFilters();
        }

        private void ResizeFilters()
        {
            if (_bResizeContraction == true)
            {
                // Passes are queued at Render priority instead of running inside the triggering
                // event, so positions are read on a later dispatcher pass.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(OnHeightContraction));
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(OnHeightExpansion));
            }
        }

        /// <summary>
        /// Method to dermine which filters to collapse if height of secondary filter user control is less than that of stackpanel
        /// </summary>
        private void OnHeightContraction()
        {
            IEnumerable children = LogicalTreeHelper.GetChildren(FilterStack);
            List<FilterGroupBox> filterGroups = new List<FilterGroupBox>();
            // Contraction only happens while at least one visible box is still expanded.
            bool bNonCollapsableFilterFound = false;

            //Gather List of children filters
            foreach (object obj in children)
            {
                if (obj.GetType() == typeof(FilterGroupBox))
                {
                    FilterGroupBox groupBox = obj as FilterGroupBox;
                    if (groupBox.Visibility == Visibility.Visible)
                    {
                        if (groupBox.Collapsable == false)
                        {
                            bNonCollapsableFilterFound = true;
                        }
                        filterGroups.Add(groupBox);
                    }
                }
            }

            //Find a filter below a non-collapsable filter, this will be used to determine the method used to contract the filters
            if (bNonCollapsableFilterFound == true)
            {
                bool bNoMoreResize = false;
                //Scan in reverse to find the filter first cutoff by frame view
                bool firstIteration = true;
                // Pass 0 spares active filters. Pass 1 allows them, so an active filter is
                // collapsed only when every qualifying inactive one already is.
                for (int i = 0; i < 2; i++)
                {
                    // Boxes are scanned from the bottom up, and the first expanded box that
                    // qualifies is collapsed; then the method returns, so one box changes per
                    // call.
                    for (int j = filterGroups.Count - 1; j >= 0; j--)
                    {
                        FilterGroupBox groupBox = filterGroups[j];
                        Point tLoc = groupBox.TranslatePoint(new Point(0, 0), FilterStack);

                        // A box qualifies when its expanded bottom edge plus the buffer reaches
                        // the view height. For example, Y=300 and ExpandedHeight=100 give
                        // 300+100+10=410, which is ≥380. bNoMoreResize then makes every box above
                        // it qualify too, and it carries over into the second pass.
                        if ((tLoc.Y + groupBox.ExpandedHeight + HeightBufferCheck >= this.ActualHeight) || bNoMoreResize)
                        {
                            //Find second filter 
                            if (groupBox.Collapsable == false)
                            {
                                if ((!firstIteration || (firstIteration && !groupBox.FilterActive)))
                                {
                                    //Collapse filter if it's second cut off
                                    groupBox.Collapsable = true;
                                    return;
                                }
                            }
                            bNoMoreResize = true;
                        }
                    }
                    firstIteration = false;
                }
            }
        }

        /// <summary>
        /// Method to determine which filters to expand if height of secondary filter user control is greater than that of stackpanel
        /// </summary>
        private void OnHeightExpansion()
        {
            IEnumerable children = LogicalTreeHelper.GetChildren(FilterStack);
            List<FilterGroupBox> filterGroups = new List<FilterGroupBox>();
            // Ends up as the index of the first collapsed filter that is active, or, if none is
            // active, the first collapsed filter; -1 means nothing is collapsed.
            int iLastCollapsedFilter = -1;
            bool bPrevActiveFilter = false;

            //Gather List of children filters
            foreach (object obj in children)
            {
                if (obj.GetType() == typeof(FilterGroupBox))
                {
                    FilterGroupBox groupBox = obj as FilterGroupBox;
                    if (groupBox.Visibility == Visibility.Visible)
                    {
                        if (groupBox.Collapsable)
                        {
                            if (iLastCollapsedFilter == -1)
                            {
                                iLastCollapsedFilter = filterGroups.Count;
                            }
                            else if (groupBox.FilterActive == true && !bPrevActiveFilter)
                            {
                                //prev iteration contained no filters, restart
                                iLastCollapsedFilter = filterGroups.Count;
                            }

                            if (groupBox.FilterActive == true)
                            {
                                bPrevActiveFilter = true;
                            }
                        }
                        filterGroups.Add(groupBox);
                    }
                }
            }

            if (iLastCollapsedFilter >= 0)
            {
                // Height the candidate would regain by expanding. For example, ExpandedHeight 120
                // with ActualHeight 30 gives 90.
                double dAvailableHeight = (filterGroups[iLastCollapsedFilter].ExpandedHeight - filterGroups[iLastCollapsedFilter].ActualHeight);
                bool bFilterExpansion = true;
                //Detect if anything below first hidden filter can be restored
                for (int i = iLastCollapsedFilter + 1; i < filterGroups.Count; i++)
                {
                    FilterGroupBox groupBox = filterGroups[i];
                    Point tLoc = groupBox.TranslatePoint(new Point(0, 0), FilterStack);

                    //Check if any filters below can be expanded
                    if (tLoc.Y + dAvailableHeight + groupBox.ExpandedHeight + HeightBufferCheck >= this.ActualHeight)
                    {
                        bFilterExpansion = false;
                        break;
                    }
                }

                if (bFilterExpansion == true)
                {
                    FilterGroupBox groupActive = filterGroups[iLastCollapsedFilter];
                    Point tLoc = groupActive.TranslatePoint(new Point(0, 0), FilterStack);

                    //Uncollapse filter if space permits
                    if (tLoc.Y + groupActive.ExpandedHeight + HeightBufferCheck < this.ActualHeight)
                    {
                        if (groupActive.Collapsable == true)
                        {
                            groupActive.Collapsable = false;
                        }
                    }
                }
            }
        }

        #region Command method
        public ICommand ResetCurrencyCommand { get; internal set; }
        public ICommand ResetClassificationCommand { get; internal set; }

        #endregion method

        /// <summary>
        /// Clears both combos and both date pickers.
        /// </summary>
        public void Reset()
        {
            ResetCurrency();
            ResetClassification();
            ResetDisplayDates();
        }

        public void ResetDisplayDates()
        {
            // Selecting the current time first moves each picker's displayed month to today.
            // Clearing the selection then leaves no date chosen.
            FromDate.SelectedDate = new DateTime(DateTime.Now.Ticks);
            FromDate.SelectedDate = null;
            ToDate.SelectedDate = new DateTime(DateTime.Now.Ticks);
            ToDate.SelectedDate = null;
        }

        public void ResetCurrency()
        {
            CurrencyCombo.Reset();
        }

        public void ResetClassification()
        {
            ClassificationCombo.Reset();
        }
    }

    /// <summary>
    /// Returns false only for the exact string "Underlying" (case-sensitive); any other string,
    /// null or non-string gives true. ConvertBack is unsupported.
    /// </summary>
    public class UnderlyingBoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is String)
            {
                return string.Compare(value as string, "Underlying") == 0 ? false : true;
            }
            else
            {
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
