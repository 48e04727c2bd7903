/*
 * Carries the selections for country, region and local authority, each as a list that may be null.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Models
{
    public class LocationFilterChangedSettings
    {
        public List<Country>? Countries { get; set; }
        public List<Region>? Regions { get; set; }
        public List<LocalAuthority>? LocalAuthorities { get; set; }       
    }
}
