/*
 * Turns dashboard statistics requests into HTTP calls on relative api routes of an injected
 * HttpClient and deserializes the JSON replies into shared record types. Parameterless methods
 * issue a GET for unfiltered figures. Methods taking FilterSettings first run ValidFilterCheck and
 * only then POST the settings as JSON to a Data, CSV, Top, Bottom or bare route. Most filtered
 * calls return null when the filter fails that check or the status is not success, whereas a GET
 * lets GetFromJsonAsync throw on a failing status. The HttpClient is the only state, so calls can
 * come in any order.
 */
using System.Net.Http.Json;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    public class InstallationStatisticsService : IInstallationStatisticsService
    {
        /// <summary>
        /// Set once by the constructor and never reassigned; the relative routes below resolve
        /// against its BaseAddress, so whoever supplies the client must configure that address.
        /// </summary>
        private HttpClient _httpClient { get; }

        /// <summary>
        /// The client is injected, and this class never creates one itself.
        /// </summary>
        public InstallationStatisticsService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Returns false if filterSettings itself, or its Technologies, InstallationTypes or
        /// LocalAuthorities collection, is null, and true otherwise; empty collections pass. For
        /// example, settings with empty Technologies and InstallationTypes lists but a null
        /// LocalAuthorities return false, so the caller sends no request. Awaiting
        /// Task.CompletedTask completes at once, so the check runs synchronously inside the async
        /// method.
        /// </summary>
        public async Task<bool> ValidFilterCheck(FilterSettings filterSettings)
        {
            if (filterSettings == null)
            {
                await Task.CompletedTask;
                return false;
            }
            if (filterSettings.Technologies == null)
            {
                await Task.CompletedTask;
                return false;
            }
            if (filterSettings.InstallationTypes == null)
            {
                await Task.CompletedTask;
                return false;
            }
            if (filterSettings.LocalAuthorities == null)
            {
                await Task.CompletedTask;
                return false;
            }
            if (filterSettings.LocalAuthorities == null)
            {
                await Task.CompletedTask;
                return false;
            }
            await Task.CompletedTask;
            return true;
        }

        /// <summary>
        /// The count becomes a path segment: a count of 5 requests
        /// api/MonthlyLocalAuthorityClimbers/5. Like the other GETs, a non-success status makes
        /// GetFromJsonAsync throw HttpRequestException instead of returning null.
        /// </summary>
        public async Task<List<MonthlyLocalAuthorityClimbersRecord>?> GetTopMonthlyLocalAuthorityClimbersList(
            int count)
        {
            return await _httpClient.GetFromJsonAsync<List<MonthlyLocalAuthorityClimbersRecord>>($"api/MonthlyLocalAuthorityClimbers/{count}");
        }

        /// <summary>
        /// Unfiltered GET counterpart of the filtered POST to the same controller's Data route
        /// below.
        /// </summary>
        public async Task<InstallationsInstallCostAverageAndAverageCostPerKwRecords?> GetInstallationAverageCostPerKwAverageInstallationCostTimeline()
        {
            return await _httpClient.GetFromJsonAsync<InstallationsInstallCostAverageAndAverageCostPerKwRecords>(
                $"api/AverageCostPerKwAverageInstallationCost");
        }
        
        public async Task<InstallationsInstallCostAverageAndAverageCostPerKwRecords?> GetInstallationAverageCostPerKwAverageInstallationCostTimelineRecords(FilterSettings filterSettings)
        {
            // The POST is sent only when the filter passes the check; an invalid filter reaches
            // the final return null without touching the network.
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/AverageCostPerKwAverageInstallationCost/Data", filterSettings);
                // A failing status also yields null, so a caller cannot tell a rejected filter
                // from a server error by the return value alone.
                if (response.IsSuccessStatusCode == false)
                    return null;
                // Result waits for the body to be read and deserialized; a deserialization failure
                // surfaces wrapped in an AggregateException, and a JSON null body gives null.
                return response.Content.ReadFromJsonAsync<InstallationsInstallCostAverageAndAverageCostPerKwRecords>().Result;
            }
            return null;
        }

        /// <summary>
        /// CSV calls, like the data calls, return null for a non-success status, so an error
        /// response body is never handed to the JSON reader as a list of CSV files.
        /// </summary>
        public async Task<List<CSVFile>?> GetAverageCostTimelineCSVs(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                // Posts the same filter as the Data call above to the CSV route of the same
                // controller, so a chart and its download can be built from identical settings.
                var response = await _httpClient.PostAsJsonAsync($"api/AverageCostPerKwAverageInstallationCost/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Unfiltered property type counts; filtered counts and CSV files come from the Data and
        /// CSV routes of the same controller below.
        /// </summary>
        public async Task<List<InstallationPropertyTypeRecord>?> GetInstallationPropertyTypeCounts()
        {
            return await _httpClient.GetFromJsonAsync<List<InstallationPropertyTypeRecord>?>(
                $"api/InstallationPropertyType");
        }
        
        public async Task<List<InstallationPropertyTypeRecord>?> GetInstallationPropertyTypeCountRecords(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallationPropertyType/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<InstallationPropertyTypeRecord>>().Result;
            }
            return null;
        }

        public async Task<List<CSVFile>?> GetInstallationPropertyTypeCountCSVs(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallationPropertyType/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }
        
        /// <summary>
        /// Same GET, Data and CSV trio as the property type methods, on the InstallationTenureType
        /// routes.
        /// </summary>
        public async Task<List<InstallationTenureTypeRecord>?> GetInstallationTenureTypeCounts()
        {
            return await _httpClient.GetFromJsonAsync<List<InstallationTenureTypeRecord>?>(
                $"api/InstallationTenureType");
        }
        
        public async Task<List<InstallationTenureTypeRecord>?> GetInstallationTenureTypeCountRecords(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallationTenureType/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<InstallationTenureTypeRecord>>().Result;
            }
            return null;
        }

        public async Task<List<CSVFile>?> GetInstallationTenureTypeCountCSVs(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallationTenureType/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        public async Task<ActiveInstallersRecord?> GetActiveInstallers()
        {
            return await _httpClient.GetFromJsonAsync<ActiveInstallersRecord?>(
                $"api/ActiveInstallers");
        }
        
        /// <summary>
        /// Posts to the bare ActiveInstallers route, the same path the GET above uses; only the
        /// HTTP method distinguishes the filtered request from the unfiltered one.
        /// </summary>
        public async Task<ActiveInstallersRecord?> GetActiveInstallersRecords(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/ActiveInstallers", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<ActiveInstallersRecord>().Result;
            }
            return null;
        }
        
        
        /// <summary>
        /// Returns the same ActiveInstallersRecord type as the method above, but from the
        /// ActiveIndividualInstallers route.
        /// </summary>
        public async Task<ActiveInstallersRecord?> GetActiveIndividualInstallersRecords(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/ActiveIndividualInstallers", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<ActiveInstallersRecord>().Result;
            }
            return null;
        }

        public async Task<ActiveProductsRecord?> GetActiveProducts()
        {
            return await _httpClient.GetFromJsonAsync<ActiveProductsRecord?>(
                $"api/ActiveProducts");
        }
        
        /// <summary>
        /// Filtered POST to the bare ActiveProducts route, mirroring the GET above.
        /// </summary>
        public async Task<ActiveProductsRecord?> GetActiveProductsRecord(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/ActiveProducts", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<ActiveProductsRecord>().Result;   
            }
            return null;
        }
        
        /// <summary>
        /// Same record type as GetActiveProductsRecord, read from the ActiveIndividualProducts
        /// route.
        /// </summary>
        public async Task<ActiveProductsRecord?> GetActiveIndividualProductsRecord(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/ActiveIndividualProducts", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<ActiveProductsRecord>().Result;   
            }
            return null;
        }


        public async Task<TotalInstallationsRecord?> GetTotalInstallationsCount()
        {
            return await _httpClient.GetFromJsonAsync<TotalInstallationsRecord?>(
                $"api/TotalInstallations");
        }
        
        /// <summary>
        /// As with active installers and products, the filtered call posts to the same bare route
        /// the GET uses.
        /// </summary>
        public async Task<TotalInstallationsRecord?> GetTotalInstallationsCountRecord(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/TotalInstallations", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<TotalInstallationsRecord>().Result;  
            }
            return null;
        }

        public async Task<InstallationTimelineRecords?> GetInstallationTimeline()
        {
            return await _httpClient.GetFromJsonAsync<InstallationTimelineRecords?>(
                $"api/InstallationTimeline");
        }

        /// <summary>
        /// Filtered timeline data; GetInstallationTimelineCSVs below posts the same filter to the
        /// CSV route.
        /// </summary>
        public async Task<InstallationTimelineRecords?> GetInstallationTimelineRecords(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallationTimeline/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<InstallationTimelineRecords>().Result;
            }
            return null;
        }
        
        /// <summary>
        /// The CSV files arrive as a JSON list of CSVFile objects, not as raw file content.
        /// </summary>
        public async Task<List<CSVFile>?> GetInstallationTimelineCSVs(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallationTimeline/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Without a count segment this route differs from GetTopMonthlyLocalAuthorityClimbersList,
        /// which appends the count to the same path.
        /// </summary>
        public async Task<List<MonthlyLocalAuthorityClimbersRecord>?> GetMonthlyLocalAuthorityClimbersList()
        {
            return await _httpClient.GetFromJsonAsync<List<MonthlyLocalAuthorityClimbersRecord>?>(
                $"api/MonthlyLocalAuthorityClimbers");
        }

        public async Task<List<MonthlyLocalAuthorityClimbersRecord>?> GetMonthlyLocalAuthorityClimbersRecords(
            FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response =
                    await _httpClient.PostAsJsonAsync($"api/MonthlyLocalAuthorityClimbers/Data", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<MonthlyLocalAuthorityClimbersRecord>>().Result;
            }
            return null;
        }

        public async Task<List<CSVFile>?> GetMonthlyLocalAuthorityClimbersCSVFiles(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/MonthlyLocalAuthorityClimbers/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Keys each uptake record by its AreaONSCode, so an area can be looked up by code instead
        /// of by scanning a list.
        /// </summary>
        public async Task<Dictionary<string, InstallationUptakeRecord>?> GetInstallationUptakeDataDictionary(
            FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallationUptake/Data", filterSettings);
                // Unlike every other filtered call here, a failing status returns an empty
                // dictionary rather than null; null still means the filter failed
                // ValidFilterCheck, and callers that rely on this distinction depend on both
                // branches staying as they are.
                if (response.IsSuccessStatusCode == false)
                    return new Dictionary<string, InstallationUptakeRecord>();
                // Each record becomes a key and value pair, and ToDictionary builds the map:
                // records with codes A and B give two entries. A repeated code throws
                // ArgumentException and a null code throws ArgumentNullException; the
                // null-forgiving operator only silences the compiler.
                return response.Content.ReadFromJsonAsync<List<InstallationUptakeRecord>>().Result
                    .Select(i => new { key = i.AreaONSCode!, value = i })
                    .ToDictionary(d => d.key, d => d.value);
            }
            return null;
        }

        /// <summary>
        /// Uptake CSVs follow the usual null-on-failure rule, not the empty-dictionary rule of the
        /// data call above.
        /// </summary>
        public async Task<List<CSVFile>?> GetInstallationUptakeCSVFiles(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/InstallationUptake/CSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Only the filter is sent; this call does not set how many top areas come back.
        /// </summary>
        public async Task<List<HomegrownEnergyAreasRecord>?> GetTopHomegrownEnergyAreasList(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/HomegrownEnergyAreas/Top", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<HomegrownEnergyAreasRecord>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Bottom counterpart of the method above, returning the same record type from the Bottom
        /// route.
        /// </summary>
        public async Task<List<HomegrownEnergyAreasRecord>?> GetBottomHomegrownEnergyAreasList(
            FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/HomegrownEnergyAreas/Bottom", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<HomegrownEnergyAreasRecord>>().Result;
            }
            return null;
        }

        /// <summary>
        /// Top and Bottom CSV downloads use separate TopCSV and BottomCSV routes rather than a
        /// shared CSV route.
        /// </summary>
        public async Task<List<CSVFile>?> GetTopHomegrownEnergyAreasListCSV(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response = await _httpClient.PostAsJsonAsync($"api/HomegrownEnergyAreas/TopCSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;   
            }
            return null;
        }

        public async Task<List<CSVFile>?> GetBottomHomegrownEnergyAreasListCSV(FilterSettings filterSettings)
        {
            if (await ValidFilterCheck(filterSettings))
            {
                var response =
                    await _httpClient.PostAsJsonAsync($"api/HomegrownEnergyAreas/BottomCSV", filterSettings);
                if (response.IsSuccessStatusCode == false)
                    return null;
                return response.Content.ReadFromJsonAsync<List<CSVFile>>().Result;
            }
            return null;
        }
    }
}
