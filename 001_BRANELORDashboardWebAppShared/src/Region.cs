namespace BRANELOR.Dashboard.WebApp.Shared
{
    /// <summary>
    /// A filter option; a region belongs to one country.
    /// </summary>
    public class Region
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int CountryID { get; set; }
    }
}
