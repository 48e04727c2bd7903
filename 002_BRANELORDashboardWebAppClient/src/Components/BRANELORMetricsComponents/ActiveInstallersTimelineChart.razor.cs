/*
 * Loads monthly active-installer records for the current filter settings after the first render,
 * then has a JavaScript function draw them as a chart once its container is on the page. After
 * subscribing in OnInitialized, the component listens to the shared AppState, waits out a throttle
 * period and skips the update if another filter change arrived meanwhile. A browser-size change
 * redraws the loaded records, and any other change refetches them. Export buttons hand PDF and
 * image capture to JavaScript and build the CSV zip from a fresh service call. Dispose detaches
 * the handler.
 */
using AntDesign;
using Blazored.LocalStorage;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using static System.Net.WebRequestMethods;

namespace BRANELOR.Dashboard.WebApp.Client.Components.BRANELORMetricsComponents
{
    public partial class ActiveInstallersTimelineChart
    {
        #region Parameters
        /// <summary>
        /// Cleared before each refetch and set again only when records exist, so it decides whether
        /// OnAfterRenderAsync draws the chart.
        /// </summary>
        private bool renderChart { get; set; }
        [Inject] private IDataExportService DataExportService { get; set; }
        [Inject] private IMCSMetricsService BRANELORMetricsService { get; set; }
        [Inject] private IJSRuntime iJSRuntime { get; set; }
        [Inject] private AppState AppState { get; set; }
        #endregion

        #region Privates
        /// <summary>
        /// Replaced by each fetch, and reset to a new empty instance while a filter change reloads.
        /// </summary>
        private ActiveInstallerTimelineRecords activeInstallerTimelineRecords = new ActiveInstallerTimelineRecords();
        /// <summary>
        /// Base name for every export; the handlers append "_pdf", "_data.zip" or "_image".
        /// </summary>
        private string fileName = "BRANELOR_active_contractors_timeline_chart";

        private string visualisationID = "active_installers_timeline_chart_area";
        private string titleID = "active_installers_timeline_chart_area_title_holder";
        private string filterListID = "active_installers_timeline_chart_area_filter_list_holder";
        private bool isLightTheme = true;
        private List<string> decorationIDs = new List<string> { };
        /// <summary>
        /// Kept in a field so Dispose removes the same delegate instance that was added; a new
        /// lambda would not match and would stay subscribed.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;
        #endregion


        #region Event Handlers and Functions
        /// <summary>
        /// Trace: render 1 fetches and, with records present, sets renderChart and asks for render
        /// 2. Render 2 finds the flag already true and calls the JS draw. Any later render with
        /// records and the flag set redraws again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                activeInstallerTimelineRecords = await BRANELORMetricsService.GetActiveInstallersTimelineRecords(AppState.GetFilterSettings());
            }

            if (activeInstallerTimelineRecords.MonthlyActiveInstallerRecords.Count() > 0)
            {
                // Flipping the flag triggers one more render, which puts the chart div into the
                // DOM; the next pass calls the JS function and finds the container.
                if (!renderChart)
                {
                    renderChart = true;
                    StateHasChanged();
                }
                else
                {
                    // Passing the browser dimension lets the script size the chart to the current
                    // window.
                    await iJSRuntime.InvokeVoidAsync("GenerateActiveInstallersTimelineChart", activeInstallerTimelineRecords, AppState.BrowserDimension);
                }
            }
        }

        private async Task activeInstallersTimelineChartDownloadPDFButtonOnClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }

        private async Task activeInstallersTimelineChartDownloadCSVButtonOnClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            // Fetches the CSV data again with the current filters instead of reusing the loaded
            // records, then zips it for the browser download.
            List<CSVFile> csvFiles = await BRANELORMetricsService.GetActiveInstallersTimelineCSVs(AppState.GetFilterSettings());
            string mimeType = "application/zip";
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", mimeType, DataExportService.SaveZip(csvFiles));
        }

        private async Task activeInstallersTimelineChartDownloadImageButtonOnClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            // Unlike the PDF export, this also passes the filter settings to the script.
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Debounce: two filter changes inside the throttle time raise the count from 1 to 2. The
        /// first handler wakes, sees 2 instead of 1 and does nothing, so only the last change acts.
        /// Events raised by this component itself are ignored.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    if (Property == "BrowserDimension")
                    {
                        // A resize reuses the records already held, with no server call.
                        await iJSRuntime.InvokeVoidAsync("GenerateActiveInstallersTimelineChart", activeInstallerTimelineRecords, AppState.BrowserDimension);
                    }
                    else
                    {
                        // Clearing the flag and records before the fetch makes the next render
                        // show the loading state.
                        renderChart = false;
                        activeInstallerTimelineRecords = new ActiveInstallerTimelineRecords();

                        await InvokeAsync(StateHasChanged);
                        var response = await BRANELORMetricsService.GetActiveInstallersTimelineRecords(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChangeCount != AppState.FilterChangeCount)
                            return;
                        activeInstallerTimelineRecords = response;
                        // Set only when there are records, so an empty result keeps the spinner.
                        renderChart = activeInstallerTimelineRecords.MonthlyActiveInstallerRecords.Count() > 0;
                        if (renderChart)
                        {
                            // This render re-enters OnAfterRenderAsync with renderChart already
                            // true, so it goes straight to the JS draw with the new records.
                            await InvokeAsync(StateHasChanged);
                        }
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // The async lambda adapts the Task-returning handler to the Action signature that
            // AppState.StateChanged uses.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
        #endregion
    }
}
