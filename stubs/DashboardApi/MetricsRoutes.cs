// Stand-in for the dashboard's web API server: the Scheme Insights routes (manufacturers,
// technology breakdown, new and active contractors, contractors per area), computed from
// Data/dashboard-data.json. Not the real server. Installation types do not affect the contractor
// maps and timelines.

using BRANELOR.Dashboard.WebApp.Shared;

namespace DashboardApi
{
    public static class MetricsRoutes
    {
        public static void MapMetricsRoutes(this WebApplication app, StubData data)
        {
            app.MapGet("api/CommonManufacturers", () => CommonManufacturers(data, null));
            app.MapPost("api/CommonManufacturers/Data", (FilterSettings filter) => CommonManufacturers(data, filter));
            app.MapPost("api/CommonManufacturers/CSV", (FilterSettings filter) =>
                new List<CSVFile> { StubCsv.File("common_manufacturers.csv", CommonManufacturers(data, filter)) });

            app.MapGet("api/NewMonthlyInstallers", () => NewInstallers(data, null));
            app.MapPost("api/NewMonthlyInstallers/Data", (FilterSettings filter) => NewInstallers(data, filter));
            app.MapPost("api/NewMonthlyInstallers/CSV", (FilterSettings filter) =>
            {
                var records = NewInstallers(data, filter);
                return new List<CSVFile>
                {
                    StubCsv.File("new_installers_monthly.csv", records.MonthlyNewInstallerRecords),
                    StubCsv.File("new_installers_yearly.csv", records.YearlyNewInstallerRecords.Select(y => new { Year = y.Key, InstallerCount = y.Value }))
                };
            });

            app.MapPost("api/TechnologyBreakdown/Data", (FilterSettings filter) => TechnologyBreakdown(data, filter));
            app.MapPost("api/TechnologyBreakdown/CSV", (FilterSettings filter) =>
                new List<CSVFile> { StubCsv.File("technology_breakdown.csv", TechnologyBreakdown(data, filter)) });

            app.MapPost("api/InstallerDistribution/Data", (FilterSettings filter) => InstallerDistribution(data, filter));
            app.MapPost("api/InstallerDistribution/CSV", (FilterSettings filter) =>
                new List<CSVFile> { StubCsv.File("installer_distribution.csv", InstallerDistribution(data, filter)) });

            app.MapPost("api/InstallerInstallAreas/Data", (FilterSettings filter) => InstallerInstallAreas(data, filter));
            app.MapPost("api/InstallerInstallAreas/CSV", (FilterSettings filter) =>
                new List<CSVFile> { StubCsv.File("installer_install_areas.csv", InstallerInstallAreas(data, filter)) });

            app.MapPost("api/ActiveInstallersTimeline/Data", (FilterSettings filter) => ActiveInstallersTimeline(data, filter));
            app.MapPost("api/ActiveInstallersTimeline/CSV", (FilterSettings filter) =>
            {
                var records = ActiveInstallersTimeline(data, filter);
                return new List<CSVFile>
                {
                    StubCsv.File("active_installers_monthly.csv", records.MonthlyActiveInstallerRecords),
                    StubCsv.File("active_installers_yearly.csv", records.YearlyActiveInstallerRecords.Select(y => new { Year = y.Key, InstallerCount = y.Value }))
                };
            });
        }

        /// <summary>The ten manufacturers with the most filtered installations, commonest first.</summary>
        static List<CommonManufacturer> CommonManufacturers(StubData data, FilterSettings filter)
        {
            var installations = StubFilter.Apply(data, filter).ToList();
            return installations.GroupBy(i => i.Manufacturer)
                .Select(g => new CommonManufacturer
                {
                    ManufacturerName = g.Key,
                    InstallationCount = g.Count(),
                    InstalaltionPercentage = 100.0 * g.Count() / installations.Count
                })
                .OrderByDescending(m => m.InstallationCount).ThenBy(m => m.ManufacturerName).Take(10).ToList();
        }

        static List<TechnologyBreakdownRecord> TechnologyBreakdown(StubData data, FilterSettings filter)
        {
            var installations = StubFilter.Apply(data, filter).ToList();
            var names = data.Technologies.ToDictionary(t => t.ID, t => t.Name);
            return installations.GroupBy(i => i.TechnologyID)
                .Select(g => new TechnologyBreakdownRecord
                {
                    TechnologyTypeName = names[g.Key],
                    InstallationCount = g.Count(),
                    InstallationPercentage = 100.0 * g.Count() / installations.Count
                })
                .OrderByDescending(t => t.InstallationCount).ToList();
        }

