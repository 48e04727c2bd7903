/*
 * bUnit tests render the filter menu components against one AppState and fake technology and
 * location services, then drive checkboxes, dropdown change callbacks and instruction events and
 * read the resulting selections back from AppState. The test class is itself the bUnit context, so
 * each test gets fresh services, and each test calls AddServices before rendering because a
 * component resolves its services when it renders. Components that must sit inside an AntDesign
 * Menu are rendered as its child content. The fakes give three technologies, two countries, two
 * regions in the first country and three local authorities, one of them in the second country with
 * no region.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Shared;
using BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents;
using BRANELOR.Dashboard.WebApp.Client.Models;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BRANELOR.Dashboard.Tests
{
    public class FilterMenuTests : BunitContext
    {
        /// <summary>
        /// Returns three technologies and no installation types, so the technology menus build a
        /// short fixed list.
        /// </summary>
        private class FakeDataPopulatorService : IDataPopulatorService
        {
            public Task<List<Technology>> GetAllowedTechnologyTypes() => Task.FromResult(new List<Technology>
            {
                new Technology { ID = 1, Name = "Air Source Heat Pump" },
                new Technology { ID = 2, Name = "Solar PV" },
                new Technology { ID = 3, Name = "Biomass" }
            });

            public Task<List<InstallationType>> GetAllowedInstallationTypes() => Task.FromResult(new List<InstallationType>());
        }

        private class FakeLocationFilterMenuService : ILocationFilterMenuService
        {
            /// <summary>
            /// Wales has ID 4, which the fallback test reuses when it builds its own Wales object.
            /// </summary>
            public Task<List<Country>> GetCountries() => Task.FromResult(new List<Country>
            {
                new Country { ID = 1, Name = "England" },
                new Country { ID = 4, Name = "Wales" }
            });

            public Task<List<Region>> GetRegions() => Task.FromResult(new List<Region>
            {
                new Region { ID = 1, Name = "North East", CountryID = 1 },
                new Region { ID = 2, Name = "North West", CountryID = 1 }
            });

            /// <summary>
            /// Cardiff sets no RegionID, so it keeps 0 and belongs to no region.
            /// </summary>
            public Task<List<LocalAuthority>> GetLocalAuthorities() => Task.FromResult(new List<LocalAuthority>
            {
                new LocalAuthority { ID = 1, Name = "Hartlepool", RegionID = 1, CountryID = 1 },
                new LocalAuthority { ID = 2, Name = "Manchester", RegionID = 2, CountryID = 1 },
                new LocalAuthority { ID = 3, Name = "Cardiff", CountryID = 4 }
            });
        }

        private AppState AddServices()
        {
            // Loose mode lets unconfigured JS calls through, but getWindow is given a Window
            // result so that AntDesign code reading it gets an object.
            JSInterop.Mode = JSRuntimeMode.Loose;
            JSInterop.Setup<AntDesign.JsInterop.Window>("AntDesign.interop.domInfoHelper.getWindow").SetResult(new AntDesign.JsInterop.Window());
            Services.AddAntDesign();
            // The same instance is registered and returned, so the test reads exactly what the
            // components write.
            var appState = new AppState();
            Services.AddSingleton(appState);
            Services.AddSingleton<IDataPopulatorService, FakeDataPopulatorService>();
            Services.AddSingleton<ILocationFilterMenuService, FakeLocationFilterMenuService>();
            return appState;
        }

        [Fact]
        public void TechnologyFilterMenu_UntickingATechnologyReachesTheFilter()
        {
            var appState = AddServices();

            // Rendering loads the three technologies and puts all of them in the filter.
            var menu = Render<TechnologyFilterMenu>();
            Assert.Equal(3, appState.FilteredTechnologies.Count);

            // The assertions show that boxes 1 and 2 belong to technologies 1 and 2; ticking them
            // narrows the filter from all to those two and clears the all flag.
            menu.FindAll("input[type=checkbox]")[1].Change(true);
            menu.FindAll("input[type=checkbox]")[2].Change(true);
            Assert.Equal(new[] { 1, 2 }, appState.FilteredTechnologies.Select(t => t.ID));
            Assert.False(appState.IsAllTechnologiesSelected);

            // Unticking box 1 drops technology 1 and leaves only 2, and the name-keyed menu
            // dictionary follows.
            menu.FindAll("input[type=checkbox]")[1].Change(false);
            Assert.Equal(new[] { 2 }, appState.FilteredTechnologies.Select(t => t.ID));
            Assert.True(appState.MenuSelectedTechnologies["Solar PV"]);
            Assert.False(appState.MenuSelectedTechnologies["Air Source Heat Pump"]);
        }

        [Fact]
        public void LocationFilterMenu_SelectingEveryAuthorityFiltersByEachOnce()
        {
            var appState = AddServices();
            // Its authority picker is a menu item, as in the filter menu.
            var menu = Render<Menu>(parameters => parameters.AddChildContent<LocationFilterMenu>());
            // The first two location checkboxes are ticked before the picker's Change callback is
            // raised.
            menu.FindAll("input[type=checkbox]")[0].Change(true);
            menu.FindAll("input[type=checkbox]")[1].Change(true);

            var picker = menu.FindComponent<Radzen.Blazor.RadzenDropDown<IEnumerable<int>>>();
            // Change is invoked through the renderer's dispatcher: first authority 1 alone, then
            // the full set, which repeats 1, and the filter must still hold each ID once.
            menu.InvokeAsync(() => picker.Instance.Change.InvokeAsync(new[] { 1 }));
            menu.InvokeAsync(() => picker.Instance.Change.InvokeAsync(new[] { 1, 2, 3 }));

            // Order sorts the IDs, so only membership and count are checked, not the order in
            // which the menu stores them.
            Assert.Equal(new[] { 1, 2, 3 }, appState.FilteredLocalAuthorities.Select(l => l.ID).Order());
        }

        [Fact]
        public void DateSelector_ShowsTheStoredYears()
        {
            var appState = AddServices();
            // The range is set before rendering, so the selector must read the stored range rather
            // than show a default.
            appState.UpdateDateFilter(null, AppState.Months[2], 2015, AppState.Months[5], 2020);

            var selector = Render<DateSelector>();

            // The four dropdown labels come in start month, start year, end month, end year order.
            Assert.Equal(new[] { "March", "2015", "June", "2020" }, selector.FindAll(".rz-dropdown-label").Select(l => l.TextContent.Trim()));
        }

        [Fact]
        public void TechnologyFilterMenuRadio_ListsEachOfFewerThanEightTechnologies()
        {
            AddServices();

            var menu = Render<Menu>(parameters => parameters.AddChildContent<TechnologyFilterMenu_Radio_Deprecated>());

            // With three technologies, each is expected as its own item after All.
            Assert.Equal(new[] { "All", "Air Source Heat Pump", "Solar PV", "Biomass" }, menu.FindAll("li").Select(i => i.TextContent.Trim()));
        }

        [Fact]
        public void LocationFilterMenuV2_KeepsTheTicksAndListsTheAuthoritiesOfEachTickedArea()
        {
            var appState = AddServices();
            var menu = Render<Menu>(parameters => parameters.AddChildContent<LocationFilterMenu_v2_0_Deprecated>());
            // The local function finds the dropdown again on each call, so it reads the offered
            // list after the latest render.
            IEnumerable<string> Offered() => menu.FindComponent<Radzen.Blazor.RadzenDropDown<IEnumerable<int>>>().Instance.Data.Cast<LocalAuthority>().Select(l => l.Name);

            // Ticking the first box offers only the two authorities of the first country; the
            // second box adds Cardiff, so each ticked area widens the offered list.
            menu.FindAll("input[type=checkbox]")[0].Change(true);
            Assert.Equal(new[] { "Hartlepool", "Manchester" }, Offered());
            menu.FindAll("input[type=checkbox]")[1].Change(true);
            Assert.Contains("Cardiff", Offered());
            // The third box ticks North East; both countries and only that region are then
            // expected ticked in the menu dictionaries.
            menu.FindAll("input[type=checkbox]")[2].Change(true);

            Assert.True(appState.MenuSelectedCountries["England"]);
            Assert.True(appState.MenuSelectedCountries["Wales"]);
            Assert.True(appState.MenuSelectedRegions["North East"]);
            Assert.False(appState.MenuSelectedRegions["North West"]);
        }

        [Fact]
        public void LocationFilterMenuV1_SelectingAllThenRemovingOneLeavesTheOthers()
        {
            var appState = AddServices();
            var menu = Render<Menu>(parameters => parameters.AddChildContent<LocationFilterMenu_v1_0_Deprecated>());
            var regionMenu = menu.FindComponent<RegionFilterMenu>().Instance;
            var authorityMenu = menu.FindComponent<LocalAuthorityFilterMenu>().Instance;
            var northEast = new Region { ID = 1, Name = "North East", CountryID = 1 };
            // Read after the render, since the menu fills PossibleLocalAuthorities from the fake
            // service.
            var hartlepool = appState.PossibleLocalAuthorities.First();

            // Add one, add all, then remove the first: a removal after add-all must keep every
            // other region, which here is only North West, ID 2.
            menu.InvokeAsync(() => regionMenu.OnSelectedRegionListChanged.InvokeAsync(new RegionListFilterChangedInstruction { Region = northEast, AddRegion = true }));
            menu.InvokeAsync(() => regionMenu.OnSelectedRegionListChanged.InvokeAsync(new RegionListFilterChangedInstruction { AddAllRegions = true }));
            menu.InvokeAsync(() => regionMenu.OnSelectedRegionListChanged.InvokeAsync(new RegionListFilterChangedInstruction { Region = northEast, RemoveRegion = true }));
            Assert.Equal(new[] { 2 }, appState.FilteredRegions.Select(r => r.ID));

            // The same three steps on authorities are expected to leave IDs 2 and 3, in that
            // order.
            menu.InvokeAsync(() => authorityMenu.OnSelectedLocalAuthorityListChanged.InvokeAsync(new LocalAuthorityListFilterChangedInstruction { LocalAuthority = hartlepool, AddLocalAuthority = true }));
            menu.InvokeAsync(() => authorityMenu.OnSelectedLocalAuthorityListChanged.InvokeAsync(new LocalAuthorityListFilterChangedInstruction { AddAllLocalAuthority = true }));
            menu.InvokeAsync(() => authorityMenu.OnSelectedLocalAuthorityListChanged.InvokeAsync(new LocalAuthorityListFilterChangedInstruction { LocalAuthority = hartlepool, RemoveLocalAuthority = true }));
            Assert.Equal(new[] { 2, 3 }, appState.FilteredLocalAuthorities.Select(l => l.ID));
        }

        [Fact]
        public void LocationFilterMenuV1_FallsBackToUKOnlyWhenNothingIsSelected()
        {
            var appState = AddServices();
            var wales = new Country { ID = 4, Name = "Wales" };
            // The local helper raises the country filter's change event on whichever rendered menu
            // it is passed, because the menu is rendered twice.
            void Countries(IRenderedComponent<Menu> menu, CountryListFilterChangedInstruction instruction) =>
                menu.InvokeAsync(() => menu.FindComponent<CountryFilter>().Instance.OnSelectedCountryListChanged.InvokeAsync(instruction));

            var menu = Render<Menu>(parameters => parameters.AddChildContent<LocationFilterMenu_v1_0_Deprecated>());
            Countries(menu, new CountryListFilterChangedInstruction { Country = wales, AddCountry = true });
            // Clearing every country with nothing else picked leaves the UK entry as the only
            // country in the filter.
            Countries(menu, new CountryListFilterChangedInstruction { ClearAllCountries = true });
            Assert.Equal(new[] { AppState.UK.ID }, appState.FilteredCountries.Select(c => c.ID));

            // Reopened with an authority picked, the menu does not fall back while it stays picked.
            var authorityMenu = menu.FindComponent<LocalAuthorityFilterMenu>().Instance;
            menu.InvokeAsync(() => authorityMenu.OnSelectedLocalAuthorityListChanged.InvokeAsync(new LocalAuthorityListFilterChangedInstruction { LocalAuthority = appState.PossibleLocalAuthorities.First(), AddLocalAuthority = true }));
            // Disposing the first render and rendering again gives a new menu, while the singleton
            // AppState keeps the picked authority.
            DisposeComponentsAsync().Wait();
            menu = Render<Menu>(parameters => parameters.AddChildContent<LocationFilterMenu_v1_0_Deprecated>());
            Countries(menu, new CountryListFilterChangedInstruction { Country = wales, AddCountry = true });
            // Removing Wales while an authority is still picked leaves the country filter empty
            // instead of falling back to the UK.
            Countries(menu, new CountryListFilterChangedInstruction { Country = wales, RemoveCountry = true });
            Assert.Empty(appState.FilteredCountries);
        }
    }
}
