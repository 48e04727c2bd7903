/*
 * Pairs a date with an average cost per kW as one timeline point.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationsAverageCostPerKWRecord
    {
        public DateTime Date { get; set; }

        public double AverageCostPerKw { get; set; }
    }
}
