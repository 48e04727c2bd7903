/*
 * Names a month alongside its integer ID, as used for the start and end months of a filter.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class MonthModel
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
