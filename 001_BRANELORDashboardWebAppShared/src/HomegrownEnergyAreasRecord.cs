/*
 * Holds a local authority name with its installation count and percentage.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class HomegrownEnergyAreasRecord
    {
        public string LocalAuthorityName { get; set; }

        public int InstallationCount { get; set; }

        public double InstallationPercentage { get; set; }
    }
}
