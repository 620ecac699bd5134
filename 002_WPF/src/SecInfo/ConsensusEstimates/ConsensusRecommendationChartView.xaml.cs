using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using Visifire.Charts;

namespace WPF.SecInfo.ConsensusEstimates
{
    /// <summary>
    /// Consensus Recommendation View.
    /// </summary>
    public partial class ConsensusRecommendationChartView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the ConsensusRecommendationView.
        /// </summary>
        public ConsensusRecommendationChartView()
        {
            InitializeComponent();
            // Starts at 0, outside the 1 to 5 range, so the gauge first shows "No Opinion" and a
            // transparent brush.
            var chartViewModel = new ConsensusRecommendationChartViewModel(0);
            DataContext = chartViewModel;
            // The chart series is bound to a one-item list holding this same view model, so the
            // gauge draws exactly one data point whose YValue comes from it.
            ConsensusGauge.Series[0].DataSource = new List<ConsensusRecommendationChartViewModel> { chartViewModel };
        }
    }

    /// <summary>
    /// Consensus Recommendation Chart View Model.
    /// </summary>
    internal class ConsensusRecommendationChartViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Recommendation value 1 to 5.
        /// </summary>
        private double recommend;

        /// <summary>
        /// Description of Recommendation.
        /// </summary>
        private string recommendDescription;

        /// <summary>
        /// Property changed event for INotifyPropertyChanged implementation (mvvm model changes).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets Y value used for label placement.
        /// </summary>
        public double YValue
        {
            // Always 0.5, so the label sits at the same height whatever the recommendation.
            get
            {
                return 0.5;
            }

            // Only raises the change notice; the value passed in is dropped because the getter is
            // fixed.
            private set
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("YValue"));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the ConsensusRecommendationChartViewModel.
        /// </summary>
        /// <param name="recommendation">Recommendation value.</param>
        public ConsensusRecommendationChartViewModel(double recommendation)
        {
            Recommend = recommendation;
        }

        /// <summary>
        /// Gets Recommend Value.
        /// </summary>
        public string RecommendValue
        {
            get
            {
                // Values outside 1 to 5, including the initial 0, count as no opinion; for example
                // 2.345 shows as "2.35" and 6 shows as "No Opinion".
                if (recommend >= 1 && recommend <= 5)
                {
                    return string.Format("{0:0.00}", Recommend);
                }
                else
                {
                    return "No Opinion";
                }
            }
        }

        /// <summary>
        /// Gets or sets recommend value.
        /// </summary>
        public double Recommend
        {
            get { return recommend; }
            set
            {
                recommend = value;

                // RecommendValue and RecommendBrush are derived from this value, so they are
                // notified here too or bound text and colour would go stale.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Recommend"));
                    PropertyChanged(this, new PropertyChangedEventArgs("RecommendValue"));
                    PropertyChanged(this, new PropertyChangedEventArgs("RecommendBrush"));
                }
            }
        }

        /// <summary>
        /// Gets or sets Recommend Description.
        /// </summary>
        public string RecommendDescription
        {
            get { return recommendDescription; }
            set
            {
                recommendDescription = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RecommendDescription"));
                }
            }
        }

        /// <summary>
        /// Gets color based on the recommend property {red = most sell, dark green = most buy}.
        /// </summary>
        public Brush RecommendBrush
        {
            get
            {
                // Bands are half a point wide with inclusive upper bounds, for example 1.5 is dark
                // green and 1.51 is green; anything outside 1 to 5 is transparent.
                if (recommend >= 1 && recommend <= 5)
                {
                    if (recommend <= 1.5)
                    {
                        return Brushes.DarkGreen; // BUY
                    }
                    else if (recommend <= 2.0)
                    {
                        return Brushes.Green; // OUTPERFORM
                    }
                    else if (recommend <= 2.5)
                    {
                        return Brushes.LightGreen;
                    }
                    else if (recommend <= 3.0)
                    {
                        return Brushes.Yellow; // NEUTRAL
                    }
                    else if (recommend <= 3.5)
                    {
                        return Brushes.Gold;
                    }
                    else if (recommend <= 4.0)
                    {
                        return Brushes.Orange; // UNDERPERFORM
                    }
                    else if (recommend <= 4.5)
                    {
                        return Brushes.Red;
                    }
                    else if (recommend <= 5.0)
                    {
                        return Brushes.DarkRed; // SELL
                    }
                    else
                    {
                        return Brushes.Transparent;
                    }
                }
                else
                {
                    return Brushes.Transparent;
                }
            }
        }
    }
}
