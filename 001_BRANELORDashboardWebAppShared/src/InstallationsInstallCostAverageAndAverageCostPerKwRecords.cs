/*
 * Keeps the two monthly cost series in separate lists and yearly points carrying both averages in
 * an int-keyed dictionary; none of the three starts initialized.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationsInstallCostAverageAndAverageCostPerKwRecords
    {
        public List<InstallationsAverageCostPerKWRecord> MonthlyAverageCostPerKwRecords { get; set; }

        public List<InstallationsInstallCostAverageRecord> MonthlyInstallationsInstallCostAverageRecords { get; set; }

        public Dictionary<int, InstallationsInstallCostAverageAndAverageCostPerKwRecord> YearlyInstallationsInstallCostAverageAndAverageCostPerKwRecords { get; set; }
    }
}
