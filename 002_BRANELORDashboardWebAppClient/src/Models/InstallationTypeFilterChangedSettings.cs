/*
 * Holds only the chosen installation types, as a list that may be null.
 */
using BRANELOR.Dashboard.WebApp.Shared;


namespace BRANELOR.Dashboard.WebApp.Client.Models
{
    public class InstallationTypeFilterChangedSettings
    {
        public List<InstallationType>? InstallationTypes { get; set; }
    }
}
