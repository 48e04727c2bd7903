/*
 * Renders a card that shows either the tenure-type chart or the property-type chart, with a pair
 * of buttons to switch between them and links to download the visible chart as an image or as
 * zipped CSV data. AppState.ShowPropertyAndOwnershipTopButtons decides whether the buttons sit
 * above the chart or below it. The two button handlers set IsPropertyTypeChartHidden, swap the two
 * button class strings and reset fileName, isLightTheme and decorationIDs. The download handlers
 * then pass those same fields to JavaScript functions, together with visualisationID and the
 * current filter settings. The component subscribes to AppState.StateChanged when it initialises
 * and unsubscribes when it is disposed, re-rendering when another component raises a change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using BRANELOR.Dashboard.WebApp.Client.Services;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class PropertyAndOwnershipCharts : ComponentBase, IDisposable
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
        /// The class name of the selected view's button. The two button style properties are always
        /// set to one of these two names.
        /// </summary>
        private static string PropertyAndOwnershipChartsButtonActiveStyle = "property-and-ownership-charts-button-active";
        /// <summary>
        /// The class name of the button whose view is not shown.
        /// </summary>
        private static string PropertyAndOwnershipChartsButtonStandardStyle = "property-and-ownership-charts-button";

        /// <summary>
        /// True means the tenure chart is shown. This one flag picks the child chart component, the
        /// info text and the pair of download handlers, so all three always match.
        /// </summary>
        private bool IsPropertyTypeChartHidden { get; set; } = true;

        /// <summary>
        /// Passed to every image and PDF script call. Both button handlers set it back to false,
        /// and no code here sets it to true.
        /// </summary>
        private bool isLightTheme = false;

        /// <summary>
        /// Used as the stem of every download name, e.g.
        /// "BRANELOR_installation_tenure_type_chart_data.zip". It starts on the tenure type value
        /// because the tenure chart is shown first.
        /// </summary>
        private string fileName = "BRANELOR_installation_tenure_type_chart";
        /// <summary>
        /// The id of the outer div that wraps the title, the chart and the filter list. It is also
        /// passed to the image and PDF scripts, so the markup and the script calls must keep the
        /// same value.
        /// </summary>
        private string visualisationID = "property_and_ownership_chart_area";
        /// <summary>
        /// Ids for the title holder and for the empty filter-list holder. Both divs sit inside the
        /// visualisation div.
        /// </summary>
        private string titleID = "property_and_ownership_chart_area_title_holder";
        private string filterListID = "property_and_ownership_chart_area_filter_list_holder";
        /// <summary>
        /// Passed to the export scripts. Each view switch replaces it with a new empty list, and
        /// nothing here adds to it.
        /// </summary>
        private List<string> decorationIDs = new List<string>();

        /// <summary>
        /// Keeps the one delegate instance that is subscribed, so Dispose can remove the same
        /// instance. A new lambda there would not match it and would remove nothing.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Starts as active because IsPropertyTypeChartHidden starts true, so the tenure view is
        /// shown first.
        /// </summary>
        public string TenureTypeButtonStyle { get; set; } = PropertyAndOwnershipChartsButtonActiveStyle;
        public string PropertyTypeButtonStyle { get; set; } = PropertyAndOwnershipChartsButtonStandardStyle;

        /// <summary>
        /// Builds the render tree by hand. Each sequence number must stay fixed for its position so
        /// Blazor's diff can match frames between renders. Mirrored branches therefore use separate
        /// numbers: 34 and 35 for the charts, 71 and 72 for the info text, and 85–93 and 94–102 for
        /// the download links.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Col>(0);
            // 24 is the full width of the AntDesign 24-column grid.
            builder.AddAttribute(1, "Span", (OneOf.OneOf<string, int>)24);
            builder.AddAttribute(2, "Class", "installation-statistics-column");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(colBuilder =>
            {
                colBuilder.OpenComponent<AntDesign.Card>(4);
                colBuilder.AddAttribute(5, "Bordered", false);
                colBuilder.AddAttribute(6, "Class", "installation-statistics-card");
                colBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    // This div closes after the filter-list holder. The bottom button group and
                    // the download row sit outside it.
                    cardBuilder.OpenElement(8, "div");
                    cardBuilder.AddAttribute(9, "id", visualisationID);

                    cardBuilder.OpenElement(10, "div");
                    cardBuilder.AddAttribute(11, "id", titleID);
                    cardBuilder.OpenElement(12, "div");
                    cardBuilder.AddAttribute(13, "class", "property-and-ownership-charts-title");
                    cardBuilder.AddMarkupContent(14, "<div class=\"property-and-ownership-title-text\"><h4>Property & Ownership</h4></div>");
                    // Exactly one button pair is rendered. This branch draws it above the chart
                    // when the flag is true, and the negated check further down draws it below the
                    // chart otherwise.
                    if (AppState.ShowPropertyAndOwnershipTopButtons)
                    {
                        cardBuilder.OpenElement(15, "div");
                        cardBuilder.AddAttribute(16, "class", "property-and-ownership-button-wrapper");
                        cardBuilder.OpenElement(17, "div");
                        cardBuilder.AddAttribute(18, "class", "property-and-ownership-charts-button-group");
                        cardBuilder.OpenElement(19, "ul");

                        cardBuilder.OpenElement(20, "li");
                        cardBuilder.OpenComponent<AntDesign.Button>(21);
                        cardBuilder.AddAttribute(22, "Class", TenureTypeButtonStyle);
                        // Creating the callback with this component as receiver makes Blazor
                        // re-render this component once the handler completes. The button handlers
                        // never call StateHasChanged, so they rely on this for the switch to
                        // appear.
                        cardBuilder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTenureTypeButtonClicked));
                        cardBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(25, "Tenure Type")));
                        cardBuilder.CloseComponent();
                        cardBuilder.CloseElement();
                        cardBuilder.AddMarkupContent(26, "\n");
                        cardBuilder.OpenElement(27, "li");
                        cardBuilder.OpenComponent<AntDesign.Button>(28);
                        cardBuilder.AddAttribute(29, "Class", PropertyTypeButtonStyle);
                        cardBuilder.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPropertyTypeButtonClicked));
                        cardBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(32, "Property Type")));
                        cardBuilder.CloseComponent();
                        cardBuilder.CloseElement();

                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                    }
                    // These two closes end the title-class div and the title holder, whichever way
                    // the flag went.
                    cardBuilder.CloseElement();
                    cardBuilder.CloseElement();

                    cardBuilder.AddMarkupContent(33, "\n<br>");
                    // The two branches use different component types, so on a switch Blazor
                    // disposes the old chart component and creates a new one. The new component
                    // then loads its records on its own first render.
                    if (IsPropertyTypeChartHidden)
                    {
                        cardBuilder.OpenComponent<TenureTypeCharts>(34);
                        cardBuilder.CloseComponent();
                    }
                    else
                    {
                        cardBuilder.OpenComponent<PropertyTypeCharts>(35);
                        cardBuilder.CloseComponent();
                    }
                    cardBuilder.OpenElement(36, "div");
                    cardBuilder.AddAttribute(37, "id", filterListID);
                    cardBuilder.CloseElement();
                    cardBuilder.CloseElement();

                    if (!AppState.ShowPropertyAndOwnershipTopButtons)
                    {
                        cardBuilder.OpenElement(38, "div");
                        cardBuilder.AddAttribute(39, "class", "property-and-ownership-button-wrapper property-and-ownership-button-wrapper-bottom");
                        cardBuilder.OpenElement(40, "div");
                        cardBuilder.AddAttribute(41, "class", "property-and-ownership-charts-button-group property-and-ownership-charts-bottom-button-group");
                        cardBuilder.OpenElement(42, "ul");

                        cardBuilder.OpenElement(43, "li");
                        cardBuilder.OpenComponent<AntDesign.Button>(44);
                        // The bottom buttons reuse the same active or standard class and add one
                        // extra bottom-button class.
                        cardBuilder.AddAttribute(45, "Class", TenureTypeButtonStyle + " property-and-ownership-charts-bottom-button");
                        cardBuilder.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTenureTypeButtonClicked));
                        cardBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(48, "Tenure Type")));
                        cardBuilder.CloseComponent();
                        cardBuilder.CloseElement();
                        cardBuilder.AddMarkupContent(49, "\n");
                        cardBuilder.OpenElement(50, "li");
                        cardBuilder.OpenComponent<AntDesign.Button>(51);
                        cardBuilder.AddAttribute(52, "Class", PropertyTypeButtonStyle + " property-and-ownership-charts-bottom-button");
                        cardBuilder.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPropertyTypeButtonClicked));
                        cardBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(55, "Property Type")));
                        cardBuilder.CloseComponent();
                        cardBuilder.CloseElement();

                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                        cardBuilder.CloseElement();
                    }

                    cardBuilder.AddMarkupContent(56, "<br>\n");
                    cardBuilder.OpenComponent<AntDesign.Row>(57);
                    cardBuilder.AddAttribute(58, "Class", "download-interaction-buttons");
                    cardBuilder.AddAttribute(59, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<AntDesign.Col>(60);
                        // The two 12-span columns split the row in half: info on the left,
                        // download on the right.
                        rowBuilder.AddAttribute(61, "Span", (OneOf.OneOf<string, int>)12);
                        rowBuilder.AddAttribute(62, "ChildContent", (RenderFragment)(infoBuilder =>
                        {
                            infoBuilder.OpenElement(63, "div");
                            infoBuilder.AddAttribute(64, "class", "popover-dark popover-information-dark");
                            infoBuilder.OpenComponent<AntDesign.Button>(65);
                            infoBuilder.AddAttribute(66, "Class", "information-button-dark");
                            infoBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(68, "<h1>i</h1>")));
                            infoBuilder.CloseComponent();
                            infoBuilder.AddMarkupContent(69, "\n");
                            infoBuilder.OpenElement(70, "ul");
                            if (IsPropertyTypeChartHidden)
                            {
                                infoBuilder.AddMarkupContent(71, "<li>\n Together with MID data, official external data has been used to provide an estimated distribution of installations between property and ownership types. The proportion of installations in the number of property/ownership types is equal to the percentage value. Definitions of the categories can be found in the glossary.\n </li>");
                            }
                            else
                            {
                                infoBuilder.AddMarkupContent(72, "<li>\n Together with MID data, official external data has been used to provide an estimated distribution of installations between property and ownership types. The proportion of installations in the number of property/ownership types is equal to the percentage value. Definitions of the categories can be found in the glossary.\n </li>");
                            }
                            infoBuilder.CloseElement();
                            infoBuilder.CloseElement();
                        }));
                        rowBuilder.CloseComponent();
                        rowBuilder.AddMarkupContent(73, "\n");
                        rowBuilder.OpenComponent<AntDesign.Col>(74);
                        rowBuilder.AddAttribute(75, "Span", (OneOf.OneOf<string, int>)12);
                        rowBuilder.AddAttribute(76, "ChildContent", (RenderFragment)(downloadBuilder =>
                        {
                            downloadBuilder.OpenElement(77, "div");
                            downloadBuilder.AddAttribute(78, "class", "popover-dark popover-download-dark");
                            downloadBuilder.OpenComponent<AntDesign.Button>(79);
                            downloadBuilder.AddAttribute(80, "Class", "download-button-dark");
                            downloadBuilder.AddAttribute(81, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(82, "<img width=\"30\" src=\"images/download-icon.png\">")));
                            downloadBuilder.CloseComponent();
                            downloadBuilder.AddMarkupContent(83, "\n");
                            downloadBuilder.OpenElement(84, "ul");
                            // The same flag as the chart choice, so the links always call the
                            // handlers of the chart that is visible.
                            if (IsPropertyTypeChartHidden)
                            {
                                downloadBuilder.OpenElement(85, "li");
                                downloadBuilder.OpenElement(86, "a");
                                // A plain anchor with an EventCallback on "onclick". Blazor binds
                                // the click to the handler, and the anchor has no href.
                                downloadBuilder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installationTenureTypeChartDownloadImageButtonOnClick));
                                downloadBuilder.AddContent(88, "Download Image");
                                downloadBuilder.CloseElement();
                                downloadBuilder.CloseElement();
                                downloadBuilder.AddMarkupContent(89, "\n");
                                downloadBuilder.OpenElement(90, "li");
                                downloadBuilder.OpenElement(91, "a");
                                downloadBuilder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installationTenureTypeChartDownloadCSVButtonOnClick));
                                downloadBuilder.AddContent(93, "Download Data");
                                downloadBuilder.CloseElement();
                                downloadBuilder.CloseElement();
                            }
                            else
                            {
                                downloadBuilder.OpenElement(94, "li");
                                downloadBuilder.OpenElement(95, "a");
                                downloadBuilder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installationPropertyTypeChartDownloadImageButtonOnClick));
                                downloadBuilder.AddContent(97, "Download Image");
                                downloadBuilder.CloseElement();
                                downloadBuilder.CloseElement();
                                downloadBuilder.AddMarkupContent(98, "\n");
                                downloadBuilder.OpenElement(99, "li");
                                downloadBuilder.OpenElement(100, "a");
                                downloadBuilder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installationPropertyTypeChartDownloadCSVButtonOnClick));
                                downloadBuilder.AddContent(102, "Download Data");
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
                colBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Switches to the tenure view. The download names now start from the tenure stem, so
        /// Download Image yields "BRANELOR_installation_tenure_type_chart_image". It awaits only a
        /// completed task, and the re-render comes from the EventCallback.
        /// </summary>
        public async Task OnTenureTypeButtonClicked()
        {
            IsPropertyTypeChartHidden = true;
            PropertyTypeButtonStyle = PropertyAndOwnershipChartsButtonStandardStyle;
            TenureTypeButtonStyle = PropertyAndOwnershipChartsButtonActiveStyle;
            fileName = "BRANELOR_installation_tenure_type_chart";
            isLightTheme = false;
            decorationIDs = new List<string>();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Switches to the property view. Download Data then asks the script to save
        /// "BRANELOR_installation_property_type_chart_data.zip".
        /// </summary>
        public async Task OnPropertyTypeButtonClicked()
        {
            IsPropertyTypeChartHidden = false;
            TenureTypeButtonStyle = PropertyAndOwnershipChartsButtonStandardStyle;
            PropertyTypeButtonStyle = PropertyAndOwnershipChartsButtonActiveStyle;
            fileName = "BRANELOR_installation_property_type_chart";
            isLightTheme = false;
            decorationIDs = new List<string>();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Asks the DownloadPDFFile script for a PDF of the visualisation area, named fileName plus
        /// "_pdf".
        /// </summary>
        private async Task installationPropertyTypeChartDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }

        /// <summary>
        /// Fetches the property-type CSVs for the current filters, zips them with
        /// DataExportService.SaveZip, and hands the result to the DownloadCSVFile script as
        /// application/zip. If the service call throws, no script call is made.
        /// </summary>
        private async Task installationPropertyTypeChartDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            var csvFiles = await InstallationStatisticsService.GetInstallationPropertyTypeCountCSVs(AppState.GetFilterSettings());
            var contentType = "application/zip";
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", contentType, DataExportService.SaveZip(csvFiles));
        }

        /// <summary>
        /// Asks the ConvertVisualisation script to export the area as an image. It passes the
        /// current filter settings along with the name, area id, decorations and theme.
        /// </summary>
        private async Task installationPropertyTypeChartDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// The tenure counterpart of the property PDF handler, with the same arguments.
        /// </summary>
        private async Task installationTenureTypeChartDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }

        /// <summary>
        /// Same flow as the property CSV download, but it fetches tenure-type CSVs.
        /// </summary>
        private async Task installationTenureTypeChartDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            var csvFiles = await InstallationStatisticsService.GetInstallationTenureTypeCountCSVs(AppState.GetFilterSettings());
            var contentType = "application/zip";
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", contentType, DataExportService.SaveZip(csvFiles));
        }

        /// <summary>
        /// Same call as the property image handler. Only the fileName set by the active view
        /// differs.
        /// </summary>
        private async Task installationTenureTypeChartDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Ignores changes raised by this component itself, and ignores the property name.
        /// InvokeAsync runs the re-render on the renderer's context, because the event can be
        /// raised from outside it.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Wraps the async handler in an Action so it can be attached to the StateChanged event.
        /// </summary>
        protected override void OnInitialized()
        {
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        /// <summary>
        /// Removes the subscription, so the event no longer refers to this component and cannot ask
        /// it to re-render after disposal.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
