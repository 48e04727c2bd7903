/*
 * Holds only the chosen technologies, as a list that may be null.
 */
using BRANELOR.Dashboard.WebApp.Shared;


namespace BRANELOR.Dashboard.WebApp.Client.Models
{
    public class TechnologyFilterChangedSettings
    {
        public List<Technology>? Technologies { get; set; }
    }
}
