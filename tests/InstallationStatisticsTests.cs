/*
 * Tests the installation statistics client service against the in-process API host built by
 * WebApplicationFactory, and compares its answers with StubData loaded from that host's content
 * root. Component tests render statistics components in bUnit contexts from ServerSwitch, which
 * sits in the HTTP path. ServerSwitch can hold requests (Hold, Held), replace answers (Status,
 * Body) and count answers (Answered). The loading-view tests use this to check what a component
 * shows while a reload is pending, after a null answer, and when an older answer arrives after a
 * newer one. The class fixture shares one factory across tests, while each component test builds
 * its own AppState and context.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents;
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
    public class InstallationStatisticsTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> factory;
        private readonly StubData data;
        /// <summary>
        /// Built from factory.CreateClient, so its requests go straight to the host without passing
        /// through a ServerSwitch; tests use it both as the subject and to compute expected values.
        /// </summary>
        private readonly InstallationStatisticsService service;

        public InstallationStatisticsTests(WebApplicationFactory<Program> factory)
        {
            this.factory = factory;
            service = new InstallationStatisticsService(factory.CreateClient());
            data = StubData.Load(factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath);
        }

        /// <summary>
        /// The defaults span January 2009 to December 2030 and leave every list empty. The first
        /// test shows that empty lists restrict nothing, since the unfiltered total equals every
        /// stub installation.
        /// </summary>
        private static FilterSettings Filter(int startYear = 2009, int startMonth = 1, int endYear = 2030, int endMonth = 12) => new FilterSettings
        {
            StartYear = startYear,
            StartMonth = new MonthModel { ID = startMonth },
            EndYear = endYear,
            EndMonth = new MonthModel { ID = endMonth },
            Technologies = new List<Technology>(),
            InstallationTypes = new List<InstallationType>(),
            LocalAuthorities = new List<LocalAuthority>(),
            Countries = new List<Country>(),
            Regions = new List<Region>()
        };

        [Fact]
        public async Task TechnologyFilterAndDateRangeChangeTheTotal()
        {
            var technology = data.Technologies.First();
            var technologyFilter = Filter();
            technologyFilter.Technologies.Add(technology);
            var from = new DateTime(2020, 3, 1);
            // The exclusive upper bound is the first day after the end month, so the inclusive
            // range March 2020 to June 2022 is compared with dates from 1 Mar 2020 up to, but not
            // including, 1 Jul 2022.
            var to = new DateTime(2022, 7, 1);

            var all = await service.GetTotalInstallationsCountRecord(Filter());
            var ofTechnology = await service.GetTotalInstallationsCountRecord(technologyFilter);
            var inRange = await service.GetTotalInstallationsCountRecord(Filter(2020, 3, 2022, 6));

            Assert.Equal(data.Installations.Count, all.Count);
            Assert.Equal(data.Installations.Count(i => i.TechnologyID == technology.ID), ofTechnology.Count);
            Assert.Equal(data.Installations.Count(i => i.Date >= from && i.Date < to), inRange.Count);
            // Ensures the stub data has installations outside both the technology and the range;
            // otherwise the equality checks above could pass without the filters doing anything.
            Assert.True(ofTechnology.Count < all.Count && inRange.Count < all.Count);
        }

        [Fact]
        public async Task OneLocalAuthorityGivesThatAuthoritysFigures()
        {
            // Takes the first authority with at least one installation, so the top-areas list is
            // not empty and First() finds a row.
            var authority = data.LocalAuthorities.First(l => data.Installations.Any(i => i.LocalAuthorityID == l.ID));
            var filter = Filter();
            filter.LocalAuthorities.Add(new LocalAuthority { ID = authority.ID, Name = authority.Name });
            var count = data.Installations.Count(i => i.LocalAuthorityID == authority.ID);

            var total = await service.GetTotalInstallationsCountRecord(filter);
            var top = (await service.GetTopHomegrownEnergyAreasList(filter)).First();

            Assert.Equal(count, total.Count);
            Assert.Equal(authority.Name, top.LocalAuthorityName);
            Assert.Equal(count, top.InstallationCount);
            // The percentage is installations per 100 households, compared to 6 decimal places;
            // for example, 12 installations over 4,800 households gives 0.25.
            Assert.Equal(100.0 * count / authority.HouseholdCount, top.InstallationPercentage, 6);
        }

        [Theory]
        [InlineData(nameof(FilterSettings.Technologies))]
        [InlineData(nameof(FilterSettings.InstallationTypes))]
        [InlineData(nameof(FilterSettings.LocalAuthorities))]
        public async Task NullFilterListGivesNullWithoutARequest(string list)
        {
            var filter = Filter();
            // Reflection sets the named list property to null, so one test body covers all three
            // lists.
            typeof(FilterSettings).GetProperty(list).SetValue(filter, null);
            // No base address: any request would throw.
            var offline = new InstallationStatisticsService(new HttpClient());

            // A null result rather than a thrown exception shows that the service rejected the
            // filter before sending anything.
            Assert.Null(await offline.GetTotalInstallationsCountRecord(filter));
        }

        [Fact]
        public async Task TimelineHasOnePointPerMonthOfTheRange()
        {
            // November 2019 to February 2021 inclusive is 2 + 12 + 2 = 16 months.
            var timeline = await service.GetInstallationTimelineRecords(Filter(2019, 11, 2021, 2));

            var months = timeline.MonthlyInstallationTimelineRecords;
            Assert.Equal(16, months.Count);
            // Each point is reduced to the first of its month, so only year and month are
            // compared, in order, starting from November 2019.
            Assert.Equal(Enumerable.Range(0, 16).Select(m => new DateTime(2019, 11, 1).AddMonths(m)), months.Select(m => new DateTime(m.Date.Year, m.Date.Month, 1)));
            // The monthly counts must add up to every installation from 1 Nov 2019 up to 1 Mar
            // 2021, so none is dropped or counted twice.
            Assert.Equal(data.Installations.Count(i => i.Date >= new DateTime(2019, 11, 1) && i.Date < new DateTime(2021, 3, 1)), months.Sum(m => m.InstallationCount));
        }

        [Fact]
        public async Task ZippedCsvAnswerHoldsTheNamedEntriesWithTheirHeader()
        {
            var export = new DataExportService();
            var files = await service.GetTopHomegrownEnergyAreasListCSV(Filter());
            var shown = await service.GetTopHomegrownEnergyAreasList(Filter());

            // SaveZip returns the archive as bytes; its entry names must match the file names in
            // the same order.
            using var zip = new ZipArchive(new MemoryStream(export.SaveZip(files)));

            Assert.Equal(files.Select(f => f.FileName), zip.Entries.Select(e => e.FullName));
            var text = new StreamReader(zip.Entries[0].Open()).ReadToEnd();
            // The first entry starts with the three column names and a CRLF line ending.
            Assert.StartsWith("LocalAuthorityName,InstallationCount,InstallationPercentage\r\n", text);
            // The shown rows written by the client's own CSV export read the same.
            Assert.Equal(System.Text.Encoding.UTF8.GetString(export.ConvertDataRecordsToByteStream(shown)), text);
        }

        [Fact]
        public void InstallationsTotalCountShowsTheCount()
        {
            using var context = new ServerSwitch().Context(factory, new AppState());
            // The expected figure counts installations dated before the first day of next month,
            // which is the range the component is expected to load by default.
            var count = data.Installations.Count(i => i.Date < new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1));

            var component = context.Render<InstallationsTotalCount>();

            // N0 adds group separators for the current culture, so 12345 is expected as "12,345"
            // under an English culture.
            component.WaitForAssertion(() => Assert.Equal(count.ToString("N0"), component.Find(".total-installations-counter-v2").TextContent), TimeSpan.FromSeconds(10));
        }

        // The loading view: the spinner's text, or a count's dash.
        private static readonly Regex Loading = new Regex("Loading Data|>-</div>");
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Renders the component and waits until neither loading marker is left in the markup, so
        /// later checks start from a loaded view.
        /// </summary>
        private IRenderedComponent<T> RenderLoaded<T>(BunitContext context) where T : IComponent
        {
            var component = context.Render<T>();
            component.WaitForAssertion(() => Assert.DoesNotMatch(Loading, component.Markup), Wait);
            return component;
        }

        [Fact]
        public void AReloadThatAnswersNullKeepsTheLoadingViewThroughLaterRenders()
        {
            // Each component type gets a fresh AppState and context through the helper, so no
            // state carries over between them.
            NullReloadKeepsTheLoadingView<InstallationsTotalCount>();
            NullReloadKeepsTheLoadingView<InstallationsTotalCount___v1_0___deprecated>();
            NullReloadKeepsTheLoadingView<CertifiedProductsTotalCount>();
            NullReloadKeepsTheLoadingView<InstallationUptakeMap>();
            NullReloadKeepsTheLoadingView<PropertyTypeCharts>();
            NullReloadKeepsTheLoadingView<TenureTypeCharts>();
            NullReloadKeepsTheLoadingView<BottomHomeGrownEnergyAreas>();
        }

        private void NullReloadKeepsTheLoadingView<T>() where T : IComponent
        {
            var appState = new AppState();
            // With no Hold or Status set, the switch passes every request on to the host
            // unchanged.
            using var context = new ServerSwitch().Context(factory, appState);
            var component = RenderLoaded<T>(context);

            // A filter with no technology list is rejected, so the reload answers null.
            component.InvokeAsync(() => appState.UpdateFilteredTechnologies(null, null));
            // A further render after the null answer checks that the loading view survives a
            // render that no new data triggered.
            component.Render();

            Assert.Matches(Loading, component.Markup);
        }

        [Fact]
        public void ARenderWhileAReloadIsUnderWayKeepsTheLoadingView()
        {
            ReloadUnderWayKeepsTheLoadingView<PropertyTypeCharts>();
            ReloadUnderWayKeepsTheLoadingView<BottomHomeGrownEnergyAreas>();
        }

        private void ReloadUnderWayKeepsTheLoadingView<T>() where T : IComponent
        {
            var appState = new AppState();
            var server = new ServerSwitch();
            using var context = server.Context(factory, appState);
            var component = RenderLoaded<T>(context);
            // From here on, every request is held at the switch, and Held counts each one as it
            // arrives.
            server.Hold = new TaskCompletionSource();

            component.InvokeAsync(() => appState.UpdateDateFilter(null, AppState.Months[0], 2015, AppState.Months[11], 2020));
            // Waits until the reload's request has reached the switch, so the render below happens
            // while the answer is still pending.
            Assert.True(SpinWait.SpinUntil(() => server.Held == 1, Wait));
            component.Render();
            Assert.Matches(Loading, component.Markup);

            // Releasing the held request lets the answer through, after which the loading view
            // must clear.
            server.Hold.SetResult();
            component.WaitForAssertion(() => Assert.DoesNotMatch(Loading, component.Markup), Wait);
        }

        [Fact]
        public async Task AnOlderAnswerArrivingLastDoesNotReplaceTheNewerCount()
        {
            var appState = new AppState();
            var server = new ServerSwitch();
            using var context = server.Context(factory, appState);
            var component = RenderLoaded<CertifiedInstallersIndividualCount>(context);
            Assert.Contains("BRANELOR Certified Individual Contractors Total", component.Markup);
            var newer = (await service.GetActiveIndividualInstallersRecords(Filter(2009, 1, 2024, 12))).Count;
            var older = (await service.GetActiveIndividualInstallersRecords(Filter(2009, 1, 2010, 12))).Count;
            // The two ranges must give different counts, or the test could not tell which answer
            // is on screen.
            Assert.NotEqual(newer, older);

            // The held TaskCompletionSource is kept here so the older request can be released
            // after Hold is cleared.
            var olderAnswer = server.Hold = new TaskCompletionSource();
            await component.InvokeAsync(() => appState.UpdateDateFilter(null, AppState.Months[0], 2009, AppState.Months[11], 2010));
            Assert.True(SpinWait.SpinUntil(() => server.Held == 1, Wait));
            // Clearing Hold lets the newer request pass straight through while the older one is
            // still waiting.
            server.Hold = null;
            await component.InvokeAsync(() => appState.UpdateDateFilter(null, AppState.Months[0], 2009, AppState.Months[11], 2024));
            component.WaitForAssertion(() => Assert.Contains($">{newer:N0}<", component.Markup), Wait);

            // Answered then counts the initial load, the newer reload and this released older
            // answer, which gives 3.
            olderAnswer.SetResult();
            // Dropping the answer renders nothing, so this waits on the answer itself.
            Assert.True(SpinWait.SpinUntil(() => server.Answered == 3, Wait));
            // Gives the component time to handle the late answer before the markup is checked for
            // the newer count.
            await Task.Delay(300);
            Assert.Contains($">{newer:N0}<", component.Markup);
        }

        [Fact]
        public void TimelinesWithNoMonthsShowTheirChartAreaOnLoadAndAfterAFilterChange()
        {
            TimelineWithNoMonthsShowsItsChartArea<InstallationsTimelineChart>("#installation_timeline_chart_dataviz");
            TimelineWithNoMonthsShowsItsChartArea<AverageCostPerKWChart>("#average_cost_per_kw_chart_dataviz");
            TimelineWithNoMonthsShowsItsChartArea<AverageInstallationCostsChart>("#average_installation_costs_chart_dataviz");
        }

        private void TimelineWithNoMonthsShowsItsChartArea<T>(string chartArea) where T : IComponent
        {
            var appState = new AppState();
            // Every request is answered with 200 and a body whose three monthly lists are empty,
            // so whichever timeline is rendered gets no months.
            var server = new ServerSwitch
            {
                Status = System.Net.HttpStatusCode.OK,
                Body = "{\"monthlyInstallationTimelineRecords\":[],\"monthlyAverageCostPerKwRecords\":[],\"monthlyInstallationsInstallCostAverageRecords\":[]}"
            };
            using var context = server.Context(factory, appState);

            var component = context.Render<T>();
            component.WaitForAssertion(() => component.Find(chartArea), Wait);

            component.InvokeAsync(() => appState.UpdateDateFilter(null, AppState.Months[0], 2020, AppState.Months[11], 2022));
            // Two answers mean both the initial load and the reload after the filter change have
            // come back before the chart area is looked for again.
            component.WaitForAssertion(() => Assert.Equal(2, server.Answered), Wait);
            component.WaitForAssertion(() => component.Find(chartArea), Wait);
        }
    }
}
