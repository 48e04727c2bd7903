/*
 * Collects filter choices: optional start and end years, start and end months, lists of
 * technologies, places and installation types, and an integer UptakeFilter. Years are nullable
 * ints and the lists have no initializer, so any of them may be null.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class FilterSettings
    {
        public int? StartYear { get; set; }

        public int? EndYear { get; set; }

        public MonthModel StartMonth { get; set; }

        public MonthModel EndMonth { get; set; }

        public List<Technology> Technologies { get; set; }

        public List<Country> Countries { get; set; }

        public List<Region> Regions { get; set; }

        public List<LocalAuthority> LocalAuthorities { get; set; }

        public List<InstallationType> InstallationTypes { get; set; }

        public int UptakeFilter { get; set; }
    }
}
