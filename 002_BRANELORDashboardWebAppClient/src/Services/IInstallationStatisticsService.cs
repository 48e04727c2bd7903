/*
 * Declares asynchronous queries for installation statistics. Most come as a family: a
 * parameterless form, a form that takes FilterSettings, and sometimes a FilterSettings form that
 * returns CSVFile lists for export. Those CSV lists are the same type that
 * IDataExportService.SaveZip accepts. Most results are nullable, so callers must check for null
 * before using them.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    public interface IInstallationStatisticsService
    {
        /// <summary>
        /// The active-installer counts come in three forms that share one record type: unfiltered,
        /// filtered, and filtered per individual.
        /// </summary>
        public Task<ActiveInstallersRecord?> GetActiveInstallers();
        public Task<ActiveInstallersRecord?> GetActiveInstallersRecords(FilterSettings filterSettings);
        public Task<ActiveInstallersRecord?> GetActiveIndividualInstallersRecords(FilterSettings filterSettings);
        public Task<ActiveProductsRecord?> GetActiveProducts();
        public Task<ActiveProductsRecord?> GetActiveProductsRecord(FilterSettings filterSettings);  
        public Task<ActiveProductsRecord?> GetActiveIndividualProductsRecord(FilterSettings filterSettings);
        public Task<TotalInstallationsRecord?> GetTotalInstallationsCount();
        public Task<TotalInstallationsRecord?> GetTotalInstallationsCountRecord(FilterSettings filterSettings);
        public Task<InstallationTimelineRecords?> GetInstallationTimeline();
        public Task<InstallationTimelineRecords?> GetInstallationTimelineRecords(FilterSettings filterSettings);
        /// <summary>
        /// Each CSV variant takes the same FilterSettings as its record counterpart, so one
        /// settings object can be passed to both.
        /// </summary>
        public Task<List<CSVFile>?> GetInstallationTimelineCSVs(FilterSettings filterSettings);
        public Task<List<MonthlyLocalAuthorityClimbersRecord>?> GetMonthlyLocalAuthorityClimbersList();

        /// <summary>
        /// Unlike the other CSV queries, this one declares a non-nullable list.
        /// </summary>
        public Task<List<CSVFile>> GetMonthlyLocalAuthorityClimbersCSVFiles(FilterSettings filterSettings);
        public Task<List<MonthlyLocalAuthorityClimbersRecord>?> GetMonthlyLocalAuthorityClimbersRecords(FilterSettings filterSettings);

        /// <summary>
        /// Takes a count instead of FilterSettings, and this signature puts no bound on that count.
        /// </summary>
        public Task<List<MonthlyLocalAuthorityClimbersRecord>?> GetTopMonthlyLocalAuthorityClimbersList(int count);
        public Task<InstallationsInstallCostAverageAndAverageCostPerKwRecords?> GetInstallationAverageCostPerKwAverageInstallationCostTimeline();
        public Task<InstallationsInstallCostAverageAndAverageCostPerKwRecords?> GetInstallationAverageCostPerKwAverageInstallationCostTimelineRecords(FilterSettings filterSettings);
        public Task<List<CSVFile>?> GetAverageCostTimelineCSVs(FilterSettings filterSettings);
        public Task<List<InstallationPropertyTypeRecord>?> GetInstallationPropertyTypeCounts();
        public Task<List<InstallationPropertyTypeRecord>?> GetInstallationPropertyTypeCountRecords(FilterSettings filterSettings);
        public Task<List<CSVFile>?> GetInstallationPropertyTypeCountCSVs(FilterSettings filterSettings);

        public Task<List<InstallationTenureTypeRecord>?> GetInstallationTenureTypeCounts();

        public Task<List<InstallationTenureTypeRecord>?> GetInstallationTenureTypeCountRecords(FilterSettings filterSettings);

        public Task<List<CSVFile>?> GetInstallationTenureTypeCountCSVs(FilterSettings filterSettings);

        /// <summary>
        /// Returns records keyed by string instead of as a list, and this signature does not fix
        /// what the key means.
        /// </summary>
        public Task<Dictionary<string, InstallationUptakeRecord>?> GetInstallationUptakeDataDictionary(FilterSettings filterSettings);

        public Task<List<CSVFile>?> GetInstallationUptakeCSVFiles(FilterSettings filterSettings);

        /// <summary>
        /// The top and bottom area lists share one record type, and each has a matching CSV query.
        /// </summary>
        public Task<List<HomegrownEnergyAreasRecord>?> GetTopHomegrownEnergyAreasList(FilterSettings filterSettings);

        public Task<List<HomegrownEnergyAreasRecord>?> GetBottomHomegrownEnergyAreasList(FilterSettings filterSettings);
        public Task<List<CSVFile>?> GetTopHomegrownEnergyAreasListCSV(FilterSettings filterSettings);

        public Task<List<CSVFile>?> GetBottomHomegrownEnergyAreasListCSV(FilterSettings filterSettings);
    }
}
