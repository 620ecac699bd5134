/*
 * A map from region name to its country filter models, typed so it can be injected by type.
 */
namespace WPF.Cmd.SecuritySearch
{
    using System;
    using System.Collections.Generic;
    using WPF.Cmd.SecuritySearch.CountryFilter;

    public class RegionToCountriesDict : Dictionary<String, List<CountryFilterModel>>
    {
    }
}
