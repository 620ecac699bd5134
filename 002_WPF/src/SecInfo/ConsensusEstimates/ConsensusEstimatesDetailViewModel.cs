/*
 * Groups a listings collection and a periods collection into one bindable object. The constructor
 * creates both empty, and OnPropertyChanged raises PropertyChanged only when a handler is
 * attached.
 */
namespace WPF.SecInfo.ConsensusEstimates
{
    using System.ComponentModel;
    
    class ConsensusEstimatesDetailViewModel : INotifyPropertyChanged
    {        
        public ConsensusEstimatesDetailViewModel()
        {
            Listings = new ListingsViewModel();
            Periods = new PeriodsViewModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public ListingsViewModel Listings { get; set; }

        public PeriodsViewModel Periods { get; set; }
    }
}
