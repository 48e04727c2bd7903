/*
 * Loads the ten most common manufacturers for the current filter settings after the first render
 * and shows them once rows arrive. It subscribes to the shared AppState and reloads only for
 * filter or date properties, after the same throttle and change-count check. Any other event only
 * re-renders. PDF and image exports are done by JavaScript. The CSV is built from the rows already
 * in memory. Dispose detaches the handler.
 */
using AntDesign;
using Blazored.LocalStorage;
using CsvHelper.Configuration.Attributes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using static System.Net.WebRequestMethods;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Components.BRANELORMetricsComponents
{
    public partial class CommonManufacturersTable
    {
        #region Parameters
        /// <summary>
        /// Only toggles the component's own markup; no JavaScript drawing call depends on it.
        /// </summary>
        private bool renderChart { get; set; }
        #endregion
        [Inject] private AppState AppState { get; set; }
        [Inject] private IJSRuntime iJSRuntime { get; set; }
        [Inject] private IDataExportService DataExportService { get; set; }
        [Inject] private IMCSMetricsService BRANELORMetricsService { get; set; }

        #region Privates
        /// <summary>
        /// Starts empty so the count check stays at zero until the first fetch returns.
        /// </summary>
        private List<CommonManufacturer> topTenCommonManufacturers = new List<CommonManufacturer> { };

        private string fileName = "BRANELOR_common_manufacturers_table";

        private string visualisationID = "common_manufacturers_table_area";
        private string titleID = "common_manufacturers_table_area_title_holder";
        private string filterListID = "common_manufacturers_table_area_filter_list_holder";
        private bool isLightTheme = true;
        private List<string> decorationIDs = new List<string> { };
        /// <summary>
        /// Held so Dispose can remove the exact delegate that OnInitialized added.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;
        #endregion

        #region Event Handlers and Functions
        /// <summary>
        /// The first render fetches, and if rows came back it flips the flag and renders once more.
        /// Later renders find the flag set and do nothing.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                topTenCommonManufacturers = await BRANELORMetricsService.GetTopTenCommonManufacturersRecords(AppState.GetFilterSettings());
            }

            if (topTenCommonManufacturers.Count() > 0)
            {
                if (!renderChart)
                {
                    renderChart = true;
                    StateHasChanged();
                }
            }
        }

        private async Task commonManufacturersTableDownloadPDFButtonOnClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }

        private async Task commonManufacturersTableDownloadCSVButtonOnClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            // Uses the list in memory, so an export clicked during a reload, after the list was
            // reset, writes no rows.
            byte[] fileStream = DataExportService.ConvertDataRecordsToByteStream(topTenCommonManufacturers);
            string mimeType = "text/csv";
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.csv", mimeType, fileStream);
        }

        private async Task commonManufacturersTableDownloadImageButtonOnClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Events from this component are ignored. A handler whose captured count differs from the
        /// count after the throttle delay gives up, leaving the newest change to act.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // A property such as one ending in "Date" or starting with "Filtered" triggers
                    // a refetch. Other names, such as "BrowserDimension", skip it but still
                    // re-render below.
                    if (Property.StartsWith("Filtered") || Property.EndsWith("Date"))
                    {
                        renderChart = false;
                        topTenCommonManufacturers = new List<CommonManufacturer>();

                        await InvokeAsync(StateHasChanged);
                        // The flag is set after the await, so a render during the fetch, or after
                        // one that returns no rows, keeps the spinner.
                        var response = await BRANELORMetricsService.GetTopTenCommonManufacturersRecords(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChangeCount != AppState.FilterChangeCount)
                            return;
                        topTenCommonManufacturers = response;
                        // If the service returns null, "?.Count()" yields null and "null > 0" is
                        // false, so the loading state stays.
                        renderChart = topTenCommonManufacturers?.Count() > 0;
                    }
                    // Runs for both kinds of event, so a non-filter change still refreshes the
                    // view without fetching.
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        protected override void OnInitialized()
        {
            // Wraps the Task-returning handler in the Action signature that AppState.StateChanged
            // expects.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Removing the handler stops the shared AppState from calling into a component that
            // has left the page.
            AppState.StateChanged -= stateChangedHandler;
        }
        #endregion
    }
}
