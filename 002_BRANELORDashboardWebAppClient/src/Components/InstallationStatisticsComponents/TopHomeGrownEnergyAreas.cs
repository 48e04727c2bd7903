/*
 * Shows the local authorities with the most installations by reusing BottomHomeGrownEnergyAreas.
 * Only the names, element IDs, title and information markup, and the two service calls differ from
 * the base class. The constructor runs before any component lifecycle method, so these values are
 * in place before the first render. Both data methods pass the filter settings through unchanged
 * and return the service's task without awaiting it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    /// <summary>
    /// The local authorities with the most installations: BottomHomeGrownEnergyAreas' table over
    /// the Top list and its CSV export.
    /// </summary>
    public class TopHomeGrownEnergyAreas : BottomHomeGrownEnergyAreas
    {
        public TopHomeGrownEnergyAreas()
        {
            // Set here, after the base constructor has run, replacing the inherited values.
            fileName = "BRANELOR_areas_with_most_installations_table";
            visualisationID = "top_homegrown_energy_table_area";
            titleID = "top_homegrown_energy_table_area_title_holder";
            filterListID = "top_homegrown_energy_table_area_filter_list_holder";
        }

        protected override string TitleMarkup => "<div class=\"top-home-grown-energy-title\"><div class=\"top-home-grown-energy-title-text\"><h4>Areas with Most Installations</h4></div></div>";

        protected override string InformationMarkup => "<ul><li>This table shows the local authorities with the most installations, based on the percentage of households within the area that have small-scale renewables installed.</li></ul>";

        /// <summary>
        /// The rows come from the Top service call; the inherited table draws them.
        /// </summary>
        protected override Task<List<HomegrownEnergyAreasRecord>> GetAreasList(FilterSettings filterSettings) =>
            InstallationStatisticsService.GetTopHomegrownEnergyAreasList(filterSettings);

        protected override Task<List<CSVFile>> GetAreasListCSV(FilterSettings filterSettings) =>
            InstallationStatisticsService.GetTopHomegrownEnergyAreasListCSV(filterSettings);
    }
}
