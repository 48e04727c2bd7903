/*
 * Describes a local authority by ID, name and household count, linking to its region and country
 * by integer IDs rather than object references.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class LocalAuthority
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int RegionID { get; set; }

        public int CountryID { get; set; }

        public int HouseholdCount { get; set; }

        // extra data for LAs page
        public int InstallationCount { get; set; }
        public double InstalaltionPercentage { get; set; }
    }
}
