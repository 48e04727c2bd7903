/*
 * Renders a panel of installation counts by technology type and draws the chart through a
 * JavaScript function called with IJSRuntime. Records are fetched after the first render, and any
 * non-null result sets renderChart. The render that follows emits either an empty chart div or,
 * for an empty list, a message that no records match, and the next OnAfterRenderAsync pass calls
 * the drawing script. AppState.StateChanged events, subscribed on initialization and removed on
 * disposal, trigger a throttled refetch for filter changes or a redraw for browser size changes.
 * Two links export an image or a CSV zip.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BRANELOR.Dashboard.WebApp.Client.Components.BRANELORMetricsComponents
{
    public class TechnologyBreakdownChart : ComponentBase, IDisposable
    {
        /// <summary>
        /// Only records that a fetch has finished with a non-null list; BuildRenderTree still
        /// checks the list's Count to choose between the chart container and the no-records
        /// message.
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
        /// Null serves as the loading state. It is set when a refetch starts, and both
        /// OnAfterRenderAsync and the event handler set renderChart only when the list is not null.
        /// </summary>
        private List<TechnologyBreakdownRecord> technologyBreakdownRecords = new List<TechnologyBreakdownRecord>();

        /// <summary>
        /// Base for download names; for example, the image export is named
        /// BRANELOR_technology_breakdown_chart_image.
        /// </summary>
        private string fileName = "BRANELOR_technology_breakdown_chart";
        /// <summary>
        /// Outer div id; the div wraps the title and whichever body branch is rendered, and this id
        /// is what the export scripts receive.
        /// </summary>
        private string visualisationID = "technology_breakdown_chart_area";
        private string titleID = "technology_breakdown_chart_area_title_holder";
        private string filterListID = "technology_breakdown_chart_area_filter_list_holder";
        private bool isLightTheme = true;

        /// <summary>
        /// Left empty here and passed to both export scripts.
        /// </summary>
        private List<string> decorationIDs = new List<string>();

        /// <summary>
        /// Holding the delegate lets Dispose unsubscribe the exact instance that was added.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// There are three body states: renderChart false shows a spinner and loading text, true
        /// with records shows the chart container, and true with an empty list shows the no-records
        /// message. Each branch uses its own sequence numbers so the diff can swap one for another.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", visualisationID);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", titleID);
            builder.AddMarkupContent(4, "<div Class=\"technology-breakdown-title\"><h4>Technology Type Breakdown</h4></div>");
            builder.CloseElement();
            builder.AddMarkupContent(5, "<br><br>");
            if (!renderChart)
            {
                builder.OpenComponent<AntDesign.Row>(6);
                builder.AddAttribute(7, "ChildContent", MessageCard("<div class=\"lds-roller lds-roller-dark\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>"));
                builder.CloseComponent();
                builder.OpenComponent<AntDesign.Row>(8);
                builder.AddAttribute(9, "ChildContent", MessageCard("<p>Loading Data...</p>"));
                builder.CloseComponent();
            }
            else if (technologyBreakdownRecords.Count > 0)
            {
                builder.AddMarkupContent(10, "<div id=\"technology_breakdown_chart_dataviz\" width=\"100%\" style=\"height:500px\"></div>");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "id", filterListID);
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<AntDesign.Row>(13);
                builder.AddAttribute(14, "ChildContent", MessageCard("<p style=\"font-size: 22px; font-weight:900;\">There are no records to show for the filters selected.</p>"));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(15, "<br><br>");
            builder.OpenComponent<AntDesign.Row>(16);
            builder.AddAttribute(17, "Class", "download-interaction-buttons");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(rowBuilder =>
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
                    colBuilder.AddMarkupContent(5, "<ul><li>The data in this table shows the number of certified installations broken down by technology type, as well as the percentage that each technology type accounts for out of total installations.</li></ul>");
                    colBuilder.CloseElement();
                }));
                rowBuilder.CloseComponent();
                rowBuilder.AddMarkupContent(3, "<br><br><br><br>");
                rowBuilder.OpenComponent<AntDesign.Col>(4);
                rowBuilder.AddAttribute(5, "Span", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(colBuilder =>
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
                    colBuilder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, technologyBreakdownChartDownloadImageButtonOnClick));
                    colBuilder.AddContent(9, "Download Image");
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                    colBuilder.OpenElement(10, "li");
                    colBuilder.OpenElement(11, "a");
                    colBuilder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, technologyBreakdownChartDownloadCSVButtonOnClick));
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
        /// Borderless Card wrapper shared by the loading placeholders and the no-records message.
        /// </summary>
        private static RenderFragment MessageCard(string markup) => cardBuilder =>
        {
            cardBuilder.OpenComponent<AntDesign.Card>(0);
            cardBuilder.AddAttribute(1, "Bordered", false);
            cardBuilder.AddAttribute(2, "Class", "branelor-metrics-card-clear data-load");
            cardBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddMarkupContent(0, markup)));
            cardBuilder.CloseComponent();
        };

        /// <summary>
        /// The first render fetches with the current filters. Any non-null result, even an empty
        /// list, sets renderChart and re-renders, and the next pass calls
        /// GenerateTechnologyBreakdownChart. For example, a result of 0 records makes renderChart
        /// true, so the no-records message is shown and the script is called with the empty list.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                technologyBreakdownRecords = await BRANELORMetricsService.GetTechnologyBreakdowns(AppState.GetFilterSettings());
            }
            // A null list leaves renderChart false, so the placeholders stay.
            if (technologyBreakdownRecords != null)
            {
                if (!renderChart)
                {
                    renderChart = true;
                    // This produces the render that puts the chart div in place; the script is
                    // called on the following pass.
                    this.StateHasChanged();
                }
                else
                {
                    await iJSRuntime.InvokeVoidAsync("GenerateTechnologyBreakdownChart", technologyBreakdownRecords, AppState.BrowserDimension);
                }
            }
        }

        private async Task technologyBreakdownChartDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }
        /// <summary>
        /// Requests the CSV files for the current filters on each click and passes the zip built by
        /// DataExportService to the download script.
        /// </summary>
        private async Task technologyBreakdownChartDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            List<CSVFile> csvFiles = await BRANELORMetricsService.GetTechnologyBreakdownsCSV(AppState.GetFilterSettings());
            string fileType = "application/zip;charset=utf-8;";
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", fileType, DataExportService.SaveZip(csvFiles));
        }
        /// <summary>
        /// Captures the outer panel by its id and also passes the active filter settings to the
        /// script.
        /// </summary>
        private async Task technologyBreakdownChartDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Throttles changes: it captures FilterChangeCount, waits FilterThrottleTime and acts only
        /// if nothing changed meanwhile. For example, two quick filter edits raise two events; the
        /// first handler captured the older count, sees it moved and stops, so only one refetch
        /// runs. Changes raised by this component are skipped.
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
                    if (Property == nameof(AppState.BrowserDimension))
                    {
                        // Redraws from the list already held, without a new request.
                        await iJSRuntime.InvokeVoidAsync("GenerateTechnologyBreakdownChart", technologyBreakdownRecords, AppState.BrowserDimension);
                    }
                    else
                    {
                        renderChart = false;
                        // Setting the list to null, not just clearing renderChart, keeps the
                        // OnAfterRenderAsync pass after this render from setting renderChart true
                        // again while the request runs.
                        technologyBreakdownRecords = null; // wipe old data
                        // Dispatches the render through InvokeAsync because this code runs from an
                        // AppState event.
                        await InvokeAsync(() => { StateHasChanged(); });
                        var response = await BRANELORMetricsService.GetTechnologyBreakdowns(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChangeCount != AppState.FilterChangeCount)
                            return;
                        technologyBreakdownRecords = response;
                        // A null response leaves the placeholders showing, while an empty list
                        // still sets renderChart, so the next render shows the no-records message.
                        if (technologyBreakdownRecords != null)
                        {
                            renderChart = true;
                            // The render this triggers leads to OnAfterRenderAsync, which draws
                            // the chart with the new records.
                            await InvokeAsync(() => { StateHasChanged(); });
                        }
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // Because the delegate is an Action, raising the event does not await the async
            // handler.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Removes the handler so AppState stops calling into this component after disposal.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
