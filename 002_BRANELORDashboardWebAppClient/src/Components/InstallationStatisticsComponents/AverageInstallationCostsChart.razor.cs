/*
 * Fetches average installation cost timeline records for the current filter settings and passes
 * them, with the browser size, to the JavaScript function GenerateAverageInstallationCostsChart,
 * which draws into a div this component renders. Two flags pick what is rendered: validFilterDate
 * shows a notice when the end year is before 2019, and renderChart switches between a loading
 * spinner and the chart container. Data is first fetched after the first render. When another
 * component raises an AppState change, a browser resize redraws the cached data, and a filter
 * change refetches after a throttle delay. The handler is subscribed in OnInitialized and removed
 * in Dispose.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using System.Net.Http.Json;
using System.Text.Json;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public partial class AverageInstallationCostsChart : ComponentBase, IDisposable
    {
        [Inject] private IDataExportService DataExportService { get; set; } = default!;
        [Inject] private IInstallationStatisticsService InstallationStatisticsService { get; set; } = default!;
        [Inject] private IJSRuntime iJSRuntime { get; set; } = default!;
        [Inject] AppState AppState { get; set; } = default!;

        #region State Fields

        /// <summary>
        /// Null until the first fetch returns, and reset to null while a filter change refetches.
        /// </summary>
        private InstallationsInstallCostAverageAndAverageCostPerKwRecords? averageCostTimelines = null;
        private bool renderChart { get; set; } = false;
        private bool validFilterDate { get; set; } = true;
        /// <summary>
        /// Kept in a field so Dispose removes the same delegate instance that was added; a fresh
        /// lambda would not match and would stay subscribed.
        /// </summary>
        private Action<ComponentBase, string>? stateChangedHandler = null;

        #endregion State Fields

        #region Layout

        /// <summary>
        /// The sequence numbers are fixed literals tied to each source position so the renderer's
        /// diff can match frames between renders; they must not be computed or reused.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br>\r\n<br>");
            if (validFilterDate)
            {
                if (renderChart is false)
                {
                    builder.OpenComponent<Row>(1);
                    builder.AddAttribute(2, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<Card>(3);
                        rowBuilder.AddAttribute(4, "Bordered", false);
                        rowBuilder.AddAttribute(5, "Class", "installation-statistics-card-clear data-load");
                        rowBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(cardBuilder =>
                        {
                            cardBuilder.AddMarkupContent(7, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.AddMarkupContent(8, "\r\n        ");
                    builder.OpenComponent<Row>(9);
                    builder.AddAttribute(10, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<Card>(11);
                        rowBuilder.AddAttribute(12, "Bordered", false);
                        rowBuilder.AddAttribute(13, "Class", "installation-statistics-card-clear data-load");
                        rowBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(cardBuilder =>
                        {
                            cardBuilder.AddMarkupContent(15, "<p>Loading Data...</p>");
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    return;
                }
                // The id must match the element the chart script draws into, since the script is
                // only given the data and dimensions.
                builder.AddMarkupContent(16, "<div id=\"average_installation_costs_chart_dataviz\" width=\"100%\" style=\"height:500px\"></div>");
                return;
            }
            builder.OpenComponent<Row>(17);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<Card>(19);
                rowBuilder.AddAttribute(20, "Bordered", false);
                rowBuilder.AddAttribute(21, "Class", "installation-statistics-card-clear data-load");
                rowBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.AddMarkupContent(23, "<p style=\"font-size: 22px; font-weight:900;\">Average installation cost data only available for years on or after 2019.</p>");
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion Layout

        #region Routine Overrides

        protected override async Task OnInitializedAsync()
        {
            await CheckValidDateFilter();
        }

        /// <summary>
        /// Fetching here rather than in OnInitializedAsync lets the spinner show first. If the date
        /// filter is invalid on first render, nothing is fetched until a later filter change.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (validFilterDate == true)
            {
                if (firstRender == true)
                {
                    // Runs only on the first render; later data comes from AppState_StateChanged.
                    averageCostTimelines = await InstallationStatisticsService.GetInstallationAverageCostPerKwAverageInstallationCostTimelineRecords(AppState.GetFilterSettings());
                }

                if (averageCostTimelines != null)
                {
                    // An empty month list also gets the container, where the script says that
                    // there are no records, as after a reload.
                    if (averageCostTimelines.MonthlyInstallationsInstallCostAverageRecords != null)
                    {
                        if (renderChart is false)
                        {
                            // The chart container div exists only once renderChart is true, so the
                            // first pass with data re-renders; the following OnAfterRenderAsync pass
                            // calls the script once the div exists.
                            renderChart = true;
                            StateHasChanged();
                        }
                        else
                        {
                            // Any later render pass with data, not only the one after renderChart
                            // flips, calls the script again with the cached records.
                            await iJSRuntime.InvokeVoidAsync("GenerateAverageInstallationCostsChart", averageCostTimelines, AppState.BrowserDimension);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For example, EndYear 2018 sets the flag false and 2019 sets it true.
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
            // Only keeps the method awaitable; no asynchronous work is done.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Runs from the AppState event, possibly outside the renderer's context, which is why
        /// re-renders go through InvokeAsync.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Changes raised by this component itself are ignored.
            if (Source != this)
            {
                // Chart cannot be effectively redrawn so setting the RenderChart flag to false will hide the chart.  OnAfterRenderAsync will handle ascertaining if the chart needs to be rendered.
                // On a browser resize the chart is regenerated so its dimensions match the window.
                if (Property == nameof(AppState.BrowserDimension))
                {
                    if (averageCostTimelines != null)
                    {
                        // No re-render is needed because the container div already exists; the
                        // script is called straight away.
                        await iJSRuntime.InvokeVoidAsync("GenerateAverageInstallationCostsChart", averageCostTimelines, AppState.BrowserDimension);
                    }
                }
                else
                {
                    // Captured before the delay so a newer filter change can be detected
                    // afterwards.
                    int filterChangeCount = AppState.FilterChangeCount;

                    // If the count moves during the delay, for example from 5 to 6, this call does
                    // nothing and the call that captured 6 does the refetch.
                    await Task.Delay(AppState.FilterThrottleTime);

                    if (filterChangeCount == AppState.FilterChangeCount)
                    {
                        await CheckValidDateFilter();
                        if (validFilterDate is true)
                        {
                            // Clearing both shows the loading view while the request is in flight.
                            renderChart = false;
                            averageCostTimelines = null;
                            await InvokeAsync(StateHasChanged);

                            var response = await InstallationStatisticsService.GetInstallationAverageCostPerKwAverageInstallationCostTimelineRecords(AppState.GetFilterSettings());
                            // A filter change made during the request has its own fetch, so this older
                            // answer is dropped rather than shown over the newer one.
                            if (filterChangeCount != AppState.FilterChangeCount)
                                return;
                            averageCostTimelines = response;
                        }
                        // Also set when the date is invalid, in which case the notice is rendered
                        // regardless of this flag.
                        renderChart = true;
                        // With no data the chart div is not re-rendered, which leaves the loading
                        // state visible; an invalid date range renders to show its notice.
                        if (averageCostTimelines != null || validFilterDate is false)
                        {
                            await InvokeAsync(StateHasChanged);
                        }
                    }
                }
            }
        }

        #endregion Routine Overrides

        #region Utility Routines

        /// <summary>
        /// Blazor runs this before OnInitializedAsync, so the handler is in place before the date
        /// check and the first render.
        /// </summary>
        protected override void OnInitialized()
        {
            // The event is an Action, so the awaited call is wrapped in an async lambda that the
            // event invokes without awaiting.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Without this the AppState event would keep a reference to the disposed component and
            // keep calling its handler.
            AppState.StateChanged -= stateChangedHandler;
        }

        #endregion Utility Routines
    }
}
