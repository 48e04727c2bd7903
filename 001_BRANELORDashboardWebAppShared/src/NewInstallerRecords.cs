/*
 * Groups monthly new-installer points with a yearly dictionary; only the monthly list starts empty
 * rather than null.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class NewInstallerRecords
    {
        public List<NewInstallersRecord> MonthlyNewInstallerRecords { get; set; } = new List<NewInstallersRecord>();

        public Dictionary<int, int> YearlyNewInstallerRecords { get; set; }
    }
}
