/*
 * Shows installation records grouped by tenure type as a chart, fetching them through the
 * statistics service with the app-wide filter settings and drawing them with a JavaScript
 * function. Rendering takes two passes: the first after-render fetches the records, sets
 * renderChart and re-renders so the chart div is emitted, and the next after-render calls the
 * script. Later work comes from AppState events: a browser-dimension change redraws from the held
 * records, and any other change waits out a throttle and then refetches. The event handler is
 * attached in OnInitialized and detached in Dispose.
 */
using Microsoft.AspNetCore.Components;
using System.Text.Json;
using Microsoft.JSInterop;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Concurrent;
using Blazored.LocalStorage;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public partial class TenureTypeCharts : ComponentBase, IDisposable
    {
        [Inject]
        private IDataExportService DataExportService { get; set; } = default!;
        [Inject]
        private IInstallationStatisticsService InstallationStatisticsService { get; set; } = default!;
        [Inject]
        private IJSRuntime iJSRuntime { get; set; } = default!;
        [Inject]
        private AppState AppState { get; set; } = default!;
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br>\r\n<br>");

// While renderChart is false, a spinner row and a "Loading Data..." row are shown in place of the
// chart.
if (!renderChart)
    {
        builder.OpenComponent<Row>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)((rowBuilder) => {
            rowBuilder.OpenComponent<Card>(3);
            rowBuilder.AddAttribute(4, "Bordered", false);
            rowBuilder.AddAttribute(5, "Class", "installation-statistics-card-clear data-load");
            rowBuilder.AddAttribute(6, "ChildContent", (RenderFragment)((cardBuilder) => {
                cardBuilder.AddMarkupContent(7, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
            }
            ));
            rowBuilder.CloseComponent();
        }
        ));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n    ");
        builder.OpenComponent<Row>(9);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)((rowBuilder) => {
            rowBuilder.OpenComponent<Card>(11);
            rowBuilder.AddAttribute(12, "Bordered", false);
            rowBuilder.AddAttribute(13, "Class", "installation-statistics-card-clear data-load");
            rowBuilder.AddAttribute(14, "ChildContent", (RenderFragment)((cardBuilder) => {
                cardBuilder.AddMarkupContent(15, "<p>Loading Data...</p>");
            }
            ));
            rowBuilder.CloseComponent();
        }
        ));
        builder.CloseComponent();
    }
    else
    {

            // renderChart only becomes true once the records are non-null, so this branch has a
            // list; an empty one shows the no-records message instead of the chart div.
            if (installationTenureTypeRecords.Count > 0)
            {

            builder.AddMarkupContent(16, "<div id=\"installation_tenure_type_chart_dataviz\" width=\"100%\"></div>");
        }
            else
            {
        builder.OpenComponent<Row>(17);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)((rowBuilder) => {
            rowBuilder.OpenComponent<Card>(19);
            rowBuilder.AddAttribute(20, "Bordered", false);
            rowBuilder.AddAttribute(21, "Class", "installation-statistics-card-clear data-load");
            rowBuilder.AddAttribute(22, "ChildContent", (RenderFragment)((cardBuilder) => {
                cardBuilder.AddMarkupContent(23, "<p style=\"font-size: 22px; font-weight:900;\">There are no records to show for the filters selected.</p>");
            }
            ));
            rowBuilder.CloseComponent();
        }
        ));
        builder.CloseComponent();
        }
    }
    }
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render fetches here; every later load runs through the StateChanged
            // handler.
            if (firstRender) { installationTenureTypeRecords = await InstallationStatisticsService.GetInstallationTenureTypeCountRecords(AppState.GetFilterSettings()); }
            if (installationTenureTypeRecords is not null)
            {
                // The first pass with records only flips the flag and re-renders, so the chart div
                // exists before the next after-render reaches the script call below.
                if (!renderChart)
                {
                    renderChart = true;
                    StateHasChanged();
                }
                else
                {
                    // This runs after every later render while records are held, redrawing the
                    // chart at the current browser dimension.
                    await iJSRuntime.InvokeVoidAsync("GenerateInstallationTenureTypesChart", installationTenureTypeRecords, AppState.BrowserDimension);
                }
            }
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Events raised by this component itself are ignored.
            if (Source != this)
            {
                if (Property == nameof(AppState.BrowserDimension))
                {
                    // A resize redraws from the held records without refetching, and does nothing
                    // while a refetch has cleared them.
                    if (installationTenureTypeRecords is not null) { await iJSRuntime.InvokeVoidAsync("GenerateInstallationTenureTypesChart", installationTenureTypeRecords, AppState.BrowserDimension); }
                }
                else
                {
                    // The count is snapshotted before the delay; if it reads 3 here but 4
                    // afterwards, a newer change has its own pending call, so this one stops and
                    // only the latest change fetches.
                    int filterChangeCount = AppState.FilterChangeCount;
                    await Task.Delay(AppState.FilterThrottleTime);
                    if (filterChangeCount == AppState.FilterChangeCount)
                    {
                        // Clearing the flag and the records brings the spinner back; InvokeAsync
                        // is used because this handler is raised from an event rather than by the
                        // renderer.
                        renderChart = false;
                        installationTenureTypeRecords = null;
                        await InvokeAsync(StateHasChanged);
                        var response = await InstallationStatisticsService.GetInstallationTenureTypeCountRecords(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChangeCount != AppState.FilterChangeCount)
                            return;
                        installationTenureTypeRecords = response;
                        // A null result leaves the flag false, so renders keep the spinner.
                        renderChart = installationTenureTypeRecords is not null;
                        // The render this triggers sees renderChart true, so its after-render
                        // draws the chart from the new records.
                        if (installationTenureTypeRecords is not null) { await InvokeAsync(StateHasChanged); }
                    }
                }
            }
        }

        /// <summary>
        /// Null before the first fetch returns and while a refetch is pending.
        /// </summary>
        List<InstallationTenureTypeRecord> installationTenureTypeRecords;
        bool renderChart { get; set; } = false;
        Action<ComponentBase, string> stateChangedHandler;
        #region Property and StateChanged Handling
        protected override void OnInitialized()
        {
            // The async handler is wrapped in an Action, so the event does not await it; keeping
            // the delegate in a field lets Dispose remove that same instance.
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
