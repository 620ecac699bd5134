/*
 * Holds the reporting periods the user can choose from, with one selected period. Each PeriodModel
 * property is tagged with the SDO field it corresponds to: PeriodType, BestN or Label. Selection
 * starts as the shared DefaultPeriod object, which is not an item of the collection.
 * SelectDefaultPeriod replaces it with the first item whose Id equals DefaultPeriod and keeps the
 * current selection when none matches.
 */
namespace WPF.SecInfo.ConsensusEstimates
{
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Cmd = ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

    class PeriodModel
    {
        public PeriodModel()
        {
        }

        public PeriodModel(int id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Id 1 also seeds the default id that SelectDefaultPeriod matches, and its description is
        /// null.
        /// </summary>
        public static readonly PeriodModel DefaultPeriod = new PeriodModel(1, "Annual", null);

        [Cmd.SDOField((ushort)SdoField.PeriodType)]
        public int Id { get; private set; }

        [Cmd.SDOField((ushort)SdoField.BestN)]
        public string Name { get; private set; }

        [Cmd.SDOField((ushort)SdoField.Label)]
        public string Description { get; private set; }
    }

    class PeriodsViewModel : ObservableCollection<PeriodModel>
    {
        private PeriodModel selectedPeriod = PeriodModel.DefaultPeriod;
        private int defaultPeriod = PeriodModel.DefaultPeriod.Id;

        public PeriodsViewModel()
            : base()
        {
        }

        public PeriodModel SelectedPeriod
        {
            get
            {
                return selectedPeriod;
            }
            set
            {
                // Comparison is by reference, so swapping DefaultPeriod for a collection item with
                // the same Id still notifies, because they are different objects.
                if (selectedPeriod != value)
                {
                    selectedPeriod = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SelectedPeriod"));
                }
            }
        }

        public int DefaultPeriod
        {
            get
            {
                return defaultPeriod;
            }
            set
            {
                defaultPeriod = value;
            }
        }

        public void SelectDefaultPeriod()
        {
            // With duplicate Ids, the first item in collection order is chosen.
            var period = this.Where(p => p.Id == defaultPeriod).FirstOrDefault();

            if (period != null)
            {
                SelectedPeriod = period;
            }
        }
    }
}
