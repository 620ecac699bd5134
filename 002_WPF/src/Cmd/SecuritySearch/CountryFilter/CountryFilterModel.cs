/*
 * Holds one country row for the filter, with its region, priority, watchlist and access flags;
 * ToString yields the country code alone.
 */
namespace WPF.Cmd.SecuritySearch.CountryFilter
{
    public class CountryFilterModel
    {
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string RegionCode { get; set; }
        public string RegionName { get; set; }
        public int Priority { get; set; }
        public bool IsWatchlist { get; set; }
        public bool HasAccess { get; set; }

        public override string ToString()
        {
            return CountryCode;
        }
    }
}
