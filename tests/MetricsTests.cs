/*
 * Tests the metrics client service against the in-process host, checking its answers against
 * StubData, and renders metrics components through ServerSwitch contexts. Here Filter always
 * covers whole years and installation type 1, with technologies picked by ID. Drawing a chart
 * changes no markup, so the chart tests count JS interop calls to the drawing script instead.
 */
using BRANELOR.Dashboard.WebApp.Client.Components.BRANELORMetricsComponents;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Bunit;
using DashboardApi;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BRANELOR.Dashboard.Tests
{
    public class MetricsTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> factory;
        private readonly MCSMetricsService service;
        private readonly StubData data;
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        public MetricsTests(WebApplicationFactory<Program> factory)
        {
            this.factory = factory;
            service = new MCSMetricsService(factory.CreateClient());
            data = StubData.Load(factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath);
        }

        /// <summary>
        /// Passing no IDs gives an empty technology list, which the tests treat as covering all
        /// technologies.
        /// </summary>
        static FilterSettings Filter(int startYear, int endYear, params int[] technologyIDs) => new FilterSettings
        {
            StartYear = startYear,
            StartMonth = new MonthModel { ID = 1 },
            EndYear = endYear,
            EndMonth = new MonthModel { ID = 12 },
            Technologies = technologyIDs.Select(id => new Technology { ID = id }).ToList(),
            InstallationTypes = new List<InstallationType> { new InstallationType { ID = 1 } },
            LocalAuthorities = new List<LocalAuthority>(),
            Countries = new List<Country>(),
            Regions = new List<Region>()
        };

        [Fact]
        public async Task TechnologyBreakdownAddsUpToTheFilteredInstallationsOfTheChosenType()
        {
            var breakdown = await service.GetTechnologyBreakdowns(Filter(2015, 2016, 1, 3));

            // The expected count covers 2015 and 2016, technology 1 or 3, and installation type 1
            // only.
            Assert.Equal(data.Installations.Count(i => i.Date.Year is 2015 or 2016 && i.TechnologyID is 1 or 3 && i.InstallationTypeID == 1),
                breakdown.Sum(t => t.InstallationCount));
            // The percentages of the breakdown must add up to 100 within 6 decimal places.
            Assert.Equal(100, breakdown.Sum(t => t.InstallationPercentage), 6);
        }

        [Fact]
        public async Task NewContractorMonthsFollowTheDateRange()
        {
            var records = await service.GetNewMonthlyInstallersTimeline(Filter(2012, 2013));

            // Two whole years give 24 monthly records, compared by exact date from 1 Jan 2012 in
            // order.
            Assert.Equal(Enumerable.Range(0, 24).Select(m => new DateTime(2012, 1, 1).AddMonths(m)),
                records.MonthlyNewInstallerRecords.Select(r => r.Date));
            // The yearly figures are keyed by year, and the 2013 entry must equal the number of
            // contractors certified from a date in 2013.
            Assert.Equal(data.Contractors.Count(c => c.CertifiedFrom.Year == 2013), records.YearlyNewInstallerRecords[2013]);
        }

        [Fact]
        public async Task DistributionIsKeyedByTheAreasONSCodes()
        {
            var filter = Filter(2009, 2026);
            // Adding country 4 limits the distribution to that country's local authorities.
            filter.Countries.Add(new Country { ID = 4 });

            var distribution = await service.GetNewInstallerDistributionCountsDictionary(filter);

            // Both sides are sorted, so only the set of ONS codes matters; each value must also
            // carry its own key as AreaONSCode.
            Assert.Equal(data.LocalAuthorities.Where(l => l.CountryID == 4).Select(l => l.ONSCode).Order(), distribution.Keys.Order());
            Assert.All(distribution, d => Assert.Equal(d.Key, d.Value.AreaONSCode));
        }

        [Fact]
        public async Task ManufacturersAreAtMostTenCommonestFirst()
        {
            var manufacturers = await service.GetTopTenCommonManufacturersRecords(Filter(2009, 2026));

            Assert.InRange(manufacturers.Count, 1, 10);
            // OrderByDescending is stable, so this holds exactly when counts never rise down the
            // list, whatever order ties come in.
            Assert.Equal(manufacturers.OrderByDescending(m => m.InstallationCount), manufacturers);
        }

        [Fact]
        public void ManufacturersTableShowsAManufacturer()
        {
            using var context = new ServerSwitch().Context(factory, new AppState());

            var table = context.Render<CommonManufacturersTable>();

            // The expected name is the stub's manufacturer with the most installations; MaxBy
            // keeps the first group on a tie.
            var top = data.Installations.GroupBy(i => i.Manufacturer).MaxBy(g => g.Count()).Key;
            table.WaitForAssertion(() => Assert.Contains(top, table.Markup));
        }

        [Fact]
        public void TimelinesDrawOnceTheirChartAreaIsThereAndAgainAfterAFilterChange()
        {
            TimelineDrawsInItsChartArea<NewInstallersChart>("GenerateNewInstallersChart", "#new_installers_timeline_chart_dataviz");
            TimelineDrawsInItsChartArea<ActiveInstallersTimelineChart>("GenerateActiveInstallersTimelineChart", "#active_installers_timeline_chart_dataviz");
        }

        private void TimelineDrawsInItsChartArea<T>(string script, string chartArea) where T : IComponent
        {
            var appState = new AppState();
            using var context = new ServerSwitch().Context(factory, appState);
            // Read on the renderer's dispatcher, where the charts call their script.
            int Draws() => context.Renderer.Dispatcher.InvokeAsync(() => context.JSInterop.Invocations.Count(i => i.Identifier == script)).Result;

            // Drawing renders nothing, so these wait on the script calls themselves.
            var chart = context.Render<T>();
            // Waits for the first draw, which needs the loaded data and the chart area to be
            // present.
            Assert.True(SpinWait.SpinUntil(() => Draws() > 0, Wait));
            chart.Find(chartArea);
            Thread.Sleep(200);
            // After a short pause, the first load must still have drawn exactly once.
            Assert.Equal(1, Draws());

            chart.InvokeAsync(() => appState.UpdateDateFilter(null, AppState.Months[0], 2015, AppState.Months[11], 2020));
            // Changing the date filter reloads the data and must call the script again.
            Assert.True(SpinWait.SpinUntil(() => Draws() > 1, Wait));
            chart.Find(chartArea);
        }

        [Fact]
        public void DistributionMapReloadedWithNoAreasSaysSo()
        {
            var appState = new AppState();
            var server = new ServerSwitch();
            using var context = server.Context(factory, appState);
            var map = context.Render<InstallersDistributionMap>();
            map.WaitForAssertion(() => map.Find("#installers_map_dataviz"), Wait);

            server.Status = System.Net.HttpStatusCode.OK;
            // After the first load, every request is answered with an empty JSON array, so the
            // reload returns no areas.
            server.Body = "[]";
            map.InvokeAsync(() => appState.UpdateDateFilter(null, AppState.Months[0], 2015, AppState.Months[11], 2020));

            map.WaitForAssertion(() => Assert.Contains("There are no records to show", map.Markup), Wait);
        }
    }
}
