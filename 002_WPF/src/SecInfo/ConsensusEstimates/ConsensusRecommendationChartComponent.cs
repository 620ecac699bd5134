/*
 * Shows a recommendation value and its description. OnData reads a number from the TimeID field
 * and text from the ListingCode field at row 0, then writes both into the view model on the view's
 * DataContext. When DataContext is null nothing is updated, and when it holds another type the
 * cast throws. Non-null data returns true without calling the base class.
 */
namespace WPF.SecInfo.ConsensusEstimates
{
    using System.Windows;
    using System.Windows.Controls;
    using ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
    using WPF.Common;
    using Cmd = ZALNORO.Client.Core.Cmd.Managed;

    public class ConsensusRecommendationChartComponent : ZalnoroComponent
    {
        private ConsensusRecommendationChartView view;

        public ConsensusRecommendationChartComponent()
        {
            view = new ConsensusRecommendationChartView();
            Content = view;
        }

        public override bool OnData(Cmd.SDO sdo, int? nRequestID)
        {
            if (sdo == null)
            {
                return false;
            }

            double recommend;
            sdo.GetAt<double>(SdoField.TimeID, 0, out recommend);

            string recommendDescription;
            sdo.GetAt<string>(SdoField.ListingCode, 0, out recommendDescription);

            ConsensusRecommendationChartViewModel vm = (ConsensusRecommendationChartViewModel)view.DataContext;
            if (vm != null)
            {
                vm.Recommend = recommend;
                vm.RecommendDescription = recommendDescription;
            }

            return true;
        }
    }
}
