using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Models
{
    /// <summary>
    /// One change to the country list, raised by the country tick boxes.
    /// </summary>
    public class CountryListFilterChangedInstruction
    {
        public Country Country { get; set; }
        public bool AddCountry { get; set; } = false;
        public bool RemoveCountry { get; set; } = false;
        public bool ClearAllCountries { get; set; } = false;
    }
}
