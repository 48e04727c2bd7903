/*
 * Shows the average installation cost per kW chart for the current dashboard filters. It does this
 * only when the filter's end year is 2019 or later; otherwise it shows a notice. Rendering takes
 * two passes. The first render after data arrives sets renderChart and asks for another render,
 * and the render after that calls the GenerateAverageCostPerKWChart script with the cached records
 * and browser size. The component subscribes to AppState.StateChanged in OnInitialized and
 * unsubscribes in Dispose. Through that event it redraws on resize and re-fetches after a
 * throttled filter change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class AverageCostPerKWChart : ComponentBase, IDisposable
    {
        [Inject] private IInstallationStatisticsService InstallationStatisticsService { get; set; }
        [Inject] private IJSRuntime iJSRuntime { get; set; }
        [Inject] private AppState AppState { get; set; }

        /// <summary>
        /// Null until a fetch returns records, and reset to null while a filter change re-fetches.
        /// A non-null value is what allows the chart to be drawn.
        /// </summary>
        private InstallationsInstallCostAverageAndAverageCostPerKwRecords averageCostTimelines;
        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate instance that OnInitialized
        /// added. A fresh lambda there would not unsubscribe anything.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// False renders the loading placeholder rows, and true renders the chart container. It
        /// only matters while validFilterDate is true.
        /// </summary>
        private bool renderChart { get; set; }
        /// <summary>
        /// Written only by CheckValidDateFilter, from AppState.EndYear.
        /// </summary>
        private bool validFilterDate { get; set; }

        /// <summary>
        /// Picks one of three outputs: the pre-2019 notice, the two loading rows, or the chart
        /// container. The integer sequence numbers are fixed per call site so the renderer can diff
        /// one render against the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br>\r\n<br>");

            if (validFilterDate)
            {
                if (!renderChart)
                {
                    builder.OpenComponent<AntDesign.Row>(1);
                    builder.AddAttribute(2, "ChildContent", new RenderFragment(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<AntDesign.Card>(3);
                        rowBuilder.AddAttribute(4, "Bordered", false);
                        rowBuilder.AddAttribute(5, "Class", "installation-statistics-card-clear data-load");
                        rowBuilder.AddAttribute(6, "ChildContent", new RenderFragment(cardBuilder =>
                        {
                            cardBuilder.AddMarkupContent(7, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.AddMarkupContent(8, "\r\n        ");
                    builder.OpenComponent<AntDesign.Row>(9);
                    builder.AddAttribute(10, "ChildContent", new RenderFragment(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<AntDesign.Card>(11);
                        rowBuilder.AddAttribute(12, "Bordered", false);
                        rowBuilder.AddAttribute(13, "Class", "installation-statistics-card-clear data-load");
                        rowBuilder.AddAttribute(14, "ChildContent", new RenderFragment(cardBuilder =>
                        {
                            cardBuilder.AddMarkupContent(15, "<p>Loading Data...</p>");
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    // The container exists only after renderChart is true. That is why the script
                    // call waits for the render that follows the one that flips it.
                    builder.AddMarkupContent(16, "<div id=\"average_cost_per_kw_chart_dataviz\" width=\"100%\" style=\"height:500px\"></div>");
                }
            }
            else
            {
                builder.OpenComponent<AntDesign.Row>(17);
                builder.AddAttribute(18, "ChildContent", new RenderFragment(rowBuilder =>
                {
                    rowBuilder.OpenComponent<AntDesign.Card>(19);
                    rowBuilder.AddAttribute(20, "Bordered", false);
                    rowBuilder.AddAttribute(21, "Class", "installation-statistics-card-clear data-load");
                    rowBuilder.AddAttribute(22, "ChildContent", new RenderFragment(cardBuilder =>
                    {
                        cardBuilder.AddMarkupContent(23, "<p style=\"font-size: 22px; font-weight:900;\">Average installation cost data only available for years on or after 2019.</p>");
                    }));
                    rowBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Blazor runs this after OnInitialized, so the handler is already subscribed when
        /// validFilterDate is first set for the first render.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await CheckValidDateFilter();
        }

        /// <summary>
        /// Example: on the first render the records are fetched, renderChart goes true and a
        /// re-render is queued. On the next call firstRender is false, renderChart is true and the
        /// script draws the chart. Later renders redraw it again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (validFilterDate)
            {
                if (firstRender)
                {
                    // Fetched only on the first render; after that, new data comes only from the
                    // state-change handler.
                    averageCostTimelines = await InstallationStatisticsService.GetInstallationAverageCostPerKwAverageInstallationCostTimelineRecords(AppState.GetFilterSettings());
                }

                // With no data renderChart stays false and the loading placeholder remains; an
                // empty monthly per-kW list gets the container, where the script says that there
                // are no records, as after a reload.
                if (averageCostTimelines != null)
                {
                    if (!renderChart)
                    {
                        renderChart = true;
                        StateHasChanged();
                    }
                    else
                    {
                        // Runs on every later render that has data, so any re-render redraws the
                        // chart.
                        await iJSRuntime.InvokeVoidAsync("GenerateAverageCostPerKWChart", averageCostTimelines, AppState.BrowserDimension);
                    }
                }
            }
        }

        /// <summary>
        /// Only EndYear is checked. For example, EndYear 2018 gives false and 2019 gives true.
        /// </summary>
        private async Task CheckValidDateFilter()
        {
            if (AppState.EndYear < 2019)
            {
                validFilterDate = false;
            }
            else
            {
                validFilterDate = true;
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Ignores events this component raised itself. A BrowserDimension change redraws from the
        /// cached records without fetching; any other property is treated as a filter change.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                if (Property == "BrowserDimension")
                {
                    if (averageCostTimelines != null)
                    {
                        await iJSRuntime.InvokeVoidAsync("GenerateAverageCostPerKWChart", averageCostTimelines, AppState.BrowserDimension);
                    }
                }
                else
                {
                    // Throttle: if the count is 5 here and another change bumps it to 6 during the
                    // delay, this call does nothing and the later call handles the change.
                    int tempFilterChangeCount = AppState.FilterChangeCount;
                    await Task.Delay(AppState.FilterThrottleTime);

                    if (tempFilterChangeCount == AppState.FilterChangeCount)
                    {
                        await CheckValidDateFilter();

                        if (validFilterDate)
                        {
                            // Clearing both fields brings back the loading placeholder while the
                            // request runs. InvokeAsync puts the re-render on the renderer's
                            // dispatcher, since the event may fire from elsewhere.
                            renderChart = false;
                            averageCostTimelines = null;

                            await InvokeAsync(() => StateHasChanged());

                            var response = await InstallationStatisticsService.GetInstallationAverageCostPerKwAverageInstallationCostTimelineRecords(AppState.GetFilterSettings());
                            // A filter change made during the request has its own fetch, so this older
                            // answer is dropped rather than shown over the newer one.
                            if (tempFilterChangeCount != AppState.FilterChangeCount)
                                return;
                            averageCostTimelines = response;
                        }

                        // Set even when the date filter is invalid, but the invalid branch in
                        // BuildRenderTree ignores it and is rendered here to show the notice. If
                        // the fetch returns null, no re-render is requested here.
                        renderChart = true;

                        if (averageCostTimelines != null || !validFilterDate)
                        {
                            await InvokeAsync(() => StateHasChanged());
                        }
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // Adapts the Task-returning handler to the Action signature that the event expects.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
