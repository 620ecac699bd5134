/*
 * Holds the two choices for which side of a table shows the latest data, plus a bindable
 * collection of them with one selected choice. The collection starts with a left and a right entry
 * and then selects the entry whose label equals the stored default label. Matching is by label
 * text, so a new DefaultColumnOrder only takes effect when SelectDefaultColumnOrder is called
 * again. A label that matches no entry leaves the current selection unchanged.
 */
namespace WPF.SecInfo.ConsensusEstimates
{
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Cmd = ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

    class ColumnOrderModel
    {
        public ColumnOrderModel(ColumnOrder columnOrder, string label)
        {
            ColumnOrder = columnOrder;
            Label = label;
        }

        /// <summary>
        /// Shared starting selection. The collection adds its own separate instance with the same
        /// label, and SelectDefaultColumnOrder swaps this object for that instance by matching
        /// labels.
        /// </summary>
        public static readonly ColumnOrderModel DefaultColumnOrder = new ColumnOrderModel(ColumnOrder.Right, "Latest on right");

        public ColumnOrder ColumnOrder { get; set; }
        public string Label { get; set; }
    }

    class ColumnOrdersViewModel : ObservableCollection<ColumnOrderModel>
    {
        private ColumnOrderModel selectedColumnOrder = ColumnOrderModel.DefaultColumnOrder;
        private string defaultColumnOrder = ColumnOrderModel.DefaultColumnOrder.Label;

        public ColumnOrdersViewModel()
            : base()
        {
            this.Add(new ColumnOrderModel(ColumnOrder.Left, "Latest on left"));
            this.Add(new ColumnOrderModel(ColumnOrder.Right, "Latest on right"));

            SelectDefaultColumnOrder();
        }

        public ColumnOrderModel SelectedColumnOrder
        {
            get
            {
                return selectedColumnOrder;
            }
            set
            {
                selectedColumnOrder = value;
                // Notification is raised on every assignment, even when the same item is assigned
                // again.
                OnPropertyChanged(new PropertyChangedEventArgs("SelectedColumnOrder"));
            }
        }

        public string DefaultColumnOrder
        {
            get
            {
                return defaultColumnOrder;
            }
            set
            {
                defaultColumnOrder = value;
            }
        }

        public void SelectDefaultColumnOrder()
        {
            // Label comparison is exact and case-sensitive, and when labels repeat, the first
            // entry wins.
            var label = this.Where(c => c.Label == defaultColumnOrder).FirstOrDefault();

            if (label != null)
            {
                SelectedColumnOrder = label;
            }
        }
    }
}
