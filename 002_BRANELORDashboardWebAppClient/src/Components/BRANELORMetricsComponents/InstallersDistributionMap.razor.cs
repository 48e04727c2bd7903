/*
 * Shows a map of installer install-area counts, keyed by string, that are fetched from the metrics
 * service using the shared filter settings and drawn by a JavaScript function. The first render
 * fetches the data, a later render sets the render flag, and the render after that calls the
 * script. Filter changes made by other components clear the data, wait out a throttle window and
 * fetch again. Disposal removes the change handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using AntDesign;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Components.Routing;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Components.BRANELORMetricsComponents
{
    public partial class InstallersDistributionMap : ComponentBase, IDisposable
    {

        [Inject]
        private IMCSMetricsService BRANELORMetricsService { get; set; }


        [Inject]
        private IJSRuntime iJSRuntime { get; set; }
        [Inject]
        private AppState AppState { get; set; }

        private Dictionary<string, TotalInstallersRecord> installerDistributionCounts = new();
        private bool renderChart { get; set; } = false;
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Drawing takes two passes. A render that finds data with the flag still false only sets
        /// the flag and renders again. The next render, with the flag true, invokes the script, and
        /// every later render that has data invokes it again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                installerDistributionCounts = await BRANELORMetricsService.GetNewInstallerDistributionCountsDictionary(AppState.GetFilterSettings());
            }
            if (installerDistributionCounts != null)
            {
                if (!renderChart)
                {
                    renderChart = true;
                    StateHasChanged();
                }
                else
                {
                    await iJSRuntime.InvokeVoidAsync("GenerateNewInstallersDistributionMap", AppState.FilteredCountries, AppState.FilteredRegions, installerDistributionCounts, AppState.BrowserDimension);
                }
            }
        }



        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Changes raised by this component itself are ignored.
            if (Source != this)
            {
                // If the count has moved by the end of the delay, a newer change has arrived and
                // this handler stops. A burst of changes inside the window therefore leads to a
                // single fetch, made by the handler of the last change.
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // Clearing both makes OnAfterRenderAsync skip drawing until new data arrives.
                    // InvokeAsync runs the re-render through the component's dispatcher, since the
                    // event may be raised outside it.
                    renderChart = false;
                    installerDistributionCounts = null;
                    await InvokeAsync(StateHasChanged);
                    var response = await BRANELORMetricsService.GetNewInstallerDistributionCountsDictionary(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    installerDistributionCounts = response;
                    // The flag is already true here, so the re-render this triggers goes straight
                    // to the script call.
                    renderChart = installerDistributionCounts != null;
                    // An empty result renders too, to show the no-records message; a null one
                    // keeps the loading view.
                    if (installerDistributionCounts != null)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                }

            }
        }

        protected override void OnInitialized()
        {
            // The delegate is kept in a field so that Dispose removes this same instance. The
            // event does not await the lambda's task.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }


}
