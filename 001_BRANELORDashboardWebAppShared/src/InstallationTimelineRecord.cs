/*
 * Pairs a date with an installation count as one timeline point.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationTimelineRecord
    {
        public DateTime Date { get; set; }

        public int InstallationCount { get; set; }
    }
}
