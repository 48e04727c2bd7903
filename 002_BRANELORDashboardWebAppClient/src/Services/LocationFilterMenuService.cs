/*
 * Fetches the country, local authority and region lists by GETting fixed relative api routes on
 * the injected HttpClient, one call per list, in any order.
 */
using System.Net.Http.Json;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    public class LocationFilterMenuService : ILocationFilterMenuService
    {
        private HttpClient _httpClient { get; }

        public LocationFilterMenuService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<List<Country>?> GetCountries()
        {
            // A failing status throws from GetFromJsonAsync instead of returning null.
            return await _httpClient.GetFromJsonAsync<List<Country>?>($"api/Country");
        }

        public async Task<List<LocalAuthority>?> GetLocalAuthorities()
        {
            return await _httpClient.GetFromJsonAsync<List<LocalAuthority>?>($"api/LocalAuthority");
        }

        public async Task<List<Region>?> GetRegions()
        {
            return await _httpClient.GetFromJsonAsync<List<Region>?>($"api/Region");
        }
    }
}
