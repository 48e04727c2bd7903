/*
 * Draws a timeline of installations through a browser script, with an information popover and
 * buttons to download the chart as an image or its data as a zip of CSV files. Records for the
 * current filters are fetched after the first render. Until they arrive the component shows a
 * spinner and a loading note; afterwards it shows the chart container, and the script is called on
 * every later render. A filter change from another component clears the records, shows the spinner
 * and fetches again, while a change to the browser size only calls the script again with the
 * records already held. The handler is added in OnInitialized and removed in Dispose.
 */
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using BRANELOR.Dashboard.WebApp.Client.Services;
using Microsoft.AspNetCore.Components.Web;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class InstallationsTimelineChart : ComponentBase, IDisposable
    {
        /// <summary>
        /// Base name for downloads: the image, PDF and CSV handlers add _image, _pdf and _data.zip
        /// to it.
        /// </summary>
        private string fileName = "BRANELOR_installation_timeline_chart";
        /// <summary>
        /// Id of the outer div that wraps the title and the chart area; it is the element id passed
        /// to the image and PDF scripts.
        /// </summary>
        private string visualisationID = "installation_timeline_chart_area";
        private string titleID = "installation_timeline_chart_area_title_holder";
        private string filterListID = "installation_timeline_chart_area_filter_list_holder";
        private List<string> decorationIDs = new List<string>();

        /// <summary>
        /// Kept so Dispose can remove the same delegate instance that was added.
        /// </summary>
        private Action<ComponentBase, string>? stateChangedHandler;

        [Inject]
        private IDataExportService DataExportService { get; set; } = default!;

        [Inject]
        private IInstallationStatisticsService InstallationStatisticsService { get; set; } = default!;

        /// <summary>
        /// Injection sets this before any lifecycle method runs, which the ! at each call depends
        /// on.
        /// </summary>
        [Inject]
        private IJSRuntime? iJSRuntime { get; set; }

        [Inject]
        private AppState AppState { get; set; } = default!;

        /// <summary>
        /// Null before the first fetch returns, during a reload, and when the service returns null.
        /// Any non-null value, empty or not, leads to the chart container.
        /// </summary>
        private InstallationTimelineRecords? installationTimelineRecords;
        private bool isLightTheme;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers below are fixed literals used by Blazor's diff and must stay unique
            // and in source order within this method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", visualisationID);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", titleID);
            builder.AddMarkupContent(4, "<div Class=\"installations-timeline-title\"><h4>Installations Over Time</h4></div>\r\n        ");
            builder.AddMarkupContent(5, "<div Class=\"installations-timeline-tagline\"><h2></h2></div>");
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n    <br>\r\n    <br>");
            // With no records yet, the two rows hold a spinner and a loading note in place of the
            // chart area.
            if (!renderChart)
            {
                builder.OpenComponent<AntDesign.Row>(7);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<AntDesign.Card>(9);
                    rowBuilder.AddAttribute(10, "Bordered", false);
                    rowBuilder.AddAttribute(11, "Class", "installation-statistics-card-clear data-load");
                    rowBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        cardBuilder.AddMarkupContent(13, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                    }
                    ));
                    rowBuilder.CloseComponent();
                }
                ));
                builder.CloseComponent();
                builder.AddMarkupContent(14, "\r\n        ");
                builder.OpenComponent<AntDesign.Row>(15);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<AntDesign.Card>(17);
                    rowBuilder.AddAttribute(18, "Bordered", false);
                    rowBuilder.AddAttribute(19, "Class", "installation-statistics-card-clear data-load");
                    rowBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        cardBuilder.AddMarkupContent(21, "<p>Loading Data...</p>");
                    }
                    ));
                    rowBuilder.CloseComponent();
                }
                ));
                builder.CloseComponent();
            }
            else
            {
                // The chart area has a fixed height of 280 pixels; the filter list div is emitted
                // empty here.
                builder.AddMarkupContent(22, "<div id=\"installation_timeline_chart_dataviz\" width=\"100%\" style=\"height:280px\"></div>         \r\n        ");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "id", filterListID);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n<br>\r\n<br>\r\n");
            builder.OpenComponent<AntDesign.Row>(26);
            builder.AddAttribute(27, "Class", "download-interaction-buttons no-background-download-buttons");
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<AntDesign.Col>(29);
                // Each column spans 12 of the 24 AntDesign grid columns, so the information and
                // download buttons share the row in halves.
                rowBuilder.AddAttribute(30, "Span", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(colBuilder =>
                {
                    colBuilder.OpenElement(32, "div");
                    colBuilder.AddAttribute(33, "class", "popover-dark popover-information-dark");
                    colBuilder.OpenComponent<AntDesign.Button>(34);
                    colBuilder.AddAttribute(35, "Class", "information-button-dark");
                    colBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddMarkupContent(37, "<h1>i</h1>");
                    }
                    ));
                    colBuilder.CloseComponent();
                    colBuilder.AddMarkupContent(38, "\r\n            ");
                    colBuilder.AddMarkupContent(39, "<ul><li>\r\n                Hover over the installation timeline to view BRANELOR certified installations by month and year.\r\n            </li></ul>");
                    colBuilder.CloseElement();
                }
                ));
                rowBuilder.CloseComponent();
                rowBuilder.AddMarkupContent(40, "\r\n    ");
                rowBuilder.OpenComponent<AntDesign.Col>(41);
                rowBuilder.AddAttribute(42, "Span", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(colBuilder =>
                {
                    colBuilder.OpenElement(44, "div");
                    colBuilder.AddAttribute(45, "class", "popover-dark popover-download-dark");
                    colBuilder.OpenComponent<AntDesign.Button>(46);
                    colBuilder.AddAttribute(47, "Class", "download-button-dark");
                    colBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddMarkupContent(49, "<img width=\"30\" src=\"images/download-icon.png\">");
                    }
                    ));
                    colBuilder.CloseComponent();
                    colBuilder.AddMarkupContent(50, "\r\n            ");
                    colBuilder.OpenElement(51, "ul");
                    colBuilder.OpenElement(52, "li");
                    colBuilder.OpenElement(53, "a");
                    // Because the callback is created with this as receiver, Blazor re-renders the
                    // component after the click handler finishes, and the OnAfterRenderAsync pass
                    // that follows calls the chart script again.
                    colBuilder.AddAttribute(54, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, installationTimelineChartDownloadImageButtonOnClick));
                    colBuilder.AddContent(55, "Download Image");
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                    colBuilder.AddMarkupContent(56, "\r\n                ");
                    colBuilder.OpenElement(57, "li");
                    colBuilder.OpenElement(58, "a");
                    colBuilder.AddAttribute(59, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, installationTimelineChartDownloadCSVButtonOnClick));
                    colBuilder.AddContent(60, "Download Data");
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                }
                ));
                rowBuilder.CloseComponent();
            }
            ));
            builder.CloseComponent();
        }

        private bool renderChart { get; set; } = false;

        /// <summary>
        /// Records are fetched on the first render. When they arrive, the first pass flips
        /// renderChart and re-renders so the container appears. The chart is drawn on every later
        /// render, including the one after this StateHasChanged.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

            if (firstRender)
            {
                // Only the first pass fetches; later records come from the StateChanged handler.
                installationTimelineRecords = await InstallationStatisticsService.GetInstallationTimelineRecords(AppState.GetFilterSettings());
            }

            // An empty month list also gets the container, where the script says that there are
            // no records.
            if (installationTimelineRecords != null)
            {
                if (renderChart == false)
                {
                    renderChart = true;

                    StateHasChanged();
                }
                else
                {
                    // The whole record set and the browser size go to the script on every
                    // after-render pass with the container, so each re-render redraws the chart.
                    await iJSRuntime!.InvokeVoidAsync("GenerateInstallationTimelineChart", installationTimelineRecords, AppState.BrowserDimension);
                }
            }
        }

        private async Task installationTimelineChartDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime!.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }

        private async Task installationTimelineChartDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            // The CSV files for the current filters are packed into one archive by SaveZip, and
            // the script saves it under fileName plus _data.zip with the zip content type.
            List<CSVFile> csvFiles = await InstallationStatisticsService.GetInstallationTimelineCSVs(AppState.GetFilterSettings());

            string contentType = "application/zip";

            await iJSRuntime!.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", contentType, DataExportService.SaveZip(csvFiles));
        }

        private async Task installationTimelineChartDownloadImageButtonOnClick(MouseEventArgs args)
        {
            // The script receives the container id, the decoration id list, the theme flag and the
            // current filter settings, and the file name ends in _image.
            await iJSRuntime!.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                // Debounce: the counter is read, the throttle time waited out, and work goes on
                // only if no later change moved it; a resize is held back by this wait too. For
                // example, if two changes each bump the counter and come 300 ms apart with a 500
                // ms throttle time, the first handler wakes at 500 ms, finds a newer count and
                // stops, and the second one fetches at 800 ms.
                var filterChangeCount = AppState.FilterChangeCount;

                await Task.Delay(AppState.FilterThrottleTime);

                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // A browser size change keeps the records and only redraws at the new size; it
                    // does nothing while no records are loaded.
                    if (Property == "BrowserDimension")
                    {
                        if (installationTimelineRecords != null)
                            await iJSRuntime!.InvokeVoidAsync("GenerateInstallationTimelineChart", installationTimelineRecords, AppState.BrowserDimension);
                    }
                    else
                    {
                        // Clearing both fields before the re-render brings back the spinner, and
                        // the after-render pass then finds null records and leaves the script
                        // alone.
                        renderChart = false;

                        installationTimelineRecords = null;

                        await InvokeAsync(StateHasChanged);

                        var response = await InstallationStatisticsService.GetInstallationTimelineRecords(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChangeCount != AppState.FilterChangeCount)
                            return;
                        installationTimelineRecords = response;

                        // renderChart is set true for any result, an empty one included, where the
                        // script shows that there are no records; a null result keeps the spinner.
                        renderChart = installationTimelineRecords != null;

                        if (installationTimelineRecords != null)
                        {
                            // This render shows the container. The OnAfterRenderAsync pass after
                            // it takes the else branch, since renderChart is already true, and
                            // draws the chart.
                            await InvokeAsync(StateHasChanged);
                        }
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // The lambda fits the Task-returning handler to the event's Action type. Nothing waits
            // on it, so handlers from quick successive events overlap and FilterChangeCount
            // decides which one acts.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Removes the delegate stored in OnInitialized so the event stops calling this
            // component once Blazor disposes it.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
