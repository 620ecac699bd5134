namespace WPF.SecInfo.SecurityInfo
{
    /// <summary>
    /// The chart of traded volumes: one stacked column series a venue, whose data points the
    /// component's data point style makes clickable.
    /// </summary>
    public class MultiChart : Visifire.Charts.Chart
    {
    }
}
