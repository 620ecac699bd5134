/*
 * Holds the live sort state and the sort-button tooltip settings that the sort view binds to, and
 * updates them from incoming data objects. OnData copies each of its three fields only when GetAt
 * reports it present, so a field missing from an update keeps its previous value. Each setter
 * passes its property name to SetField so bindings are notified.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;
using FieldsAndTopics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.Cmd.Watchlist
{
    public class WatchlistSortViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays Paused until a data object supplies a state.
        /// </summary>
        private LiveSortStates _liveSortStates = LiveSortStates.Paused;

        public LiveSortStates LiveSortState
        {
            get { return _liveSortStates; }
            set { SetField(ref _liveSortStates, value, "LiveSortState"); }
        }

        public WatchlistSortViewModel()
        {
        }

        private string _tooltip;
        public string Tooltip
        {
            get { return _tooltip; }
            set { SetField(ref _tooltip, value, "Tooltip"); }
        }

        private bool _hideTooltip;
        public bool HideTooltip
        {
            get { return _hideTooltip; }
            set { SetField(ref _hideTooltip, value, "HideTooltip"); }
        }
        
        
        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            if (sdo == null)
                return false;
            int liveSortState = 0;
            if (sdo.GetAt(FieldsAndTopics.SdoField.WL_LIVE_SORT_STATE, 0, out liveSortState))
                LiveSortState = (LiveSortStates)liveSortState;

            string tooltip;
            if (sdo.GetAt(FieldsAndTopics.SdoField.WL_SORTBUTTON_TOOLTIP, 0, out tooltip))
                Tooltip = tooltip;

            bool hideTooltip = false;
            if (sdo.GetAt(FieldsAndTopics.SdoField.WL_SORTBUTTON_CUSTOM_HIDE, 0, out hideTooltip))
                HideTooltip = hideTooltip;
            
            // Returns true for any non-null object, whether or not it carried these fields.
            return true;
        }
    }
}
