/*
 * Row in the currency filter list, holding a currency code, its description and a major or minor
 * grouping as both a number and a label; it displays as its Currency.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using System.ComponentModel;

namespace WPF.Cmd.SecuritySearch.SecondaryFilter.CurrencyFilter
{
    public class CurrencyFilterModel 
    {
        public int MajorMinorType { get; set; }
        public string MajorMinor { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        
        public override string ToString()
        {
            return Currency;
        }
    }
}
