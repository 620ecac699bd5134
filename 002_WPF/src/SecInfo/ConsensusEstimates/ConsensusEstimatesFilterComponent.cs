/*
 * Hosts the consensus filter view as this component's content and gives its currency combo a fresh
 * view model. OnData returns false for null data. When the SDO's command is "W32Controls", OnData
 * places native windows from the SDO's ControlHandle rows into two host slots of the view, then
 * passes every non-null SDO to the base class. OnSize takes the width from the host and leaves the
 * height to the content.
 */
namespace WPF.SecInfo.ConsensusEstimates
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using WPF.Common;
    using WPF.Controls;
    using CurrencyControl = WPF.Controls.Currency;
    using Cmd = ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

    public class ConsensusEstimatesFilterComponent : ZalnoroComponent
    {
        private ConsensusEstimatesFilterView view;

        public ConsensusEstimatesFilterComponent()
        {
            view = new ConsensusEstimatesFilterView();
            view.Currency.DataContext = new CurrencyControl.CurrencyComboViewModel();
            Content = view;
        }

        public override bool OnData(Cmd.SDO sdo, int? nRequestID)
        {
            if (sdo == null)
            {
                return false;
            }
            
            string command;
            sdo.GetAt<string>(SdoField.CommandLineCommand, 0, out command);
            // Only this command embeds windows. Any other command goes straight to the base class.
            if (command == "W32Controls")
            {
                SetW32Controls(sdo);
            }

            return base.OnData(sdo, nRequestID);
        }

        public override bool OnSize(int cx, int cy)
        {
            Width = cx;
            // NaN height lets WPF size the control to its content.
            Height = Double.NaN;
            return true;
        }

        private void SetW32Controls(Cmd.SDO sdo)
        {
            if (sdo == null)
                return;

            IntPtr secNavEdit = IntPtr.Zero;
            // The ControlHandle at row 0 goes into requestButtonHost, and the one at row 1 into
            // secNavEditHost. A zero handle leaves that host unchanged.
            sdo.GetAt(SdoField.ControlHandle, 0, out secNavEdit);

            if (secNavEdit != IntPtr.Zero)
            {
                var w32Container = new W32Container(secNavEdit);
                view.requestButtonHost.Content = w32Container;
            }

            IntPtr requestButton = IntPtr.Zero;
            sdo.GetAt(SdoField.ControlHandle, 1, out requestButton);

            if (requestButton != IntPtr.Zero)
            {
                var w32Container = new W32Container(requestButton);
                view.secNavEditHost.Content = w32Container;
            }
        }
    }
}
