using System;
using System.Linq;

using System.Windows;

using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

using System.Windows.Controls;
using System.Security;
using System.Windows.Input;

using Visifire.Charts;
using System.Windows.Controls.Primitives;
using Visifire.Gauges;
using System.Globalization;

namespace WPF.PriceExtra.MarketReplay
{
    public partial class SnapableSlider : ZALNORO.Client.Core.Cmd.Managed.WPFComponent
    {
        // We are the datarange and additionally we need to know the ranges set !
        private DateTime m_dtStart;
        private DateTime m_dtEnd;

        public SnapableSlider()
        {
            InitializeComponent();
        }
        
        #region Methods...
        

        #region Events...

    #region Main Bar

    private void MainBar_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        // A value of -1 means the pointer is at or left of the scale's left edge. Any other value
        // is already clamped to 0 to 100.
        double value = this.GetPositionAlongSlider(e);
        if (value != -1)
        {
                MainBar.ToolTipText = (this.Slider.LinearScales[0] as DateTimeLinearScale).GetFormattedString(value);
        }
    }

   

    private double GetPositionAlongSlider(MouseEventArgs e)
    {
        Visifire.Gauges.LinearScale scale= (Visifire.Gauges.LinearScale)Slider.LinearScales[0];
        System.Windows.Point position = e.GetPosition(scale);
        double actualWidth = (double)scale.ActualWidth;
        // StartMargin and EndMargin are fractions of the width, so only the middle span maps to
        // the scale.
        double startMargin = (double)(actualWidth * scale.StartMargin);
        double endMargin = (double)(actualWidth * scale.EndMargin);
        double realWidth = actualWidth - startMargin - endMargin;

        if (position.X > 0)
        {
            // return the percentage of the width since we could not figure out minimum or maximum values...
            return Math.Max(0, Math.Min(100, (double)((position.X - startMargin) / realWidth) * 100.0));
        }
        return -1;
    }



