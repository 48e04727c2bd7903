/*
 * Holds a manufacturer's name, its installation count and its percentage share as a double.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class CommonManufacturer
    {
        public string ManufacturerName { get; set; }

        public int InstallationCount { get; set; }

        public double InstalaltionPercentage { get; set; }
    }
}
