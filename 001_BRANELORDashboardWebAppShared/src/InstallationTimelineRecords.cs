/*
 * Groups monthly installation points with a yearly count dictionary; neither starts initialized,
 * so both may be null.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationTimelineRecords
    {
        public List<InstallationTimelineRecord> MonthlyInstallationTimelineRecords { get; set; }

        public Dictionary<int, int> YearlyInstallationTimelineRecords { get; set; }
    }
}