    private void SnapableSlider_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Keeps the gauge as wide as the component, so that pointer positions map onto the full
        // scale.
        Slider.Width = e.NewSize.Width;
    }

    #endregion


        #region WPF Event Handlers...

    /// <summary>
    /// Inherited function, to hande each message corresponding to each topic.
    /// </summary>
    /// <param name="sdo"></param>
    /// <param name="nRequestID"></param>
    /// <returns></returns>
    public override bool OnData(ZALNORO.Client.Core.Cmd.Managed.SDO sdo, int? nRequestID)
    {
        switch (sdo.Topic)
        {
            case SdoTopic.topicCFD_MR_GET_TIME:
                this.ProcessSetRange(sdo);
                break;

            case SdoTopic.topicCFD_MR_GET_TIME_RANGE:
                this.ProcessDataRange(sdo);
                break;

            case SdoTopic.topicCFD_MR_GET_TIME_CHANGE:
                ProcessPositionChange(sdo);
                break;
        }

        // Always returns false, whatever the topic.
        return false;
    }

        #endregion

        #endregion


        /// <summary>
        /// This method to process the mmove of slider
        /// </summary>
        /// <param name="sdo"></param>
        private void ProcessPositionChange(SDO sdo)
        {
            long lDateTimeMsg;
            sdo.GetAt<long>(SdoField.RTD_MR_FIELD_START_DATE_STAMP, 0, out lDateTimeMsg);

            // The stamp is date * 10^9 plus HHmmssfff, so the low nine decimal digits are the time
            // of day. The date part is discarded.
            long lDate = lDateTimeMsg / 1000000000;
            long lTimeMsg = lDateTimeMsg - lDate * 1000000000;

            // The position is measured against the slider's current range; a time outside it gives
            // a value outside 0 to 100.
            double dValue = (this.Slider.LinearScales[0] as DateTimeLinearScale).GetValueFromTime((int)lTimeMsg);

            this.MainDrag.Value = dValue;
        }
        /// <summary>
        /// the idea for the padding is to have about 10% of the range left and right ... then 
        /// we can see a bit of data before ..
        /// </summary>
        /// <param name="nStartTime"></param>
        /// <param name="nEndTime"></param>
        /// <returns></returns>
        private TimeSpan CalculatePadding(int nStartTime, int nEndTime)
        {
            CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;

            // just incase we get incorrect formatting, we just add on enough 0's to the front
            DateTime dtStart = DateTime.ParseExact(nStartTime.ToString("000000000"), "HHmmssfff", invariantCulture);
            DateTime dtEnd = DateTime.ParseExact(nEndTime.ToString("000000000"), "HHmmssfff", invariantCulture);

            TimeSpan timeSpan = dtEnd.Subtract(dtStart);

            double dDiff = timeSpan.TotalSeconds;


            // The padding is 10% of the span in whole seconds: 09:00 to 10:00 gives 6 minutes. A
            // span under 10 s gives no padding, and an end before the start gives negative
            // padding.
            return new TimeSpan(0, 0, 0, (int)(dDiff*0.10));
        }
        /// <summary>
        /// Sets the slider range and the data bar from the data range message
        /// </summary>
        /// <param name="sdo"></param>
        private void ProcessDataRange(SDO sdo)
        {
            // DataRange message ...
            long lStart;
            sdo.GetAt<long>(SdoField.RTD_MR_FIELD_START_DATE_STAMP, 0, out lStart);
            long lEnd;
            sdo.GetAt<long>(SdoField.RTD_MR_FIELD_END_DATE_STAMP, 0, out lEnd);
            
            // strip off the dates and set start and end times
            long lDateStart = lStart / 1000000000;
            long lDateEnd = lEnd / 1000000000;

            // Truncate the time
            Int32 nStartTime = (int)(lStart - (lDateStart * 1000000000));
            Int32 nEndTime = (int)(lEnd - (lDateEnd * 1000000000));

            CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;

            DateTime dtStart = DateTime.ParseExact(nStartTime.ToString("000000000"), "HHmmssfff", invariantCulture);
            DateTime dtEnd = DateTime.ParseExact(nEndTime.ToString("000000000"), "HHmmssfff", invariantCulture);

            // The padded window is clamped to the day of the parsed start, so padding never
            // crosses midnight at either end.
            DateTime dtStartOfDay = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, 0, 0, 0);
            DateTime dtEndOfDay = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, 23, 59, 59); 

            
            // Create a timespan of padding on the range for the slider data
            TimeSpan tsPadding = CalculatePadding(nStartTime, nEndTime);

            DateTime dtNewStart = dtStart.Subtract(tsPadding);
            DateTime dtNewEnd = dtEnd.Add(tsPadding);

            if (dtNewStart < dtStartOfDay)
            {
                dtNewStart = dtStartOfDay;
            }

            if (dtNewEnd > dtEndOfDay)
            {
                dtNewEnd = dtEndOfDay;
            }

            // If the delta between is exactly zero lets add a minute on the end...
            if(dtNewStart == dtNewEnd)
            {
                dtNewEnd = dtNewEnd.AddMinutes(1.0);
            }

            // Reset slider range to the padded range
            SetRange(Convert.ToInt32(dtNewStart.ToString("HHmmssfff")),
                        Convert.ToInt32(dtNewEnd.ToString("HHmmssfff")));

            // The range must be set before this point, so that the bar's percentages are taken
            // against the padded window. The bar itself marks only the unpadded data span.
            DateTimeLinearScale scale = this.Slider.LinearScales[0] as DateTimeLinearScale;

            // Set MyDataRange...
            double dDataStart = scale.GetValueFromTime(nStartTime);
            double dDataEnd = scale.GetValueFromTime(nEndTime);

            MainBar.MinimumValue = dDataStart;
            MainBar.Value = dDataEnd;

        }

        /// <summary>
        /// the range of slider
        /// </summary>
        /// <param name="sdo"></param>
        private void ProcessSetRange(SDO sdo)
        {
            // SetRangeMessage ...
            int nStart = 0;
            int nEnd = 235959999;
            
            sdo.GetAt<Int32>(SdoField.RTD_MR_FIELD_SET_RANGE_START, 0, out nStart);
            sdo.GetAt<Int32>(SdoField.RTD_MR_FIELD_SET_RANGE_END, 0, out nEnd);

            SetRange(nStart, nEnd);
        }

        /// <summary>
        /// Sets the slider range from HHmmssfff time values of today.
        /// </summary>
        /// <param name="lStart"></param>
        /// <param name="lEnd"></param>
        public void SetRange(int lStart, int lEnd)
        {
            // Both times are rebuilt on today's date. A component out of range, such as minutes of
            // 60 or more, makes the DateTime constructor throw.
            DateTime dtCur = DateTime.Now;

            // split the start into its componants
            Int32 nHour = lStart / 10000000;
            Int32 nMin = lStart / 100000 - nHour * 100;
            Int32 nSec = lStart / 1000 - nHour * 10000 - nMin * 100;

            Int32 nHourShifted = (nHour * 10000000) + (nMin * 100000) + nSec * 1000;
            Int32 nMilliseconds = (lStart - nHourShifted);

            this.m_dtStart = new DateTime(dtCur.Year, dtCur.Month, dtCur.Day,
                                            nHour, nMin, nSec, nMilliseconds);

            // And do the end
            nHour = lEnd / 10000000;
            nMin = lEnd / 100000 - nHour * 100;
            nSec = lEnd / 1000 - nHour * 10000 - nMin * 100;

            nHourShifted = (nHour * 10000000) + (nMin * 100000) + nSec * 1000;
            nMilliseconds = (lEnd - nHourShifted);
            
            this.m_dtEnd = new DateTime(dtCur.Year, dtCur.Month, dtCur.Day,
                                            nHour, nMin, nSec, nMilliseconds);

            DateTimeLinearScale scale = this.Slider.LinearScales[0] as DateTimeLinearScale;
            scale.SetRange(this.m_dtStart, this.m_dtEnd);
            // Redraw re-lays the scale so that labels and tooltips use the new window.
            scale.Redraw();

        }
        #endregion

        private void MainDrag_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The marker follows the pointer only between the left-button down and up handlers,
            // which set and release capture.
            if (MainDrag.IsMouseCaptured)
            {
                double value = this.GetPositionAlongSlider(e);
                if (value != -1)
                {
                    MainDrag.Value = value;
                }
            }
        }

        private void DobInValueChange(double d)
        {
            DateTimeLinearScale scale = this.Slider.LinearScales[0] as DateTimeLinearScale;

            // Send a message to get the data at this time...
            SDO sdo = new SDO();
            sdo.Topic = SdoTopic.topicCFD_MR_CHANGE_TIME;

            // Converts the percentage back to a time of day. The stamp sent carries only
            // HHmmssfff, with no date part.
            long lMRTime = scale.GetTimeAsLong(d);
            sdo.SetAtGrow<long>(SdoField.RTD_MR_FIELD_DATE_STAMP, 0, (long)lMRTime);

            sdo.SetAtGrow<Int16>(SdoField.RTD_MR_FIELD_SET_PLAY_VALUE, 0, (Int16)1);

            RequestDataSDO(sdo, false);

        }
        private void MainDrag_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainDrag.BorderBrush = null;
            MainDrag.BorderThickness = new Thickness(0);

            // Capture is released first, and then the last position set while dragging is
            // requested.
            MainDrag.ReleaseMouseCapture();

            DobInValueChange(MainDrag.Value);

        }

        private void MainDrag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move events coming to the marker even when the pointer leaves it.
            MainDrag.CaptureMouse();
            MainDrag.BorderBrush = System.Windows.Media.Brushes.Red;
            MainDrag.BorderThickness = new Thickness(1.0);

        }

    }
}
