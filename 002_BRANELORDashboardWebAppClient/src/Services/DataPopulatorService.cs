/*
 * Loads the allowed technology and installation type lists from the server's API by deserializing
 * JSON from GET requests on one injected HttpClient.
 */
using BRANELOR.Dashboard.WebApp.Shared;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    public class DataPopulatorService : IDataPopulatorService
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Relative request paths resolve against this client's BaseAddress, which must be set.
        /// </summary>
        public DataPopulatorService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<List<Technology>> GetAllowedTechnologyTypes()
        {
            // A non-success HTTP status throws instead of returning an empty list.
            return await _httpClient.GetFromJsonAsync<List<Technology>>("api/Technology");
        }

        public async Task<List<InstallationType>> GetAllowedInstallationTypes()
        {
            return await _httpClient.GetFromJsonAsync<List<InstallationType>>("api/InstallationType");
        }
    }
}
