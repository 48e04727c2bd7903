/*
 * Shows the property-type chart for the current filters, in one of three states chosen by
 * renderChart and the record list: a loading placeholder, a chart container drawn by a script, or
 * a no-records message. Records are fetched after the first render. Later, when another component
 * raises an AppState change, the records are refetched after a throttle delay, and a change
 * counter drops answers that a newer change has overtaken. A BrowserDimension change only redraws
 * the existing records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class PropertyTypeCharts : ComponentBase, IDisposable
    {
        [Inject]
        IDataExportService DataExportService { get; set; } = default!;

        [Inject]
        IInstallationStatisticsService InstallationStatisticsService { get; set; } = default!;

        [Inject]
        private IJSRuntime iJSRuntime { get; set; } = default!;

        [Inject]
        private AppState AppState { get; set; } = default!;

        /// <summary>
        /// Null means the records are not loaded yet or are reloading. An empty list means they
        /// loaded and there is nothing to show.
        /// </summary>
        private List<InstallationPropertyTypeRecord> installationPropertyTypeRecords;
        /// <summary>
        /// Set true only after a list that is not null arrives. It is set back to false when a
        /// reload starts.
        /// </summary>
        private bool renderChart { get; set; } = false;

        private Action<ComponentBase, string> stateChangedHandler;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br>\n<br>");
            // Count is only read when renderChart is true. Every path that sets it true has
            // already assigned a list that is not null.
            if (!renderChart)
            {
                builder.OpenComponent<AntDesign.Row>(1);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<AntDesign.Card>(3);
                    rowBuilder.AddAttribute(4, "Bordered", false);
                    rowBuilder.AddAttribute(5, "Class", "installation-statistics-card-clear data-load");
                    rowBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(cardBuilder =>
                        cardBuilder.AddMarkupContent(7, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>")));
                    rowBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(8, "\n");
                builder.OpenComponent<AntDesign.Row>(9);
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<AntDesign.Card>(11);
                    rowBuilder.AddAttribute(12, "Bordered", false);
                    rowBuilder.AddAttribute(13, "Class", "installation-statistics-card-clear data-load");
                    rowBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(cardBuilder =>
                        cardBuilder.AddMarkupContent(15, "<p>Loading Data...</p>")));
                    rowBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (installationPropertyTypeRecords.Count > 0)
            {
                // Rendered only for a non-empty list. The script call made after this render gets
                // the records and the browser dimension.
                builder.AddMarkupContent(16, "<div id=\"installation_property_type_chart_dataviz\" width=\"100%\"></div>");
            }
            else
            {
                builder.OpenComponent<AntDesign.Row>(17);
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<AntDesign.Card>(19);
                    rowBuilder.AddAttribute(20, "Bordered", false);
                    rowBuilder.AddAttribute(21, "Class", "installation-statistics-card-clear data-load");
                    rowBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(cardBuilder =>
                        cardBuilder.AddMarkupContent(23, "<p style=\"font-size: 22px; font-weight:900;\">There are no records to show for the filters selected.</p>")));
                    rowBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Traced: the first render shows the placeholder, and the records are then fetched. The
        /// flag becomes true and StateHasChanged re-renders. The next after-render calls the
        /// script. If the fetch returns null, the placeholder stays until a filter change reloads.
        /// An empty list still sets the flag, shows the message and calls the script with no
        /// records.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if(firstRender)
            {
                installationPropertyTypeRecords = await InstallationStatisticsService.GetInstallationPropertyTypeCountRecords(AppState.GetFilterSettings());
            }

            if (installationPropertyTypeRecords != null)
            {
                // The first pass still shows the placeholder. This re-render creates the chart
                // div, and the script call then runs in the render that follows.
                if(!renderChart)
                {
                    renderChart = true;
                    StateHasChanged();
                }
                else
                {
                    await iJSRuntime.InvokeVoidAsync("GenerateInstallationPropertyTypesChart", installationPropertyTypeRecords, AppState.BrowserDimension);
                }
            }
        }

        /// <summary>
        /// A BrowserDimension change redraws the current records. Any other property name is
        /// handled as a filter change and leads to a reload.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                if (Property == "BrowserDimension")
                {
                    if(installationPropertyTypeRecords != null)
                    {
                        await iJSRuntime.InvokeVoidAsync("GenerateInstallationPropertyTypesChart", installationPropertyTypeRecords, AppState.BrowserDimension);
                    }
                }
                else
                {
                    // Keeps the counter value from when this change arrived. If changes arrive at
                    // counts 5 and 6 within the throttle time, only the handler holding 6 reloads.
                    var existingFilterChangeCount = AppState.FilterChangeCount;
                    await Task.Delay(AppState.FilterThrottleTime);
                    if (existingFilterChangeCount == AppState.FilterChangeCount)
                    {
                        renderChart = false;
                        // Null rather than an empty list, so OnAfterRenderAsync leaves the flag
                        // false and the placeholder stays during the reload.
                        installationPropertyTypeRecords = null;
                        // Re-renders so the placeholder shows while the request is in flight.
                        await InvokeAsync(StateHasChanged);
                        var response = await InstallationStatisticsService.GetInstallationPropertyTypeCountRecords(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (existingFilterChangeCount != AppState.FilterChangeCount)
                            return;
                        installationPropertyTypeRecords = response;
                        
                        // With a null result the flag stays false and the placeholder stays.
                        renderChart = installationPropertyTypeRecords != null;

                        if (installationPropertyTypeRecords != null)
                        {
                            // With the flag already true, this render creates the chart div, and
                            // OnAfterRenderAsync then calls the script.
                            await InvokeAsync(StateHasChanged);
                        }
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            // Subscribes with the stored delegate so Dispose can remove the same instance.
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Unsubscribes, so no throttled reload or redraw starts from this component after
            // disposal.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
