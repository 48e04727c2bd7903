/*
 * Unit tests drive AppState directly, with no renderer: they feed it window widths, a technology
 * list and a date range, then check the layout flags, the technology menu state, the stored filter
 * settings and the change notifications that result. One test goes through the static
 * BrowserBridge entry point instead, and that entry point needs AppState assigned to it before the
 * call.
 */
using BRANELOR.Dashboard.WebApp.Client;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Xunit;

namespace BRANELOR.Dashboard.Tests
{
    public class AppStateTests
    {
        [Fact]
        public void UpdateBrowserDimensions_SetsTheLayoutFlagsOfEachWidthBand()
        {
            // One instance takes every width in turn, so each step also shows which flags switch
            // back when the width moves into another band.
            var appState = new AppState();

            // The null argument is the source passed to UpdateBrowserDimensions; the height stays
            // 600 throughout and no assertion reads it.
            appState.UpdateBrowserDimensions(null, 840, 600);
            Assert.True(appState.ShouldFilterBarShow);
            Assert.True(appState.ShowNonExpandedStackedTotalCountsComponent);
            Assert.True(appState.ShowCondensedFooterComponent);

            // At 700 the filter bar, the full date slider and the non-expanded stacked counts are
            // expected off and the burger icon on, so 700 falls in a narrower band than 840.
            appState.UpdateBrowserDimensions(null, 700, 600);
            Assert.False(appState.ShouldFilterBarShow);
            Assert.False(appState.ShouldFullDateSliderShow);
            Assert.False(appState.ShowNonExpandedStackedTotalCountsComponent);
            Assert.True(appState.ShowNavBurgerMenuIcon);

            // At 500 the stacked counts are expected on again, so that flag is not simply on above
            // one width.
            appState.UpdateBrowserDimensions(null, 500, 600);
            Assert.True(appState.ShowNonExpandedStackedTotalCountsComponent);

            // 1250 and 1400 sit on either side of the switch from the mid footer to the expanded
            // footer; by 1400 the burger icon and the stacked login buttons are expected off.
            appState.UpdateBrowserDimensions(null, 1250, 600);
            Assert.True(appState.ShowMidFooterComponent);
            Assert.False(appState.ShowExpandedFooterComponent);
            Assert.False(appState.ShowThreeInstallationRankingTablesOnSingleRow);
            Assert.True(appState.ShowHomeGrownEnergyAreaRankingTablesOnSingleRow);

            appState.UpdateBrowserDimensions(null, 1400, 600);
            Assert.True(appState.ShowExpandedFooterComponent);
            Assert.False(appState.ShowNavBurgerMenuIcon);
            Assert.False(appState.ShowStackedLoginButtons);
        }

        [Fact]
        public void BrowserBridge_PassesTheReportedWindowSizeToAppState()
        {
            var appState = new AppState();
            // BrowserBridge.AppState is static, so it must be assigned before the call, and the
            // assignment replaces whatever an earlier test left there.
            BrowserBridge.AppState = appState;

            BrowserBridge.UpdateBrowserDimensions(700, 600);

            // Width 700 is checked both as the stored dimension and as the flag it sets.
            Assert.Equal(700, appState.BrowserDimension.Width);
            Assert.False(appState.ShouldFilterBarShow);
        }

        [Fact]
        public async Task PopulatePossibleTechnologies_SkipsAllAndRenamesTwoTechnologies()
        {
            var appState = new AppState();
            // ID 0, named All, stands for the whole set and is expected to be left out of the
            // possible list, while two other names are expected to be rewritten.
            var technologies = new List<Technology>
            {
                new Technology { ID = 0, Name = "All" },
                new Technology { ID = 1, Name = "Wind Turbine" },
                new Technology { ID = 2, Name = "Other Heat Pump" },
                new Technology { ID = 3, Name = "Solar PV" }
            };

            await appState.PopulatePossibleTechnologies(null, technologies);

            Assert.Equal(new[] { "Small Wind Turbine", "Other Heat Pump Types", "Solar PV" }, appState.PossibleTechnologies.Select(t => t.Name));
            // Every remaining technology starts in the filter; the menu keys use the rewritten
            // names, and only the All entry is ticked.
            Assert.Equal(new[] { 1, 2, 3 }, appState.FilteredTechnologies.Select(t => t.ID));
            Assert.True(appState.MenuSelectedTechnologies["All"]);
            Assert.False(appState.MenuSelectedTechnologies["Small Wind Turbine"]);
            Assert.True(appState.IsAllTechnologiesSelected);
        }

        [Fact]
        public void UpdateDateFilter_ChangesTheRangeWithOneEvent()
        {
            var appState = new AppState();
            var events = new List<string>();
            // Each StateChanged call records its property name, so the list shows how many
            // notifications one update raised.
            appState.StateChanged += (source, property) => events.Add(property);
            int countBefore = appState.FilterChangeCount;

            // Months is indexed from zero, so index 2 is March and index 5 is June; both years and
            // both months change in this one call.
            appState.UpdateDateFilter(null, AppState.Months[2], 2015, AppState.Months[5], 2020);

            var filterSettings = appState.GetFilterSettings();
            Assert.Equal(2015, filterSettings.StartYear);
            Assert.Equal("March", filterSettings.StartMonth.Name);
            Assert.Equal(2020, filterSettings.EndYear);
            Assert.Equal("June", filterSettings.EndMonth.Name);
            // Four values change, but the count is expected to rise by one and a single FilterDate
            // event to arrive.
            Assert.Equal(countBefore + 1, appState.FilterChangeCount);
            Assert.Equal(new[] { "FilterDate" }, events);
        }
    }
}
