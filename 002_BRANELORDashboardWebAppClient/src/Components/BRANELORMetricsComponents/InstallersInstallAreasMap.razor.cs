/*
 * Draws a map of installer install-area counts, keyed by string, that come from the metrics
 * service using the shared filter settings. The data is loaded on the first render, and the script
 * runs on the render after the flag is switched on. Filter changes from other components are
 * debounced through the shared change counter, then the data is refetched and the map redrawn.
 * Disposal unsubscribes from those changes.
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
    public partial class InstallersInstallAreasMap : ComponentBase, IDisposable
    {

        [Inject]
        private IMCSMetricsService BRANELORMetricsService { get; set; }


        [Inject]
        private IJSRuntime iJSRuntime { get; set; }
        [Inject]
        private AppState AppState { get; set; }

        private Dictionary<string, TotalInstallersRecord> installerInstallAreasCounts = new();
        private bool renderChart { get; set; } = false;
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// A render that finds data with the flag false only sets the flag and asks for another
        /// render. The following render, now with the flag true, calls
        /// GenerateNewInstallersInstallationAreasMap, and so does each later render that has data.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                installerInstallAreasCounts = await BRANELORMetricsService.GetInstallerInstallAreasDictionary(AppState.GetFilterSettings());
            }
            if (installerInstallAreasCounts != null)
            {
                if (!renderChart)
                {
                    renderChart = true;
                    StateHasChanged();
                }
                else
                {
                    await iJSRuntime.InvokeVoidAsync("GenerateNewInstallersInstallationAreasMap", AppState.FilteredCountries, AppState.FilteredRegions, installerInstallAreasCounts, AppState.BrowserDimension);
                }
            }
        }



        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Events this component raised itself do not trigger a reload.
            if (Source != this)
            {
                // The counter is read before the throttle delay and checked after it. Only a
                // handler whose value is unchanged at that point goes on to reset and fetch, so
                // rapid changes cause one request.
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // With the data null and the flag false, renders draw nothing until the new
                    // response is in.
                    renderChart = false;
                    installerInstallAreasCounts = null;
                    await InvokeAsync(StateHasChanged);
                    var response = await BRANELORMetricsService.GetInstallerInstallAreasDictionary(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    installerInstallAreasCounts = response;
                    // A true flag means the next render calls the script directly, with no extra
                    // flag-setting pass.
                    renderChart = installerInstallAreasCounts != null;
                    // A null result skips the re-render and leaves the flag false, so the loading
                    // view stays up.
                    if (installerInstallAreasCounts != null)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                }

            }
        }

        protected override void OnInitialized()
        {
            // The handler is stored so that Dispose can remove exactly the delegate that was
            // added.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }


}
