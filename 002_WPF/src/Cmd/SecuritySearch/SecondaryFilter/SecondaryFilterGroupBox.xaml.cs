/*
 * A GroupBox for one secondary filter that can fold its content away and reports its active and
 * collapsed state to bindings and to the hosting view. Setting Collapsable is what collapses or
 * expands it. The change is queued on the dispatcher, which records the state in _FilterCollapsed
 * and sets the content part's MaxHeight to 0 or to ExpandedHeight. Changing FilterActive raises
 * PropertyChanged for the computed properties ClearButtonVisible and HeaderText, then raises
 * FilterActiveEvent. The Loaded handler records ExpandedHeight and builds the two MaxHeight
 * storyboards, so the Animate methods and the expand height depend on Loaded having run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Threading;

namespace WPF.Cmd.SecuritySearch.SecondaryFilter
{ 
    /// <summary>
    /// Class to customise styling for secondary filters
    /// </summary>
    public class FilterGroupBox : GroupBox, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ClearCommandProperty =
            DependencyProperty.RegisterAttached("ClearCommand", typeof(ICommand), typeof(FilterGroupBox));
        public static readonly DependencyProperty GroupTextProperty =
            DependencyProperty.RegisterAttached("GroupText", typeof(string), typeof(FilterGroupBox));
        /// <summary>
        /// The change callback turns every FilterActive change into notifications for the computed
        /// header and clear-button properties, plus FilterActiveEvent.
        /// </summary>
        public static readonly DependencyProperty FilterActiveProperty = DependencyProperty.RegisterAttached("FilterActive",
            typeof(bool), typeof(FilterGroupBox), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFilterActivChangeCallback)));
        /// <summary>
        /// Despite its name, the view treats a true value as "currently collapsed": its change
        /// callback folds or restores the content.
        /// </summary>
        public static readonly DependencyProperty CollapsableProperty = DependencyProperty.RegisterAttached("Collapsable",
            typeof(bool), typeof(FilterGroupBox), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnCollapsableChangeCallback)));
        public static readonly DependencyProperty CollapseTextProperty = DependencyProperty.RegisterAttached("CollapseText",
            typeof(string), typeof(FilterGroupBox));

        /// <summary>
        /// Both storyboards stay null until the Loaded handler builds them; StopAnimations checks
        /// for that.
        /// </summary>
        private Storyboard _collapseFilterStory;
        private Storyboard _expandFilterStory;

        /// <summary>
        /// Length of both animations in milliseconds; each has one key frame at this time.
        /// </summary>
        private const int AnimationSpeedMs = 100;

        /// <summary>
        /// Collapsed state as last applied by the Collapsable callback or an Animate method;
        /// HeaderText reads it.
        /// </summary>
        public bool _FilterCollapsed;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with the new FilterActive value after the property notifications; the view uses
        /// it to expand a filter that has just become active.
        /// </summary>
        public event FilterActiveEventHandler FilterActiveEvent;
        public delegate void FilterActiveEventHandler(FilterGroupBox sender, bool filterActive);

        /// <summary>
        /// Command property for clearing criteria - e.g. <see cref="SecondaryFilters.ClearCurrencyFilter"/>
        /// </summary>
        public ICommand ClearCommand
        {
            get { return (ICommand)GetValue(ClearCommandProperty); }
            set { SetValue(ClearCommandProperty, value); }
        }

        public string GroupText
        {
            get { return (string)GetValue(GroupTextProperty); }
            set { SetValue(GroupTextProperty, value); }
        }

        public bool FilterActive
        {
            get { return (bool)GetValue(FilterActiveProperty); }
            set { SetValue(FilterActiveProperty, value); }
        }

        public bool Collapsable
        {
            get { return (bool)GetValue(CollapsableProperty); }
            set { SetValue(CollapsableProperty, value); }
        }

        public string CollapseText
        {
            get { return (string)GetValue(CollapseTextProperty); }
            set { SetValue(CollapseTextProperty, value); }
        }

        private static void OnFilterActivChangeCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FilterGroupBox groupBox = sender as FilterGroupBox;
            if (groupBox != null)
            {
                // PropertyChanged has no subscribers before bindings attach, so the notifications
                // are raised only when someone is listening.
                if(groupBox.PropertyChanged != null)
                { 
                    //Mainly satisfy the condition where clear button is only visible when filters activate 
                    groupBox.PropertyChanged(groupBox, new PropertyChangedEventArgs("ClearButtonVisible"));
                    groupBox.PropertyChanged(groupBox, new PropertyChangedEventArgs("HeaderText"));
                }
                //Raise event when filter active
                if(groupBox.FilterActiveEvent != null)
                {
                    // FilterActiveEvent is raised whether or not anything listens to
                    // PropertyChanged.
                    groupBox.FilterActiveEvent(groupBox, (bool)e.NewValue);
                }
            }
        }

        private static void OnCollapsableChangeCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FilterGroupBox groupBox = sender as FilterGroupBox;
            // The deferred work is queued only when the box has PropertyChanged subscribers.
            if (groupBox != null && groupBox.PropertyChanged != null)
            {
                // Queued at Render priority instead of running inside the property change, so the
                // template lookup and the height change happen on a later dispatcher pass.
                sender.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(() =>
                    {
                        groupBox._FilterCollapsed = (bool)e.NewValue;
                        groupBox.PropertyChanged(groupBox, new PropertyChangedEventArgs("HeaderText"));
                        FrameworkElement groupBoxContent = groupBox.Template.FindName("GroupBoxContent", groupBox) as FrameworkElement;
                        if (groupBoxContent != null)
                        {
                            // Any running storyboard is stopped first; otherwise it would keep
                            // driving MaxHeight and override the value set below.
                            groupBox.StopAnimations();
                            if ((bool)e.NewValue)
                            {
                                groupBoxContent.MaxHeight = 0;
                            }
                            else
                            {
                                // Restoring uses the height recorded at Loaded; before Loaded this
                                // is 0, which leaves the content hidden.
                                groupBoxContent.MaxHeight = groupBox.ExpandedHeight;
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Text to display when part of group box header - gets the group text when filter is out of focus
        /// </summary>
        public string HeaderText
        {
            get 
            {
                // The collapse text replaces the group text only when all three flags are true and
                // CollapseText is non-empty. For example, active, collapsible and collapsed with
                // CollapseText "X" gives "X"; if any flag is false, GroupText is returned.
                if (FilterActive == true && Collapsable == true && _FilterCollapsed == true && CollapseText != null && CollapseText != "")
                    return CollapseText;
                else
                    return GroupText;
            }
        }

        /// <summary>
        /// Recorded once, as the whole box's ActualHeight at Loaded, and used as the content's
        /// MaxHeight whenever it is expanded.
        /// </summary>
        public double ExpandedHeight { get; set; }

        public double ContentHeight
        {
            get
            {
                // Falls back to 0 when the template has no part named GroupBoxContent.
                FrameworkElement groupBoxContent = Template.FindName("GroupBoxContent", this) as FrameworkElement;
                if( groupBoxContent != null)
                {
                    return groupBoxContent.ActualHeight;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Visibility of clear button, only visible when clear command is set
        /// </summary>
        public Visibility ClearButtonVisible
        {
            get
            {
                // Hidden rather than Collapsed, so the button keeps its layout space while
                // invisible.
                if(FilterActive == true && ClearCommand != null)
                { 
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public FilterGroupBox()
        {
            ResourceDictionary dict = new ResourceDictionary();

            // The relative pack URI "/<assembly>;component/..." loads the filter's XAML resources
            // from this assembly, and the result replaces any resources already on the control.
            dict.Source = new Uri("/" + this.GetType().Assembly.GetName().Name 
                    + ";component/Cmd/SecuritySearch/SecondaryFilter/FilterGroupBox.xaml", UriKind.Relative);

            this.Resources = dict;

            this.Loaded += new RoutedEventHandler(FilterGroupBox_Loaded);
        }

        public void FilterGroupBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The expanded height is taken from the first layout, so the box must be expanded when
            // it loads for this value to be meaningful.
            ExpandedHeight = this.ActualHeight;

            // The content part found here is the target of both storyboards; the Collapsable
            // callback also uses it.
            DependencyObject groupBoxContent = this.Template.FindName("GroupBoxContent", this) as DependencyObject;
            _collapseFilterStory = new Storyboard();

            DoubleAnimationUsingKeyFrames collapseFilterAnim = new DoubleAnimationUsingKeyFrames();
            
            EasingDoubleKeyFrame collapseFilterKeyFrame = new EasingDoubleKeyFrame();
            collapseFilterKeyFrame.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, AnimationSpeedMs));
            collapseFilterKeyFrame.Value = 0.0;

            collapseFilterAnim.KeyFrames.Add(collapseFilterKeyFrame);
            Storyboard.SetTargetProperty(collapseFilterAnim, new PropertyPath("MaxHeight"));
            Storyboard.SetTarget(collapseFilterAnim, groupBoxContent);
            _collapseFilterStory.Children.Add(collapseFilterAnim);

            _expandFilterStory = new Storyboard();

            DoubleAnimationUsingKeyFrames expandFilterAnim = new DoubleAnimationUsingKeyFrames();

            EasingDoubleKeyFrame expandFilterKeyFrame = new EasingDoubleKeyFrame();
            expandFilterKeyFrame.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, AnimationSpeedMs));
            // The expand target is fixed at this point, so later changes to ExpandedHeight do not
            // affect this animation.
            expandFilterKeyFrame.Value = ExpandedHeight;
            expandFilterAnim.KeyFrames.Add(expandFilterKeyFrame);
            Storyboard.SetTargetProperty(expandFilterAnim, new PropertyPath("MaxHeight"));
            Storyboard.SetTarget(expandFilterAnim, groupBoxContent);
            _expandFilterStory.Children.Add(expandFilterAnim);
        }

        /// <summary>
        /// This runs only after Loaded has created the storyboard, and only when Collapsable is
        /// true. It then marks the box collapsed and refreshes HeaderText.
        /// </summary>
        public void AnimateFilterCollapse()
        {
            if(Collapsable == true)
            {
                _collapseFilterStory.Begin();
                _FilterCollapsed = true;
                PropertyChanged(this, new PropertyChangedEventArgs("HeaderText"));
            }
            

        }

        public void AnimateFilterExpand()
        {
            if (Collapsable == true)
            {
                _expandFilterStory.Begin();
                _FilterCollapsed = false;
                PropertyChanged(this, new PropertyChangedEventArgs("HeaderText"));
            }
        }

        /// <summary>
        /// Either storyboard may still be null before Loaded, so each one is checked separately.
        /// </summary>
        public void StopAnimations()
        {
            if (_expandFilterStory != null)
                _expandFilterStory.Stop();
            if (_collapseFilterStory != null)
                _collapseFilterStory.Stop();
        }
    }
}
