/*
 * Describes a technology by numeric ID and name.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class Technology
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
