/*
 * Renders a panel showing the monthly timeline of newly certified contractors, and draws the chart
 * by calling a JavaScript function through IJSRuntime. Data is fetched after the first render. A
 * re-render then swaps the loading placeholders for an empty chart div, and the render after that
 * calls the script to draw into it. The component subscribes to AppState.StateChanged when
 * initialized and unsubscribes when disposed. A filter change waits out a throttle, refetches and
 * repeats the placeholder-then-chart cycle, while a browser size change only redraws from the data
 * already held. Two download links export an image of the panel or a zip of CSV files for the
 * current filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BRANELOR.Dashboard.WebApp.Client.Components.BRANELORMetricsComponents
{
    public class NewInstallersChart : ComponentBase, IDisposable
    {
        /// <summary>
        /// Chooses between the loading placeholders and the chart container in BuildRenderTree.
        /// OnAfterRenderAsync calls the drawing script only when this is already true, so the
        /// container is present in the DOM by then.
        /// </summary>
        private bool renderChart { get; set; }

        [Inject]
        private IDataExportService DataExportService { get; set; }
        [Inject]
        private IMCSMetricsService BRANELORMetricsService { get; set; }
        [Inject]
        private IJSRuntime iJSRuntime { get; set; }
        [Inject]
        private AppState AppState { get; set; }

        /// <summary>
        /// Replaced wholesale by each fetch and passed as it is to the drawing script on every draw
        /// and redraw.
        /// </summary>
        private NewInstallerRecords newInstallersRecords = new NewInstallerRecords();

        /// <summary>
        /// Base name for downloads, to which each handler appends a suffix; for example, the CSV
        /// export becomes BRANELOR_new_contractors_timeline_chart_data.zip.
        /// </summary>
        private string fileName = "BRANELOR_new_contractors_timeline_chart";
        /// <summary>
        /// Id of the outer div that wraps both the title and the chart area; the image and PDF
        /// exports hand this id to the script, which therefore sees that whole block.
        /// </summary>
        private string visualisationID = "new_installers_timeline_chart_area";
        private string titleID = "new_installers_timeline_chart_area_title_holder";
        private string filterListID = "new_installers_timeline_chart_area_filter_list_holder";

        private bool isLightTheme = true;

        /// <summary>
        /// Left empty in this class and passed to the export scripts together with the theme flag.
        /// </summary>
        private List<string> decorationIDs = new List<string>();

        /// <summary>
        /// Kept in a field so that Dispose removes the same delegate instance OnInitialized added;
        /// a freshly written lambda would not compare equal, and the subscription would remain.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Sequence numbers are fixed per call site and differ between the if and else branches, so
        /// the diff can tell which branch is present. Each nested RenderFragment numbers from 0
        /// again because it has its own sequence space.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", visualisationID);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", titleID);
            builder.AddMarkupContent(4, "<div class=\"new-installers-title\"><div class=\"new-installers-title-text\"><h4>New BRANELOR Certified Contractors</h4></div></div>");
            builder.CloseElement();
            builder.AddMarkupContent(5, "<br>");
            // Without data the panel shows a spinner row and a text row. With data it emits an
            // empty fixed-height div for the script to fill, plus the filter list holder.
            if (!renderChart)
            {
                builder.OpenComponent<AntDesign.Row>(6);
                builder.AddAttribute(7, "ChildContent", LoadingCard("<div class=\"lds-roller lds-roller-dark\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>"));
                builder.CloseComponent();
                builder.OpenComponent<AntDesign.Row>(8);
                builder.AddAttribute(9, "ChildContent", LoadingCard("<p>Loading Data...</p>"));
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(10, "<div id=\"new_installers_timeline_chart_dataviz\" width=\"100%\" style=\"height:500px\"></div>");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "id", filterListID);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(13, "<br><br>");
            builder.OpenComponent<AntDesign.Row>(14);
            builder.AddAttribute(15, "Class", "download-interaction-buttons");
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<AntDesign.Col>(0);
                rowBuilder.AddAttribute(1, "Span", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(colBuilder =>
                {
                    colBuilder.OpenElement(0, "div");
                    colBuilder.AddAttribute(1, "class", "popover-light popover-information-light");
                    colBuilder.OpenComponent<AntDesign.Button>(2);
                    colBuilder.AddAttribute(3, "Class", "information-button-light");
                    colBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(0, "<h1>i</h1>")));
                    colBuilder.CloseComponent();
                    colBuilder.AddMarkupContent(5, "<ul><li>The numbers on this timeline will show you the number of newly BRANELOR certified contractors in each month of each year. Hover over the chart and move the pointer to view the numbers of monthly and annual newly BRANELOR certified contractors. The filter for “Installation Type” will not affect this chart.</li></ul>");
                    colBuilder.CloseElement();
                }));
                rowBuilder.CloseComponent();
                rowBuilder.OpenComponent<AntDesign.Col>(3);
                rowBuilder.AddAttribute(4, "Span", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(colBuilder =>
                {
                    colBuilder.OpenElement(0, "div");
                    colBuilder.AddAttribute(1, "class", "popover-light popover-download-light");
                    colBuilder.OpenComponent<AntDesign.Button>(2);
                    colBuilder.AddAttribute(3, "Class", "download-button-light");
                    colBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(0, "<img width=\"30\" src=\"images/download-icon.png\">")));
                    colBuilder.CloseComponent();
                    colBuilder.OpenElement(5, "ul");
                    colBuilder.OpenElement(6, "li");
                    colBuilder.OpenElement(7, "a");
                    // Creating the callback with this as the receiver makes the component
                    // re-render after the handler's task completes.
                    colBuilder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, newInstallersTimelineChartDownloadImageButtonOnClick));
                    colBuilder.AddContent(9, "Download Image");
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                    colBuilder.OpenElement(10, "li");
                    colBuilder.OpenElement(11, "a");
                    colBuilder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, newInstallersTimelineChartDownloadCSVButtonOnClick));
                    colBuilder.AddContent(13, "Download Data");
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps raw markup in a borderless Card for both placeholder rows; it is static because it
        /// reads no component state.
        /// </summary>
        private static RenderFragment LoadingCard(string markup) => cardBuilder =>
        {
            cardBuilder.OpenComponent<AntDesign.Card>(0);
            cardBuilder.AddAttribute(1, "Bordered", false);
            cardBuilder.AddAttribute(2, "Class", "branelor-metrics-card-clear data-load");
            cardBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddMarkupContent(0, markup)));
            cardBuilder.CloseComponent();
        };

        /// <summary>
        /// Data is fetched only on the first render, using the current filter settings, so the
        /// placeholders are already on screen while the request runs. Later passes reuse whatever
        /// records the field holds at that moment.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                newInstallersRecords = await BRANELORMetricsService.GetNewMonthlyInstallersTimeline(AppState.GetFilterSettings());
            }
            // If the fetch returns no monthly records, neither branch runs, so renderChart stays
            // false and the loading placeholders remain visible.
            if (newInstallersRecords.MonthlyNewInstallerRecords.Count() > 0)
            {
                // This StateHasChanged causes another render, and therefore another
                // OnAfterRenderAsync call. That second pass finds renderChart already true and
                // calls the script, once the dataviz div is in the DOM.
                if (!renderChart)
                {
                    renderChart = true;
                    this.StateHasChanged();
                }
                else
                {
                    // This runs after every render with the div, so the chart is redrawn each
                    // time the component re-renders with data.
                    await iJSRuntime.InvokeVoidAsync("GenerateNewInstallersChart", newInstallersRecords, AppState.BrowserDimension);
                }
            }
        }

        /// <summary>
        /// Asks the script for a PDF of the panel, named with a _pdf suffix; it takes the same
        /// arguments as the image export except the filters.
        /// </summary>
        private async Task newInstallersTimelineChartDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }
        /// <summary>
        /// Fetches the CSV files for the current filters on every click, zips them through
        /// DataExportService and hands the result to the script to save as a download.
        /// </summary>
        private async Task newInstallersTimelineChartDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            List<CSVFile> csvFiles = await BRANELORMetricsService.GetNewMonthlyInstallersTimelineCSVs(AppState.GetFilterSettings());
            string fileType = "application/zip";
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", fileType, DataExportService.SaveZip(csvFiles));
        }
        /// <summary>
        /// The script builds the image from the panel element identified by its id, not from
        /// refetched data; this export alone also receives the filter settings.
        /// </summary>
        private async Task newInstallersTimelineChartDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Debounces changes: it snapshots FilterChangeCount, waits FilterThrottleTime and
        /// continues only if the count is unchanged. For example, a handler captures 5, another
        /// change during the delay moves the count to 6, so this handler stops and the one that
        /// captured 6 does the work. Events raised by this component itself are ignored.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // when the value is updated in the layout we need to update the value in this 
            // component and show it
            if (Source != this)
            {
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // A size change only redraws from the records already held, without sending a
                    // new request.
                    if (Property == nameof(AppState.BrowserDimension))
                    {
                        await iJSRuntime.InvokeVoidAsync("GenerateNewInstallersChart", newInstallersRecords, AppState.BrowserDimension);
                    }
                    else
                    {
                        // Clearing renderChart and the records first makes the next render show
                        // the placeholders instead of a stale chart while the request runs.
                        renderChart = false;
                        newInstallersRecords = new NewInstallerRecords(); // wipe old data
                        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, because
                        // this handler is entered from an AppState event rather than from a
                        // lifecycle call.
                        await InvokeAsync(() => { StateHasChanged(); });
                        var response = await BRANELORMetricsService.GetNewMonthlyInstallersTimeline(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChangeCount != AppState.FilterChangeCount)
                            return;
                        newInstallersRecords = response;
                        // Set only when there are records, so an empty result keeps the
                        // placeholders.
                        renderChart = newInstallersRecords.MonthlyNewInstallerRecords.Count() > 0;
                        if (renderChart)
                        {
                            // This render is followed by OnAfterRenderAsync, which finds
                            // renderChart true and records present and calls the drawing script;
                            // the handler itself never draws after a refetch.
                            await InvokeAsync(() => { StateHasChanged(); });
                        }
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // The Action signature returns void, so AppState does not wait for the throttle or the
            // refetch to finish before raising the event returns.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Without this removal AppState would keep a reference to the disposed component and
            // keep calling its handler.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
