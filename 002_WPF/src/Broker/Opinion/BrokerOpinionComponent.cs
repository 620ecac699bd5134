/*
 * Receives data objects for a broker opinion view. When an object's control type is "W32Controls",
 * it places the native window handles the object carries into the view's two grid hosts, then
 * hands the object to the base component.
 */
using System;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using WPF.Common;

namespace WPF.Broker.Opinion
{
    internal class BrokerOpinionComponent : ZalnoroComponent
    {
        private const SdoField ControlTypeField = (SdoField)4969;
        private const SdoField ParametersField = (SdoField)7166;

        private BrokerOpinionView m_view;

        public BrokerOpinionComponent()
        {
            m_view = new BrokerOpinionView();
            Content = m_view;
        }

        public override bool OnData(SDO sdo, int? nRequestID)
        {
            // A null object returns false without reaching the base handler.
            if (sdo == null) { return false; }
            sdo.GetAt(ControlTypeField, 0, out string CT);

            if (CT == "W32Controls")
            {
                SetW32Controls(sdo);
            }

            return base.OnData(sdo, nRequestID);
        }

        private void SetW32Controls(SDO sdo)
        {
            if (sdo == null) { return; }

            // Reads the handle at the given index of the parameters field. A zero handle leaves
            // that grid's current content unchanged.
            Action<int, WPF.Controls.W32Control> setW32 = (index, grid) =>
            {
                IntPtr hwnd = IntPtr.Zero;
                sdo.GetAt(ParametersField, index, out hwnd);

                if (hwnd != IntPtr.Zero)
                {
                    Controls.W32Container newGridHost = new Controls.W32Container(hwnd);
                    grid.Content = newGridHost;
                }
            };

            // Index 0 fills the analysts grid and index 1 fills the forecasts grid.
            setW32(0, m_view.AnalystsGrid);
            setW32(1, m_view.ForecastsGrid);
        }
    }
}
