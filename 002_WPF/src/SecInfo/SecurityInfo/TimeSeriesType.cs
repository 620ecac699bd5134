namespace WPF.SecInfo.SecurityInfo
{
    /// <summary>
    /// The bar size of a time series request; the request carries it as its number.
    /// </summary>
    public enum TimeSeriesType
    {
        Intraday,
        Days,
        Weeks,
        Months,
        Quarters,
        Years
    }
}
