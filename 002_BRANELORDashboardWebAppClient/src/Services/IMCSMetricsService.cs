/*
 * Declares asynchronous queries for installer, manufacturer and technology metrics. Most come in
 * pairs: a FilterSettings query and a CSV export that takes the same settings. The results are
 * nullable, so callers must check for null.
 */
using BRANELOR.Dashboard.WebApp.Shared;


namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    public interface IMCSMetricsService
    {
        /// <summary>
        /// The top-ten manufacturer query has an unfiltered and a filtered form, and the limit of
        /// ten appears only in the name, not as a parameter.
        /// </summary>
        public Task<List<CommonManufacturer>?> GetTopTenCommonManufacturers();
        public Task<List<CommonManufacturer>?> GetTopTenCommonManufacturersRecords(FilterSettings filterSettings);
        
        public Task<NewInstallerRecords?> GetNewMonthlyInstallers();

        public Task<NewInstallerRecords?> GetNewMonthlyInstallersTimeline(FilterSettings filterSettings);

        public Task<List<CSVFile>?> GetNewMonthlyInstallersTimelineCSVs(FilterSettings filterSettings);

        public Task<List<TechnologyBreakdownRecord>?> GetTechnologyBreakdowns(FilterSettings filterSettings);

        public Task<List<CSVFile>?> GetTechnologyBreakdownsCSV(FilterSettings filterSettings);

        public Task<List<TotalInstallersRecord>?> GetInstallerDistributionCounts(FilterSettings filterSettings);

        public Task<List<CSVFile>?> GetInstallerDistributionCSVFiles(FilterSettings filterSettings);

        public Task<Dictionary<string, TotalInstallersRecord>?> GetInstallerInstallAreasDictionary(FilterSettings filterSettings);
        public Task<List<CSVFile>?> GetInstallerInstallAreasCSVFiles(FilterSettings filterSettings);

        /// <summary>
        /// Takes the same filter input as GetInstallerDistributionCounts, but returns a
        /// string-keyed dictionary of integers instead of a list of records.
        /// </summary>
        public Task<Dictionary<string, int>?> GetInstallerDistributionCountsDictionary(FilterSettings filterSettings);

        public Task<Dictionary<string, TotalInstallersRecord>?> GetNewInstallerDistributionCountsDictionary(FilterSettings filterSettings);

        public Task<ActiveInstallerTimelineRecords?> GetActiveInstallersTimelineRecords(FilterSettings filterSettings);

        public Task<List<CSVFile>?> GetActiveInstallersTimelineCSVs(FilterSettings filterSettings);

    }
}
