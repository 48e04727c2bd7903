/*
 * Carries a single count of installers as a result object.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class ActiveInstallersRecord
    {
        public int Count { get; set; }
    }
}
