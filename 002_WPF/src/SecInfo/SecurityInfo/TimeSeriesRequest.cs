/*
 * Describes a time-series request. Each property is tied to an SDO field number by its SDOField
 * attribute, covering a consult-all flag, a series type and start/end dates and times.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    public class TimeSeriesRequest : Request
    {
        [SDOField(547)]
        public bool ConsultAll { get; set; }

        [SDOField(1928)]
        public int TimeSeriesType { get; set; }

        [SDOField(1924)]
        public int StartDate { get; set; }

        [SDOField(1917)]
        public int EndDate { get; set; }

        [SDOField(1926)]
        public int StartTime { get; set; }

        [SDOField(1919)]
        public int EndTime { get; set; }


    }
}
