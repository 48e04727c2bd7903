/*
 * Describes one change to a region selection. The four flags default to false, and nothing here
 * stops more than one being set.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Models
{
    public class RegionListFilterChangedInstruction
    {
        /// <summary>
        /// Stays null until it is assigned, even though it is declared non-nullable.
        /// </summary>
        public Region Region { get; set; }
        public bool AddRegion { get; set; } = false;
        public bool RemoveRegion { get; set; } = false;
        public bool ClearAllRegions { get; set; } = false;
        public bool AddAllRegions { get; set; } = false;
    }
}
