/*
 * Describes a country by numeric ID, name and ONSCode string.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class Country
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string ONSCode { get; set; }
    }
}
