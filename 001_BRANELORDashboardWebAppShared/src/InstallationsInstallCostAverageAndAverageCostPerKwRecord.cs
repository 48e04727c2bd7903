/*
 * Holds one dated point carrying both the average cost per kW and the average installation cost.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationsInstallCostAverageAndAverageCostPerKwRecord
    {
        public DateTime Date { get; set; }

        public double AverageCostPerKw { get; set; }

        public double AverageInstallationCost { get; set; }
    }
}