        /// <summary>Contractors passing the technology filter (any of theirs) and the location filter (by home area).</summary>
        static IEnumerable<ContractorData> Contractors(StubData data, FilterSettings filter)
        {
            var las = data.LocalAuthorities.ToDictionary(l => l.ID);
            return data.Contractors.Where(c => c.TechnologyIDs.Any(t => StubFilter.InTechnologies(t, filter))
                && StubFilter.InLocation(las[c.HomeLocalAuthorityID], filter));
        }

        /// <summary>The first day of each month of the filter's range; an open end runs to the data's first certificate or to this month.</summary>
        static List<DateTime> Months(StubData data, FilterSettings filter)
        {
            var (from, to) = StubFilter.Range(filter);
            var first = data.Contractors.Min(c => c.CertifiedFrom);
            var month = from ?? new DateTime(first.Year, first.Month, 1);
            var end = to ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
            var months = new List<DateTime>();
            for (; month < end; month = month.AddMonths(1))
                months.Add(month);
            return months;
        }

        /// <summary>Contractors by the month they were first certified, with every month of the range and a total per year.</summary>
        static NewInstallerRecords NewInstallers(StubData data, FilterSettings filter)
        {
            var contractors = Contractors(data, filter).ToList();
            var monthly = Months(data, filter).Select(m => new NewInstallersRecord
            {
                Date = m,
                InstallerCount = contractors.Count(c => c.CertifiedFrom >= m && c.CertifiedFrom < m.AddMonths(1))
            }).ToList();
            return new NewInstallerRecords
            {
                MonthlyNewInstallerRecords = monthly,
                YearlyNewInstallerRecords = monthly.GroupBy(r => r.Date.Year).ToDictionary(g => g.Key, g => g.Sum(r => r.InstallerCount))
            };
        }

        /// <summary>Contractors certified at each month end of the range; a year's count is that at its last month end in the range.</summary>
        static ActiveInstallerTimelineRecords ActiveInstallersTimeline(StubData data, FilterSettings filter)
        {
            var contractors = Contractors(data, filter).ToList();
            var monthly = Months(data, filter).Select(m => new ActiveInstallerTimelineRecord
            {
                Date = m,
                InstallerCount = contractors.Count(c => c.CertifiedFrom < m.AddMonths(1) && (c.CertifiedTo == null || c.CertifiedTo >= m.AddMonths(1)))
            }).ToList();
            return new ActiveInstallerTimelineRecords
            {
                MonthlyActiveInstallerRecords = monthly,
                YearlyActiveInstallerRecords = monthly.GroupBy(r => r.Date.Year).ToDictionary(g => g.Key, g => g.Last().InstallerCount)
            };
        }

        /// <summary>Per area passing the location filter, contractors certified at some time in the range whose home it is.</summary>
        static List<TotalInstallersRecord> InstallerDistribution(StubData data, FilterSettings filter)
        {
            var (from, to) = StubFilter.Range(filter);
            var contractors = Contractors(data, filter)
                .Where(c => (to == null || c.CertifiedFrom < to) && (from == null || c.CertifiedTo == null || c.CertifiedTo >= from)).ToList();
            return AreaCounts(data, filter, la => contractors.Count(c => c.HomeLocalAuthorityID == la.ID));
        }

        /// <summary>Per area passing the location filter, distinct contractors of the filtered installations there.</summary>
        static List<TotalInstallersRecord> InstallerInstallAreas(StubData data, FilterSettings filter)
        {
            var installations = StubFilter.Apply(data, filter, true).ToList();
            return AreaCounts(data, filter, la => installations.Where(i => i.LocalAuthorityID == la.ID).Select(i => i.ContractorID).Distinct().Count());
        }

        static List<TotalInstallersRecord> AreaCounts(StubData data, FilterSettings filter, Func<LocalAuthorityData, int> count)
        {
            return data.LocalAuthorities.Where(la => StubFilter.InLocation(la, filter)).Select(la => new TotalInstallersRecord
            {
                AreaONSCode = la.ONSCode,
                AreaName = la.Name,
                InstallersCount = count(la)
            }).ToList();
        }
    }
}
