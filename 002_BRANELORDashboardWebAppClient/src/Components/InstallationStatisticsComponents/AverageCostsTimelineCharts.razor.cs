/*
 * Builds the installation cost card. The card has a title, two buttons that switch between the
 * average installation cost chart and the average cost per kW chart, the chosen chart component,
 * an information note and a download menu. The buttons appear in the title bar or below the chart,
 * depending on AppState.ShowAverageCostsTopButtons. A click flips
 * IsAverageInstallationCostChartHidden and swaps the two button CSS classes. The flag then decides
 * which chart component, note and download handlers the next render uses. Downloads call JS
 * functions with fileName, the visualisation element id, the decoration ids and the theme flag.
 * The data download builds a zip of CSVs fetched for the current filters. The component re-renders
 * whenever another component raises AppState.StateChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class AverageCostsTimelineCharts : ComponentBase, IDisposable
    {
        [Inject] private IInstallationStatisticsService InstallationStatisticsService { get; set; }
        [Inject] private IDataExportService DataExportService { get; set; }
        [Inject] private IJSRuntime iJSRuntime { get; set; }
        [Inject] private AppState AppState { get; set; }

        /// <summary>
        /// Base name for downloads. The suffixes "_data.zip", "_image" and "_pdf" are appended to
        /// it. Both toggle buttons set it back to the same value, so it is the same for both
        /// charts.
        /// </summary>
        string fileName = "BRANELOR_average_cost_charts";
        /// <summary>
        /// These two class names are swapped between AverageInstallationCostButtonStyle and
        /// AverageCostPerKWButtonStyle, so exactly one button carries the active class after each
        /// click.
        /// </summary>
        private static string AverageCostsChartsButtonActiveStyle = "average-costs-charts-button-active";
        private static string AverageCostsChartsButtonStandardStyle = "average-costs-charts-button";

        /// <summary>
        /// Id of the div that wraps the title, the chart component and the filter-list div. It is
        /// passed as the element id to the image and PDF JS calls.
        /// </summary>
        string visualisationID = "average_costs_chart_area";
        string titleID = "average_costs_chart_area_title_holder";
        string filterListID = "average_costs_chart_area_filter_list_holder";
        /// <summary>
        /// Passed to the export JS calls. Both toggle buttons reset it to an empty list.
        /// </summary>
        List<string> decorationIDs = new List<string>();
        /// <summary>
        /// Sent to the export JS calls. It is false by default and both toggle handlers set it to
        /// false.
        /// </summary>
        private bool isLightTheme;
        private Action<ComponentBase, string> stateChangedHandler;
        /// <summary>
        /// The initial classes mark the installation cost button as active. This matches
        /// IsAverageInstallationCostChartHidden starting false.
        /// </summary>
        public string AverageInstallationCostButtonStyle { get; set; } = AverageCostsChartsButtonActiveStyle;
        public string AverageCostPerKWButtonStyle { get; set; } = AverageCostsChartsButtonStandardStyle;

        /// <summary>
        /// False selects AverageInstallationCostsChart and its download handlers; true selects
        /// AverageCostPerKWChart and the per-kW handlers. The flag also picks between the two
        /// information note blocks.
        /// </summary>
        private bool IsAverageInstallationCostChartHidden { get; set; }

        /// <summary>
        /// Layout: a full-width column holding a card. Inside the card is the visualisation div
        /// (title bar, chart, filter-list div), then the optional bottom buttons, then a row of two
        /// half-width columns for the information and download popovers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Col>(0);
            builder.AddAttribute(1, "Span", OneOf<string, int>.FromT1(24));
            builder.AddAttribute(2, "Class", "installation-statistics-column");
            builder.AddAttribute(3, "ChildContent", new RenderFragment(columnBuilder =>
            {
                columnBuilder.OpenComponent<AntDesign.Card>(4);
                columnBuilder.AddAttribute(5, "Bordered", false);
                columnBuilder.AddAttribute(6, "Class", "installation-statistics-card");
                columnBuilder.AddAttribute(7, "ChildContent", new RenderFragment(cardBuilder =>
                {
                    cardBuilder.OpenElement(8, "div");
                    cardBuilder.AddAttribute(9, "id", visualisationID);
                    cardBuilder.OpenElement(10, "div");
                    cardBuilder.AddAttribute(11, "id", titleID);
                    cardBuilder.OpenElement(12, "div");
                    cardBuilder.AddAttribute(13, "class", "average-costs-title");
                    cardBuilder.AddMarkupContent(14, "<div class=\"average-costs-title-text\"><h4>Installation Cost</h4></div>");

                    // Top placement puts the buttons inside the title div. The block at the
                    // !ShowAverageCostsTopButtons check renders them below the chart instead, so
                    // each render has exactly one pair.
                    if (AppState.ShowAverageCostsTopButtons)
                    {
                        cardBuilder.OpenElement(15, "div");
                        cardBuilder.AddAttribute(16, "class", "average-costs-button-wrapper");
                        cardBuilder.OpenElement(17, "div");
                        cardBuilder.AddAttribute(18, "class", "average-costs-charts-button-group");
                        cardBuilder.OpenElement(19, "ul");
                        cardBuilder.OpenElement(20, "li");
                        cardBuilder.OpenComponent<AntDesign.Button>(21);
                        cardBuilder.AddAttribute(22, "Class", AverageInstallationCostButtonStyle);
                        cardBuilder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAverageInstallationCostButtonClicked));
                        cardBuilder.AddAttribute(24, "ChildContent", new RenderFragment(buttonBuilder =>
                        {
                            buttonBuilder.AddContent(25, "Average Installation Cost");
                        }));
                        cardBuilder.CloseComponent();
                        cardBuilder.CloseElement();
                        cardBuilder.AddMarkupContent(26, "\r\n                                    ");
                        cardBuilder.OpenElement(27, "li");
                        cardBuilder.OpenComponent<AntDesign.Button>(28);
                        cardBuilder.AddAttribute(29, "Class", AverageCostPerKWButtonStyle);
                        cardBuilder.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAverageCostPerKWButtonClicked));
                        cardBuilder.AddAttribute(31, "ChildContent", new RenderFragment(buttonBuilder =>
                        {
                            buttonBuilder.AddContent(32, "Average Cost Per kW");
                        }));
                        cardBuilder.CloseComponent();
                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                    }

                    // These two closes end the title-bar div and the titleID div. They run whether
                    // or not the top buttons were rendered.
                    cardBuilder.CloseElement();
                    cardBuilder.CloseElement();
                    cardBuilder.AddMarkupContent(33, "\r\n            <br>");

                    // The two branches render different component types, so switching charts
                    // removes one child and creates the other. Blazor disposes the removed child,
                    // which unsubscribes it from AppState. The new child runs its own
                    // initialisation and fetch.
                    if (IsAverageInstallationCostChartHidden)
                    {
                        cardBuilder.OpenComponent<AverageCostPerKWChart>(34);
                        cardBuilder.CloseComponent();
                    }
                    else
                    {
                        cardBuilder.OpenComponent<AverageInstallationCostsChart>(35);
                        cardBuilder.CloseComponent();
                    }

                    // Rendered empty here but kept inside the visualisation div, so it is part of
                    // the element that the image export receives.
                    cardBuilder.OpenElement(36, "div");
                    cardBuilder.AddAttribute(37, "id", filterListID);
                    cardBuilder.CloseElement();
                    // Closes the visualisation div. Anything rendered after this line is outside
                    // the element id passed to the export calls.
                    cardBuilder.CloseElement();

                    if (!AppState.ShowAverageCostsTopButtons)
                    {
                        cardBuilder.AddMarkupContent(38, "<br>\r\n        <br>\r\n        ");
                        cardBuilder.OpenElement(39, "div");
                        cardBuilder.AddAttribute(40, "class", "average-costs-button-wrapper average-costs-button-wrapper-bottom");
                        cardBuilder.OpenElement(41, "div");
                        cardBuilder.AddAttribute(42, "class", "average-costs-charts-button-group average-costs-charts-bottom-button-group");
                        cardBuilder.OpenElement(43, "ul");
                        cardBuilder.OpenElement(44, "li");
                        cardBuilder.OpenComponent<AntDesign.Button>(45);
                        // Same handlers and state classes as the top buttons, plus an extra class
                        // for the bottom placement.
                        cardBuilder.AddAttribute(46, "Class", AverageInstallationCostButtonStyle + " average-costs-charts-bottom-button");
                        cardBuilder.AddAttribute(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAverageInstallationCostButtonClicked));
                        cardBuilder.AddAttribute(48, "ChildContent", new RenderFragment(buttonBuilder =>
                        {
                            buttonBuilder.AddContent(49, "Average Installation Cost");
                        }));
                        cardBuilder.CloseComponent();
                        cardBuilder.CloseElement();
                        cardBuilder.AddMarkupContent(50, "\r\n                    ");
                        cardBuilder.OpenElement(51, "li");
                        cardBuilder.OpenComponent<AntDesign.Button>(52);
                        cardBuilder.AddAttribute(53, "Class", AverageCostPerKWButtonStyle + " average-costs-charts-bottom-button");
                        cardBuilder.AddAttribute(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAverageCostPerKWButtonClicked));
                        cardBuilder.AddAttribute(55, "ChildContent", new RenderFragment(buttonBuilder =>
                        {
                            buttonBuilder.AddContent(56, "Average Cost Per kW");
                        }));
                        cardBuilder.CloseComponent();
                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                    }

                    cardBuilder.AddMarkupContent(57, "<br>\r\n        <br>\r\n        ");
                    cardBuilder.OpenComponent<AntDesign.Row>(58);
                    cardBuilder.AddAttribute(59, "Class", "download-interaction-buttons");
                    cardBuilder.AddAttribute(60, "ChildContent", new RenderFragment(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<AntDesign.Col>(61);
                        rowBuilder.AddAttribute(62, "Span", OneOf<string, int>.FromT1(12));
                        rowBuilder.AddAttribute(63, "ChildContent", new RenderFragment(infoBuilder =>
                        {
                            infoBuilder.OpenElement(64, "div");
                            infoBuilder.AddAttribute(65, "class", "popover-dark popover-information-dark");
                            infoBuilder.OpenComponent<AntDesign.Button>(66);
                            infoBuilder.AddAttribute(67, "Class", "information-button-dark");
                            infoBuilder.AddAttribute(68, "ChildContent", new RenderFragment(buttonBuilder =>
                            {
                                buttonBuilder.AddMarkupContent(69, "<h1>i</h1>");
                            }));
                            infoBuilder.CloseComponent();
                            infoBuilder.AddMarkupContent(70, "\r\n                    ");
                            infoBuilder.OpenElement(71, "ul");

                            // The two branches carry the same note text and differ only in
                            // whitespace inside the markup, so a change to the note has to be made
                            // in both.
                            if (IsAverageInstallationCostChartHidden)
                            {
                                infoBuilder.AddMarkupContent(72, "<li>\r\n                            Only average installation cost data from 2019 onwards is highlighted on the BRANELOR Data Dashboard due to poor validity of MID cost data prior to 2019. Average installation cost per kW has been calculated using MID total installed capacity data (kW). Any installation cost data ≤ £1000 and ≥ £100,000 plus the remaining top and bottom 5% of the data have been excluded. Any installations without a total installed capacity (kW) listed have also been excluded.  \r\n                            </li>");
                            }
                            else
                            {
                                infoBuilder.AddMarkupContent(73, "<li>\r\n                                Only average installation cost data from 2019 onwards is highlighted on the BRANELOR Data Dashboard due to poor validity of MID cost data prior to 2019. Average installation cost per kW has been calculated using MID total installed capacity data (kW). Any installation cost data ≤ £1000 and ≥ £100,000 plus the remaining top and bottom 5% of the data have been excluded. Any installations without a total installed capacity (kW) listed have also been excluded.\r\n                            </li>");
                            }

                            infoBuilder.CloseElement();
                            infoBuilder.CloseElement();
                        }));
                        rowBuilder.CloseComponent();
                        rowBuilder.AddMarkupContent(74, "\r\n            ");
                        rowBuilder.OpenComponent<AntDesign.Col>(75);
                        rowBuilder.AddAttribute(76, "Span", OneOf<string, int>.FromT1(12));
                        rowBuilder.AddAttribute(77, "ChildContent", new RenderFragment(downloadBuilder =>
                        {
                            downloadBuilder.OpenElement(78, "div");
                            downloadBuilder.AddAttribute(79, "class", "popover-dark popover-download-dark");
                            downloadBuilder.OpenComponent<AntDesign.Button>(80);
                            downloadBuilder.AddAttribute(81, "Class", "download-button-dark");
                            downloadBuilder.AddAttribute(82, "ChildContent", new RenderFragment(buttonBuilder =>
                            {
                                buttonBuilder.AddMarkupContent(83, "<img width=\"30\" src=\"images/download-icon.png\">");
                            }));
                            downloadBuilder.CloseComponent();
                            downloadBuilder.AddMarkupContent(84, "\r\n                    ");
                            downloadBuilder.OpenElement(85, "ul");

                            // Each chart gets its own handler pair. Both pairs call the same image
                            // export and the same shared CSV zip download with the same arguments.
                            if (IsAverageInstallationCostChartHidden)
                            {
                                downloadBuilder.OpenElement(86, "li");
                                downloadBuilder.OpenElement(87, "a");
                                downloadBuilder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, averageCostPerKWChartDownloadImageButtonOnClick));
                                downloadBuilder.AddContent(89, "Download Image");
                                downloadBuilder.CloseElement();
                                downloadBuilder.CloseElement();
                                downloadBuilder.AddMarkupContent(90, "\r\n                            ");
                                downloadBuilder.OpenElement(91, "li");
                                downloadBuilder.OpenElement(92, "a");
                                downloadBuilder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, averageCostPerKWChartDownloadCSVButtonOnClick));
                                downloadBuilder.AddContent(94, "Download Data");
                                downloadBuilder.CloseElement();
                                downloadBuilder.CloseElement();
                            }
                            else
                            {
                                downloadBuilder.OpenElement(95, "li");
                                downloadBuilder.OpenElement(96, "a");
                                downloadBuilder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, averageInstallationCostChartDownloadImageButtonOnClick));
                                downloadBuilder.AddContent(98, "Download Image");
                                downloadBuilder.CloseElement();
                                downloadBuilder.CloseElement();
                                downloadBuilder.AddMarkupContent(99, "\r\n                            ");
                                downloadBuilder.OpenElement(100, "li");
                                downloadBuilder.OpenElement(101, "a");
                                downloadBuilder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, averageInstallationCostChartDownloadCSVButtonOnClick));
                                downloadBuilder.AddContent(103, "Download Data");
                                downloadBuilder.CloseElement();
                                downloadBuilder.CloseElement();
                            }

                            downloadBuilder.CloseElement();
                            downloadBuilder.CloseElement();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Called through an EventCallback created with this component as receiver, so Blazor
        /// re-renders it after the handler finishes. That re-render swaps the chart component and
        /// the button classes.
        /// </summary>
        public async Task OnAverageInstallationCostButtonClicked()
        {
            IsAverageInstallationCostChartHidden = false;
            AverageCostPerKWButtonStyle = AverageCostsChartsButtonStandardStyle;
            AverageInstallationCostButtonStyle = AverageCostsChartsButtonActiveStyle;
            fileName = "BRANELOR_average_cost_charts";
            isLightTheme = false;
            decorationIDs = new List<string> { };

            await Task.CompletedTask;
        }

        /// <summary>
        /// Mirror of the installation cost handler. Setting the flag to true selects
        /// AverageCostPerKWChart on the next render.
        /// </summary>
        public async Task OnAverageCostPerKWButtonClicked()
        {
            IsAverageInstallationCostChartHidden = true;
            AverageInstallationCostButtonStyle = AverageCostsChartsButtonStandardStyle;
            AverageCostPerKWButtonStyle = AverageCostsChartsButtonActiveStyle;
            fileName = "BRANELOR_average_cost_charts";
            isLightTheme = false;
            decorationIDs = new List<string> { };

            await Task.CompletedTask;
        }

        /// <summary>
        /// Fetches the CSVs for the current filters on every click, then passes the zip built by
        /// SaveZip to JS with a .zip name. For example, with the default fileName this gives
        /// "BRANELOR_average_cost_charts_data.zip".
        /// </summary>
        private async Task averageCostChartDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            // The CSVs are fetched with the filter settings current at the moment of the click,
            // not the ones used when the chart was drawn. DataExportService.SaveZip turns them
            // into the zip content that is passed to DownloadCSVFile.
            List<CSVFile> csvFiles = await InstallationStatisticsService.GetAverageCostTimelineCSVs(AppState.GetFilterSettings());

            string fileType = "application/zip";

            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", fileType, DataExportService.SaveZip(csvFiles));
        }

        private async Task averageCostPerKWChartDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", (fileName + "_pdf"), visualisationID, decorationIDs, isLightTheme);
        }

        /// <summary>
        /// Both charts download the same CSV set through averageCostChartDownloadCSVButtonOnClick.
        /// </summary>
        private async Task averageCostPerKWChartDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            await averageCostChartDownloadCSVButtonOnClick(args);
        }

        /// <summary>
        /// With the default fileName, the export name is "BRANELOR_average_cost_charts_image". The
        /// current filter settings are passed along with the visualisation id.
        /// </summary>
        private async Task averageCostPerKWChartDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", (fileName + "_image"), visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        private async Task averageInstallationCostChartDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", (fileName + "_pdf"), visualisationID, decorationIDs, isLightTheme);
        }

        private async Task averageInstallationCostChartDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            await averageCostChartDownloadCSVButtonOnClick(args);
        }

        /// <summary>
        /// Identical to the per-kW image handler, because both charts sit inside the same
        /// visualisation div.
        /// </summary>
        private async Task averageInstallationCostChartDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", (fileName + "_image"), visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Re-renders on any property change raised by another component; for example, a change to
        /// ShowAverageCostsTopButtons moves the buttons. InvokeAsync puts the re-render on the
        /// renderer's dispatcher.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                await InvokeAsync(() => StateHasChanged());
            }
        }

        protected override void OnInitialized()
        {
            // Stored so Dispose can remove this exact delegate instance.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Unsubscribes so AppState no longer calls back into this component after it is
            // removed.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
