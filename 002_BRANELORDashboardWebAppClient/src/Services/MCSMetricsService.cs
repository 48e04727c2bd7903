/*
 * Fetches scheme metrics from the dashboard API over the injected HttpClient, either as parsed
 * records or as lists of CSVFile. Two methods send plain GETs. The rest take a FilterSettings,
 * pass it to ValidFilterCheck first, and only then POST it as JSON to a Data or CSV endpoint. A
 * rejected filter gives null before anything is posted to the metric's endpoint. A non-success
 * status gives null, or an empty dictionary for the dictionary methods, and any other response has
 * its body deserialized. The instance keeps nothing between calls beyond its client and the
 * statistics service built on that client, so the methods can be called in any order.
 */
using System.Net.Http.Json;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    /// <summary>
    /// Client-side wrapper over the dashboard API's scheme metrics, in the pattern of
    /// InstallationStatisticsService and with its filter check.
    /// </summary>
    public class MCSMetricsService : IMCSMetricsService
    {
        private HttpClient _httpClient { get; }

        /// <summary>
        /// Built in the constructor from the same HttpClient instance the methods here use, and
        /// used only through ValidFilterCheck.
        /// </summary>
        private InstallationStatisticsService _installationStatisticsService { get; }

        public MCSMetricsService(HttpClient httpClient)
        {
            _httpClient = httpClient;
            _installationStatisticsService = new InstallationStatisticsService(httpClient);
        }

        /// <summary>
        /// Hands the whole decision to InstallationStatisticsService.ValidFilterCheck; whenever it
        /// gives false, every filtered method below returns null without posting to its own
        /// endpoint.
        /// </summary>
        private async Task<bool> ValidFilterCheck(FilterSettings filterSettings)
        {
            return await _installationStatisticsService.ValidFilterCheck(filterSettings);
        }

        /// <summary>
        /// Unfiltered GET. Unlike the filtered methods, GetFromJsonAsync throws
        /// HttpRequestException on a non-success status instead of returning null.
        /// </summary>
        public async Task<List<CommonManufacturer>?> GetTopTenCommonManufacturers()
        {
            return await _httpClient.GetFromJsonAsync<List<CommonManufacturer>?>($"api/CommonManufacturers");
        }

        /// <summary>
        /// Posts the filter to the Data endpoint. Null stands both for a rejected filter and for a
        /// failed request, so a caller cannot tell the two apart from the result.
        /// </summary>
        public async Task<List<CommonManufacturer>?> GetTopTenCommonManufacturersRecords(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/CommonManufacturers/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CommonManufacturer>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Unfiltered GET of the same record type the filtered timeline returns; it throws on a
        /// non-success status, like GetTopTenCommonManufacturers.
        /// </summary>
        public async Task<NewInstallerRecords?> GetNewMonthlyInstallers()
        {
            return await _httpClient.GetFromJsonAsync<NewInstallerRecords?>($"api/NewMonthlyInstallers");
        }

        /// <summary>
        /// Filtered form of GetNewMonthlyInstallers: same record type, posted to the Data endpoint,
        /// null on a rejected filter or a failed request.
        /// </summary>
        public async Task<NewInstallerRecords?> GetNewMonthlyInstallersTimeline(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/NewMonthlyInstallers/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<NewInstallerRecords>().Result;
            }
            return null;
        }

        /// <summary>
        /// Same filter check and failure handling, but the CSV endpoint answers with files rather
        /// than records: a List&lt;CSVFile&gt;, the shape DataExportService.SaveZip takes to bundle
        /// them into one zip.
        /// </summary>
        public async Task<List<CSVFile>?> GetNewMonthlyInstallersTimelineCSVs(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/NewMonthlyInstallers/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Posts to the TechnologyBreakdown Data endpoint and returns its records as a list, in the
        /// order the response gives them.
        /// </summary>
        public async Task<List<TechnologyBreakdownRecord>?> GetTechnologyBreakdowns(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/TechnologyBreakdown/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<TechnologyBreakdownRecord>>().Result;
            }
            return null;
        }

        /// <summary>
        /// CSV twin of GetTechnologyBreakdowns: the same filter goes to the CSV endpoint and the
        /// files come back for download or zipping.
        /// </summary>
        public async Task<List<CSVFile>?> GetTechnologyBreakdownsCSV(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/TechnologyBreakdown/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Returns the distribution records as a list; GetInstallerDistributionCountsDictionary and
        /// GetNewInstallerDistributionCountsDictionary post to this same endpoint and reshape the
        /// result.
        /// </summary>
        public async Task<List<TotalInstallersRecord>?> GetInstallerDistributionCounts(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallerDistribution/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<TotalInstallersRecord>>().Result;
            }
            return null;
        }

        /// <summary>
        /// CSV twin of GetInstallerDistributionCounts, with the same null results for a rejected
        /// filter or a failed request.
        /// </summary>
        public async Task<List<CSVFile>?> GetInstallerDistributionCSVFiles(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallerDistribution/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Like GetInstallationUptakeDataDictionary: null for a rejected filter, an empty
        /// dictionary for a failed request, otherwise the records keyed by area code.
        /// </summary>
        public async Task<Dictionary<string, TotalInstallersRecord>?> GetInstallerInstallAreasDictionary(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallerInstallAreas/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return new Dictionary<string, TotalInstallersRecord>();
                // Each record becomes one entry keyed by AreaONSCode. Two records with the same
                // code make ToDictionary throw ArgumentException, and a JSON null body makes it
                // throw ArgumentNullException.
                return response.Content.ReadFromJsonAsync<List<TotalInstallersRecord>>().Result
                    .ToDictionary(i => i.AreaONSCode, i => i);
            }
            return null;
        }

        /// <summary>
        /// CSV twin of GetInstallerInstallAreasDictionary. Unlike that method, a failed request
        /// here gives null, not an empty collection.
        /// </summary>
        public async Task<List<CSVFile>?> GetInstallerInstallAreasCSVFiles(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallerInstallAreas/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Reads the same endpoint as GetInstallerDistributionCounts but keeps only the counts. For
        /// example, records for areas A with 3 installers and B with 5 give {A: 3, B: 5}. A
        /// rejected filter gives null and a failed request gives an empty dictionary.
        /// </summary>
        public async Task<Dictionary<string, int>?> GetInstallerDistributionCountsDictionary(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallerDistribution/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return new Dictionary<string, int>();
                return response.Content.ReadFromJsonAsync<List<TotalInstallersRecord>>().Result
                    .ToDictionary(i => i.AreaONSCode, i => i.InstallersCount);
            }
            return null;
        }

        /// <summary>
        /// Same endpoint as GetInstallerDistributionCounts, keyed by AreaONSCode with whole
        /// records. Its keys and counts therefore match GetInstallerDistributionCountsDictionary,
        /// but every field is kept, and duplicate codes throw in the same way.
        /// </summary>
        public async Task<Dictionary<string, TotalInstallersRecord>?> GetNewInstallerDistributionCountsDictionary(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallerDistribution/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return new Dictionary<string, TotalInstallersRecord>();
                return response.Content.ReadFromJsonAsync<List<TotalInstallersRecord>>().Result
                    .ToDictionary(i => i.AreaONSCode, i => i);
            }
            return null;
        }

        /// <summary>
        /// Posts to the ActiveInstallersTimeline Data endpoint and deserializes a single timeline
        /// object, not a list; null on a rejected filter or a failed request.
        /// </summary>
        public async Task<ActiveInstallerTimelineRecords?> GetActiveInstallersTimelineRecords(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/ActiveInstallersTimeline/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<ActiveInstallerTimelineRecords>().Result;
            }
            return null;
        }

        /// <summary>
        /// CSV twin of GetActiveInstallersTimelineRecords, returning the endpoint's files as sent.
        /// </summary>
        public async Task<List<CSVFile>?> GetActiveInstallersTimelineCSVs(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/ActiveInstallersTimeline/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }
    }
}
