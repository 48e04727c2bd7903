using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BRANELOR.Dashboard.Tests
{
    public class FilterMenuTests : BunitContext
    {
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

        [Fact]
        public void TechnologyFilterMenu_UntickingATechnologyReachesTheFilter()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddAntDesign();
            var appState = new AppState();
            Services.AddSingleton(appState);
            Services.AddSingleton<IDataPopulatorService, FakeDataPopulatorService>();

            var menu = Render<TechnologyFilterMenu>();
            Assert.Equal(3, appState.FilteredTechnologies.Count);

            menu.FindAll("input[type=checkbox]")[1].Change(true);
            menu.FindAll("input[type=checkbox]")[2].Change(true);
            Assert.Equal(new[] { 1, 2 }, appState.FilteredTechnologies.Select(t => t.ID));
            Assert.False(appState.IsAllTechnologiesSelected);

            menu.FindAll("input[type=checkbox]")[1].Change(false);
            Assert.Equal(new[] { 2 }, appState.FilteredTechnologies.Select(t => t.ID));
            Assert.True(appState.MenuSelectedTechnologies["Solar PV"]);
            Assert.False(appState.MenuSelectedTechnologies["Air Source Heat Pump"]);
        }
    }
}
