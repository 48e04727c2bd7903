/*
 * Describes one area, keyed by AreaONSCode, with its installation count and percentage and four
 * nullable measures, each paired with an AreaTypeAverage value. Any measure or average may be
 * null, so comparisons must handle missing values.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationUptakeRecord
    {
        public string AreaONSCode { get; set; }

        public string AreaName { get; set; }

        public int InstallationCount { get; set; }

        public double InstallationPercentage { get; set; }

        public double? OffGasGridPercentage { get; set; }

        public double? AreaTypeAverageOffGasGridPercentage { get; set; }

        public double? FuelPovertyPercentage { get; set; }

        public double? AreaTypeAverageFuelPovertyPercentage { get; set; }

        public double? UrbanPercentage { get; set; }

        public double? AreaTypeAverageUrbanPercentage { get; set; }

        public double? GDHI { get; set; }

        public double? AreaTypeAverageGDHI { get; set; }
    }
}
