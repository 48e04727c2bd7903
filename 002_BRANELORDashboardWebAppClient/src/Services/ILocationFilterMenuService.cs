using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    /// <summary>
    /// Supplies the option lists for the location filter menu; results are non-nullable.
    /// </summary>
    public interface ILocationFilterMenuService
    {
        public Task<List<LocalAuthority>> GetLocalAuthorities();
        public Task<List<Region>> GetRegions();
        public Task<List<Country>> GetCountries();
    }
}
