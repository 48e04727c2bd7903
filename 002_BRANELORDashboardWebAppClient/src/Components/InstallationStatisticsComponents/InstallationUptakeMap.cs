/*
 * Blazor component that fetches installation uptake records for the current AppState filters and
 * hands them to the JavaScript function GenerateInstallationUptakeMap. The fetch runs after the
 * first render. Setting renderChart then triggers a second render that swaps the loading card for
 * the chart container, and the next render pass makes the JavaScript call. The component
 * subscribes to AppState.StateChanged. An UptakeFilter change only redraws with the data already
 * held. Any other change waits out a throttle, discards stale results, refetches and re-renders.
 * The subscription is removed on dispose.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class InstallationUptakeMap : ComponentBase, IDisposable
    {
        [Inject] IInstallationStatisticsService InstallationStatisticsService { get; set; }
        [Inject] IJSRuntime iJSRuntime { get; set; }
        [Inject] AppState AppState { get; set; }

        /// <summary>
        /// Null until a fetch succeeds and reset to null on each accepted filter change;
        /// BuildRenderTree reads Count only when renderChart is true, which is only set while this
        /// is non-null.
        /// </summary>
        private Dictionary<string, InstallationUptakeRecord> installationUptakeData;
        private bool renderChart { get; set; }

        private string visualisationID = "installation_uptake_area";
        private string titleID = "installation_uptake_area_title_holder";
        private string filterListID = "installation_uptake_area_filter_list_holder";

        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate instance that OnInitialized
        /// added.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", visualisationID);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", titleID);
            builder.AddMarkupContent(4, "<h1 style=\"color:#FFFFFF; font-size: 20px; font-weight:400;\">Installation Uptake</h1>");
            builder.CloseElement();
            if (!renderChart)
            {
                // AddStatusRow uses sequence and sequence + 1, so this call takes 5 and 6, the
                // spacer 7, and the next call 8 and 9.
                AddStatusRow(builder, 5, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                builder.AddMarkupContent(7, "\r\n        ");
                AddStatusRow(builder, 8, "<p>Loading Data...</p>");
            }
            else if (installationUptakeData.Count > 0)
            {
                builder.AddMarkupContent(10, "<div id=\"installation_uptake_map_dataviz\" width=\"100%\"></div>\r\n            ");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "id", filterListID);
                builder.CloseElement();
            }
            else
            {
                AddStatusRow(builder, 13, "<p style=\"font-size: 22px; font-weight:900;\">There are no records to show for the filters selected.</p>");
            }
            builder.CloseElement();
        }

        private static void AddStatusRow(RenderTreeBuilder builder, int sequence, string markup)
        {
            builder.OpenComponent<Row>(sequence);
            // The nested fragments number their frames from 0 because each RenderFragment has its
            // own builder scope.
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<Card>(0);
                rowBuilder.AddAttribute(1, "Bordered", false);
                rowBuilder.AddAttribute(2, "Class", "installation-statistics-card-clear data-load");
                rowBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder => cardBuilder.AddMarkupContent(0, markup)));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Trace: first render fetches, sets renderChart and re-renders; that render re-enters here
        /// with firstRender false and calls the JavaScript. Later renders repeat the call while
        /// data is held. A null fetch leaves the loading card shown.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                installationUptakeData = await InstallationStatisticsService.GetInstallationUptakeDataDictionary(AppState.GetFilterSettings());
            }

            if (installationUptakeData != null)
            {
                if (!renderChart)
                {
                    renderChart = true;
                    StateHasChanged();
                }
                else
                {
                    await iJSRuntime.InvokeVoidAsync("GenerateInstallationUptakeMap", AppState.FilteredCountries, AppState.FilteredRegions, installationUptakeData, AppState.UptakeFilter, AppState.BrowserDimension);
                }
            }
        }

        /// <summary>
        /// Runs on every AppState change other than those raised by this component.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            //We should never recieve events from this control.
            if (Source != this)
            {
                // A change to the uptake filter only needs a redraw, so the held data is reused
                // without a new request.
                if (Property == "UptakeFilter")
                {
                    if (installationUptakeData != null)
                    {
                        await iJSRuntime.InvokeVoidAsync("GenerateInstallationUptakeMap", AppState.FilteredCountries, AppState.FilteredRegions, installationUptakeData, AppState.UptakeFilter, AppState.BrowserDimension);
                    }
                }
                else
                {
                    // Throttle: the count is captured, and after the delay the work proceeds only
                    // if the count has not moved. For example, two changes 100 ms apart with a 500
                    // ms throttle leave only the second call to fetch.
                    int tmpFilterChangeCount = AppState.FilterChangeCount;
                    await Task.Delay(AppState.FilterThrottleTime);
                    if (tmpFilterChangeCount == AppState.FilterChangeCount)
                    {
                        // Clearing both fields makes the next render show the loading card while
                        // the request runs.
                        renderChart = false;
                        installationUptakeData = null;

                        // InvokeAsync dispatches the re-render onto the renderer's context, since
                        // this runs from an event rather than a lifecycle method.
                        await this.InvokeAsync(StateHasChanged);
                        var response = await InstallationStatisticsService.GetInstallationUptakeDataDictionary(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (tmpFilterChangeCount != AppState.FilterChangeCount)
                            return;
                        installationUptakeData = response;
                        // A null result leaves the flag false, so renders keep the loading notice.
                        renderChart = installationUptakeData != null;
                        if (installationUptakeData != null)
                        {
                            // This render re-enters OnAfterRenderAsync with renderChart true,
                            // which draws the chart.
                            await this.InvokeAsync(StateHasChanged);
                        }
                    }
                }
            }
        }
        protected override void OnInitialized()
        {
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }
        void IDisposable.Dispose()
        {
            // Without this, AppState would keep a reference to the disposed component and keep
            // invoking its handler.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
