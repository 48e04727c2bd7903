/*
 * Describes one change to a local-authority selection through four flags, which all start false
 * and are independent of each other.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Models
{
    public class LocalAuthorityListFilterChangedInstruction
    {
        /// <summary>
        /// Stays null until it is assigned, even though it is declared non-nullable.
        /// </summary>
        public LocalAuthority LocalAuthority { get; set; }
        public bool AddLocalAuthority { get; set; } = false;
        public bool RemoveLocalAuthority { get; set; } = false;
        public bool ClearAllLocalAuthority { get; set; } = false;
        public bool AddAllLocalAuthority { get; set; } = false;
    }
}
