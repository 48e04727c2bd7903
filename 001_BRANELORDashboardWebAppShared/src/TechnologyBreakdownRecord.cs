/*
 * Holds one technology type's installation count and its percentage share.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class TechnologyBreakdownRecord
    {
        public string TechnologyTypeName { get; set; }

        public int InstallationCount { get; set; }

        public double InstallationPercentage { get; set; }
    }
}
