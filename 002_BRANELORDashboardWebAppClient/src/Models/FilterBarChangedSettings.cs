/*
 * Carries one snapshot of the filter-bar selections for technologies, the three location levels
 * and installation types. Each list may be null, which is not the same as empty.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Models
{
    public class FilterBarChangedSettings
    {
        public List<Technology>? Technologies { get; set; }
        public List<Country>? Countries { get; set; }
        public List<Region>? Regions { get; set; }
        public List<LocalAuthority>? LocalAuthorities { get; set; }
        public List<InstallationType>? InstallationTypes { get; set; }
    }
}
