/*
 * Pairs a date with an installer count for one period.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class NewInstallersRecord
    {
        public DateTime Date { get; set; }

        public int InstallerCount { get; set; }
    }
}
