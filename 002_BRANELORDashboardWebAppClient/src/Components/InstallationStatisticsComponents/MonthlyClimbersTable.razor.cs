/*
 * Blazor component that loads monthly local-authority climber records for the current AppState
 * filter settings and offers PDF, image and zipped CSV downloads through JavaScript interop. The
 * constructor fixes the export file name and element IDs. OnInitialized subscribes a handler to
 * AppState.StateChanged, and Dispose removes that same handler. When a filter or date property
 * changes elsewhere, the handler waits out the throttle time and refetches only if no newer change
 * arrived. The renderChart flag is switched off and then back on around each fetch.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using OneOf;
using Radzen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents

{
    public partial class MonthlyClimbersTable : IDisposable
    {
        List<MonthlyLocalAuthorityClimbersRecord> monthlyClimbers;

        [Inject]
        private AppState AppState { get; set; }

        [Inject]
        private IJSRuntime iJSRuntime { get; set; }

        [Inject]
        IDataExportService DataExportService { get; set; }

        [Inject]
        IInstallationStatisticsService InstallationStatisticsService { get; set; }

        string fileName;

        string visualisationID;

        string titleID;

        string filterListID;

        bool isLightTheme;

        List<string> decorationIDs;

        Action<ComponentBase, string> stateChangedHandler;

        bool renderChart { get; set; } = false;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

            if (firstRender)
            {
                monthlyClimbers = await InstallationStatisticsService.GetMonthlyLocalAuthorityClimbersRecords(AppState.GetFilterSettings());
            }

            // The renderChart check ends the render loop: StateHasChanged causes another
            // OnAfterRenderAsync, which finds the flag already true and stops. An empty or null
            // list leaves the flag false.
            if (monthlyClimbers is not null && monthlyClimbers.Count() > 0 && !renderChart)
            {
                renderChart = true;
                StateHasChanged();
            }
        }

        async Task installationGrowthTableDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            // The PDF and image exports hand the visualisation element ID and decoration IDs to
            // the page script, which produces the file in the browser.
            await iJSRuntime.InvokeVoidAsync(
                "DownloadPDFFile",
                fileName + "_pdf",
                visualisationID,
                decorationIDs,
                isLightTheme);
        }

        async Task installationGrowthTableDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            // The CSV export fetches its data again with the current filters rather than reusing
            // monthlyClimbers, then zips the files before handing them to the script.
            var csvFiles = await InstallationStatisticsService.GetMonthlyLocalAuthorityClimbersCSVFiles(AppState.GetFilterSettings());
            string applicationType = "application/zip;charset=utf-8;";

            await iJSRuntime.InvokeVoidAsync(
                "DownloadCSVFile",
                fileName + "_data.zip",
                applicationType,
                DataExportService.SaveZip(csvFiles)
               );
        }

        async Task installationGrowthTableDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync(
              "ConvertVisualisation",
              fileName + "_image",
              visualisationID,
              decorationIDs,
              isLightTheme,
              AppState.GetFilterSettings());
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {

                // This snapshots the change counter before the throttle delay. If two filter
                // changes arrive within the delay, the first handler sees a changed count
                // afterwards and does nothing, so only the last change fetches.
                int filterChange = AppState.FilterChangeCount;

                await Task.Delay(AppState.FilterThrottleTime);

                if (filterChange == AppState.FilterChangeCount)
                {
                    // Only properties whose names start with "Filtered" or end with "Date" trigger
                    // a refetch; any other property only re-renders.
                    if (Property.StartsWith("Filtered") || Property.EndsWith("Date"))
                    {
                        renderChart = false;

                        // The list is cleared and rendered at once so stale rows disappear before
                        // the slow fetch.
                        monthlyClimbers = new List<MonthlyLocalAuthorityClimbersRecord>(); await InvokeAsync(StateHasChanged);
                        // The flag is set after the fetch, so the loading view stays until the new
                        // records arrive, and for an empty or null result.
                        var response = await InstallationStatisticsService.GetMonthlyLocalAuthorityClimbersRecords(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChange != AppState.FilterChangeCount)
                            return;
                        monthlyClimbers = response;
                        renderChart = monthlyClimbers is not null && monthlyClimbers.Count() > 0;

                    }

                    // A null response requests no re-render.
                    if (!(monthlyClimbers is null))
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // The delegate is kept in a field so that Dispose can unsubscribe the same instance;
            // an unsubscribe with a new lambda would not match it.
            stateChangedHandler = async (Source, Property) =>
            {
                await AppState_StateChanged(Source, Property);
            };
            AppState.StateChanged += stateChangedHandler;
        }

        public MonthlyClimbersTable()
        {
            // The name uses the previous month in UTC, computed once at construction, with the
            // month name formatted in the current culture.
            fileName = "BRANELOR_climbers_table_for_" + DateTime.UtcNow.AddMonths(-1).ToString("MMMM-yyyy");

            visualisationID = "installation_growth_table_area";

            titleID = "installation_growth_table_area_title_holder";

            filterListID = "installation_growth_table_area_filter_list_holder";

            decorationIDs = new List<string>();


        }

        /// <summary>
        /// Unsubscribing stops AppState from calling into the component after it has been removed.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
