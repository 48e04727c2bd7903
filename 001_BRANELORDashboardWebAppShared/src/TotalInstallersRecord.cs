/*
 * Counts installers for one area, identified by AreaONSCode and AreaName.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class TotalInstallersRecord
    {
        public string AreaONSCode { get; set; }
        public string AreaName { get; set; }

        public int InstallersCount { get; set; }
    }
}
