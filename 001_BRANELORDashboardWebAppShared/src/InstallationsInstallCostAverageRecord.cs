/*
 * Pairs a date with an average installation cost as one point.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationsInstallCostAverageRecord
    {
        public DateTime Date { get; set; }

        public double AverageInstallationCost { get; set; }
    }
}
