/*
 * Describes an installation type by numeric ID and name.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationType
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
