/*
 * Groups monthly installer points with a dictionary of yearly counts; only the monthly list starts
 * non-null.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class ActiveInstallerTimelineRecords
    {
        public List<ActiveInstallerTimelineRecord> MonthlyActiveInstallerRecords { get; set; } = new List<ActiveInstallerTimelineRecord>();

        public Dictionary<int, int> YearlyActiveInstallerRecords { get; set; }
    }
}
