/*
 * Hosts a WatchlistFilterView and sets it up when a data object reports the component-created
 * event. Two native window handles are read from positions 0 and 1 of the same field and wrapped
 * in W32Container hosts; a zero handle leaves that host empty. The display mode then picks
 * watchlist or quote mode before history is requested. Every non-null data object is then passed
 * on to the base OnData.
 */
using System;
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;
using WPF.Controls;
using FieldsAndTopics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.Cmd.Watchlist
{
    class WatchlistFilterComponent : ZalnoroComponent
    {
        private const FieldsAndTopics.SdoField ComponentEventField = (FieldsAndTopics.SdoField)1781;
        private const FieldsAndTopics.SdoField HostedWindowField = (FieldsAndTopics.SdoField)7166;
        private const FieldsAndTopics.SdoField DisplayModeField = (FieldsAndTopics.SdoField)1550;
        private const int ComponentCreatedEvent = 13;

        public WatchlistFilterComponent()
        {
            WatchlistFilterView view = new WatchlistFilterView();
            Content = view;
        }

        public override bool OnData(SDO sdo, int? nRequestID)
        {
            // A null object returns false without reaching the base handler.
            if (sdo == null)
                return false;

            int componentEvent;
            sdo.GetAt(ComponentEventField, 0, out componentEvent);
            if (componentEvent == ComponentCreatedEvent)
            {
                IntPtr requestButtonHandle = IntPtr.Zero;
                sdo.GetAt(HostedWindowField, 0, out requestButtonHandle);
                // The constructor set the view as Content, so this cast depends on Content not
                // having been replaced since.
                WatchlistFilterView view = Content as WatchlistFilterView;
                if (requestButtonHandle != IntPtr.Zero)
                {
                    view.requestButtonHost.Content = new W32Container(requestButtonHandle);
                }

                IntPtr secNavEditHandle = IntPtr.Zero;
                sdo.GetAt(HostedWindowField, 1, out secNavEditHandle);
                if (secNavEditHandle != IntPtr.Zero)
                {
                    view.secNavEditHost.Content = new W32Container(secNavEditHandle);
                }

                int displayMode;
                sdo.GetAt(DisplayModeField, 0, out displayMode);
                // Mode 0 gives watchlist mode and any other value gives quote mode, so exactly one
                // of the two flags is true.
                view.ViewModel.WatchlistMode = displayMode == 0;
                view.ViewModel.QuoteMode = displayMode != 0;
                view.ViewModel.RequestWatchlistHistory();
            }

            return base.OnData(sdo, nRequestID);
        }
    }
}
