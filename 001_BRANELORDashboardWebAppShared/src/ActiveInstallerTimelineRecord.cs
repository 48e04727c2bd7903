/*
 * Pairs a date with an installer count as one timeline point.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class ActiveInstallerTimelineRecord
    {
        public DateTime Date { get; set; }

        public int InstallerCount { get; set; }
    }
}
