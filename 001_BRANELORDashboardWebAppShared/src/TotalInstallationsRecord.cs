namespace BRANELOR.Dashboard.WebApp.Shared
{
    /// <summary>
    /// Holds a single total installation count for the chosen filters.
    /// </summary>
    public class TotalInstallationsRecord
    {
        public int Count { get; set; }
    }
}
