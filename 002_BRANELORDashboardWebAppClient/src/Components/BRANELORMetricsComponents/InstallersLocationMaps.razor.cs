/*
 * Renders a full-width card that switches between two contractor maps: the distribution map and
 * the installation areas map. The information text and the download links under the map follow
 * whichever map is shown. A single flag, IsDistributionOfBRANELORCertifiedContractorsMapHidden,
 * drives everything. The two toggle handlers set it together with the button styles and export
 * file name, and the render methods read it to choose the child map, the text and the download
 * callbacks. Image export calls the JavaScript function ConvertVisualisation. Data export fetches
 * CSV files from the metrics service, zips them through DataExportService and hands the result to
 * DownloadCSVFile. The component subscribes to AppState.StateChanged on initialisation and
 * unsubscribes on disposal.
 */
using AntDesign;
using AntDesign.TableModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using BRANELOR.Dashboard.WebApp.Shared;
using BRANELOR.Dashboard.WebApp.Client.Services;

namespace BRANELOR.Dashboard.WebApp.Client.Components.BRANELORMetricsComponents
{
    public class InstallersLocationMaps : ComponentBase, IDisposable
    {
        [Inject]
        private IMCSMetricsService BRANELORMetricsService { get; set; }
        [Inject]
        private IDataExportService DataExportService { get; set; }
        [Inject]
        private IJSRuntime iJSRuntime { get; set; }
        [Inject]
        private AppState AppState { get; set; }


        /// <summary>
        /// Base name for both export files; the toggle handlers reassign it, so downloads are named
        /// after the map currently selected.
        /// </summary>
        string fileName = "BRANELOR_installers_distribution_map";
        /// <summary>
        /// Id of the outer div built in RenderCardContent. That div wraps the title, switch
        /// buttons, map and filter-list holder, but not the download row, and it is the element id
        /// passed to ConvertVisualisation.
        /// </summary>
        string visualisationID = "installers_map_area";
        string titleID = "installers_map_area_title_holder";
        string filterListID = "installers_map_area_filter_list_holder";
        bool isLightTheme = true;
        /// <summary>
        /// Element ids passed to ConvertVisualisation with every image export; both toggle handlers
        /// reset it to these same four entries.
        /// </summary>
        List<string> decorationIDs = new List<string>()
        {
            "zoom-in-btn",
            "zoom-out-btn",
            "zoom-in-btn-symbol",
            "zoom-out-btn-symbol"
        };
        string mapTitle = "Location";
        string mainTitle = "Distribution of BRANELOR Certified Contractors";
        

        private static string InstallersLocationMapsButtonActiveStyle = "installers-map-button-active";
        private static string InstallersLocationMapsButtonStandardStyle = "installers-map-button";
        /// <summary>
        /// Defaults to false, so the distribution map is shown first; true selects the installation
        /// areas map, its information text and its download handlers.
        /// </summary>
        private bool IsDistributionOfBRANELORCertifiedContractorsMapHidden { get; set; }
        /// <summary>
        /// Initial styles mark the distribution button as active, matching the flag's default of
        /// false.
        /// </summary>
        public string DistributionOfBRANELORCertifiedContractorsButtonStyle { get; set; } = InstallersLocationMapsButtonActiveStyle;
        public string BRANELORCertifiedContractorsInstallationAreasButtonStyle { get; set; } = InstallersLocationMapsButtonStandardStyle;

        /// <summary>
        /// Kept in a field so Dispose can remove the exact delegate instance that was added; a new
        /// lambda there would not match and would stay subscribed.
        /// </summary>
        private Action<ComponentBase, string> appStateChangedHandler;

        /// <summary>
        /// Inserted through AddMarkupContent, so the li tags are rendered as HTML rather than
        /// encoded text.
        /// </summary>
        private const string InstallAreasInformationText = "<li>\r\n                                    The map shows the number of BRANELOR certified contractors who have actively performed installations within the timeframe you have selected. The filter for “Installation Type” will not affect this map.\r\n                                </li>";
        private const string DistributionInformationText = "<li>\r\n                                    The map shows the number of BRANELOR contractors who are currently certified within the timeframe you have selected. The filter for “Installation Type” will not affect this map.\r\n                                </li>";

        /// <summary>
        /// Wraps the card in a Col with Span 24, the full width of Ant Design's 24-column grid; the
        /// card's body is built by RenderCardContent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Col>(0);
            builder.AddAttribute(1, "Span", (OneOf.OneOf<string, int>)24);
            builder.AddAttribute(2, "Class", "branelor-metrics-column");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<Card>(4);
                columnBuilder.AddAttribute(5, "Bordered", false);
                columnBuilder.AddAttribute(6, "Class", "branelor-metrics-card");
                columnBuilder.AddAttribute(7, "ChildContent", (RenderFragment)RenderCardContent);
                columnBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers run in source order within this builder. The two map branches use
        /// different numbers (21 and 22), so switching maps makes the differ drop one child
        /// component and create the other instead of reusing it.
        /// </summary>
        private void RenderCardContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", visualisationID);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", titleID);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "installers-map-title");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "installers-map-title-text");
            builder.OpenElement(8, "h1");
            builder.AddAttribute(9, "style", "color:#000000; font-size: 20px; font-weight:400;");
            builder.AddContent(10, mainTitle);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "installers-map-button-wrapper");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "installers-map-button-group");
            builder.OpenElement(16, "ul");
            // MapSwitchButton returns a RenderFragment, and AddContent renders it in place with
            // its own sequence numbering.
            builder.AddContent(17, MapSwitchButton(DistributionOfBRANELORCertifiedContractorsButtonStyle, OnDistributionOfBRANELORCertifiedContractorsButtonClicked, "Location"));
            builder.AddMarkupContent(18, "\r\n");
            builder.AddContent(19, MapSwitchButton(BRANELORCertifiedContractorsInstallationAreasButtonStyle, OnBRANELORCertifiedContractorsInstallationAreasButtonClicked, "Installation Areas"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(20, "\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
            // The flag picks which map component is mounted; only one exists at a time.
            if (IsDistributionOfBRANELORCertifiedContractorsMapHidden)
            {
                builder.OpenComponent<InstallersInstallAreasMap>(21);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<InstallersDistributionMap>(22);
                builder.CloseComponent();
            }

            // Opened before the outer div closes, so this holder is inside the region captured by
            // image export.
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "id", filterListID);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(25, "\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
            // Narrow windows get extra spacing and a different download row class. For example,
            // width 1340 adds the four extra breaks but keeps the standard class, while 1280 gets
            // both the breaks and the small-window class.
            if (AppState.BrowserDimension.Width <= 1380)
            {
                builder.AddMarkupContent(26, "<br>\r\n<br>\r\n<br>\r\n<br>");
            }

            if (AppState.BrowserDimension.Width <= 1300)
            {
                builder.AddContent(27, DownloadRow("download-interaction-buttons map-download-buttons-small-window"));
            }
            else
            {
                builder.AddContent(28, DownloadRow("download-interaction-buttons map-download-buttons"));
            }
        }

        /// <summary>
        /// Builds one list item holding an Ant Design Button. Passing this as the EventCallback
        /// receiver makes Blazor re-render this component after onClick completes, which is how the
        /// toggle handlers' field changes reach the screen.
        /// </summary>
        private RenderFragment MapSwitchButton(string buttonClass, Func<Task> onClick, string text) => builder =>
        {
            builder.OpenElement(0, "li");
            builder.OpenComponent<Button>(1);
            builder.AddAttribute(2, "Class", buttonClass);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseElement();
        };

        /// <summary>
        /// Two half-width columns (12 + 12): information popover on the left, download popover on
        /// the right.
        /// </summary>
        private RenderFragment DownloadRow(string rowClass) => builder =>
        {
            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "Class", rowClass);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<Col>(3);
                rowBuilder.AddAttribute(4, "Span", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)RenderInformationPopover);
                rowBuilder.CloseComponent();
                rowBuilder.AddMarkupContent(6, "\r\n");
                rowBuilder.OpenComponent<Col>(7);
                rowBuilder.AddAttribute(8, "Span", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(9, "ChildContent", (RenderFragment)RenderDownloadPopover);
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The information text is chosen from the flag on each render, so it changes whenever the
        /// map is switched.
        /// </summary>
        private void RenderInformationPopover(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "popover-light popover-information-light");
            builder.OpenComponent<Button>(2);
            builder.AddAttribute(3, "Class", "information-button-light");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(iconBuilder => iconBuilder.AddMarkupContent(0, "<h1>i</h1>")));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n");
            builder.OpenElement(6, "ul");
            builder.AddMarkupContent(7, IsDistributionOfBRANELORCertifiedContractorsMapHidden ? InstallAreasInformationText : DistributionInformationText);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Handlers are picked at render time; since every toggle click re-renders, the links
        /// always target the map currently shown.
        /// </summary>
        private void RenderDownloadPopover(RenderTreeBuilder builder)
        {
            Func<MouseEventArgs, Task> downloadImage = IsDistributionOfBRANELORCertifiedContractorsMapHidden
                ? installersInstallationAreasMapDownloadImageButtonOnClick
                : installersMapDownloadImageButtonOnClick;
            Func<MouseEventArgs, Task> downloadData = IsDistributionOfBRANELORCertifiedContractorsMapHidden
                ? installersInstallationAreasMapDownloadCSVButtonOnClick
                : installersMapDownloadCSVButtonOnClick;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "popover-light popover-download-light");
            builder.OpenComponent<Button>(2);
            builder.AddAttribute(3, "Class", "download-button-light");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(iconBuilder => iconBuilder.AddMarkupContent(0, "<img width=\"30\" src=\"images/download-icon.png\">")));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n");
            builder.OpenElement(6, "ul");

            builder.OpenElement(7, "li");
            builder.OpenElement(8, "a");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, downloadImage));
            builder.AddContent(10, "Download Image");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n");
            builder.OpenElement(12, "li");
            builder.OpenElement(13, "a");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, downloadData));
            builder.AddContent(15, "Download Data");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Selects the distribution map and swaps the button styles. It only mutates fields; the
        /// re-render comes from the EventCallback that invoked it, and awaiting Task.CompletedTask
        /// does no real asynchronous work.
        /// </summary>
        public async Task OnDistributionOfBRANELORCertifiedContractorsButtonClicked()
        {
            IsDistributionOfBRANELORCertifiedContractorsMapHidden = false;
            BRANELORCertifiedContractorsInstallationAreasButtonStyle = InstallersLocationMapsButtonStandardStyle;
            DistributionOfBRANELORCertifiedContractorsButtonStyle = InstallersLocationMapsButtonActiveStyle;

            mapTitle = "Location";
            fileName = "BRANELOR_installers_distribution_map";
            isLightTheme = true;
            decorationIDs = new List<string>()
            {
                "zoom-in-btn",
                "zoom-out-btn",
                "zoom-in-btn-symbol",
                "zoom-out-btn-symbol"
            };
            await Task.CompletedTask;
        }

        /// <summary>
        /// Mirror of the distribution handler: raises the flag, marks this button active and
        /// switches the export file name to the installation areas one.
        /// </summary>
        public async Task OnBRANELORCertifiedContractorsInstallationAreasButtonClicked()
        {
            IsDistributionOfBRANELORCertifiedContractorsMapHidden = true;
            DistributionOfBRANELORCertifiedContractorsButtonStyle = InstallersLocationMapsButtonStandardStyle;
            BRANELORCertifiedContractorsInstallationAreasButtonStyle = InstallersLocationMapsButtonActiveStyle;

            mapTitle = "Installation Areas";
            fileName = "BRANELOR_installers_installation_areas_map";
            isLightTheme = true;

            decorationIDs = new List<string>()
            {
                "zoom-in-btn",
                "zoom-out-btn",
                "zoom-in-btn-symbol",
                "zoom-out-btn-symbol"
            };
            await Task.CompletedTask;
        }

        private async Task installersMapDownloadImageButtonOnClick(MouseEventArgs args)
        {
            // The file is named from fileName plus "_image", e.g.
            // "BRANELOR_installers_distribution_map_image". The current filter settings are sent
            // so the exported image matches what the user filtered.
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        private async Task installersMapDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            // The current filter settings are sent so the exported data matches the filtered map.
            var Files = await BRANELORMetricsService.GetInstallerDistributionCSVFiles(AppState.GetFilterSettings());
            var MimeType = "application/zip;charset=utf-8;";

            // The zip is built client-side from the returned files and named e.g.
            // "BRANELOR_installers_distribution_map_data.zip".
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", MimeType, DataExportService.SaveZip(Files));
            
        }

        /// <summary>
        /// Same call as the distribution image handler; the output differs only through fileName,
        /// which the toggle handlers set.
        /// </summary>
        private async Task installersInstallationAreasMapDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Identical flow to the distribution CSV export, but fetches from
        /// GetInstallerInstallAreasCSVFiles; the zip name comes from fileName, e.g.
        /// "BRANELOR_installers_installation_areas_map_data.zip".
        /// </summary>
        private async Task installersInstallationAreasMapDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            var Files = await BRANELORMetricsService.GetInstallerInstallAreasCSVFiles(AppState.GetFilterSettings());
            var MimeType = "application/zip;charset=utf-8;";

            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", MimeType, DataExportService.SaveZip(Files));
            
        }
        /// <summary>
        /// Re-renders only for changes raised by other components; a change this component raised
        /// itself is skipped, and the Property argument is not used. InvokeAsync runs
        /// StateHasChanged on this component's renderer context, whichever context raised the
        /// event.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if(Source != this)
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        protected override void OnInitialized()
        {
            // StateChanged takes an Action, which cannot return a Task, so the lambda awaits the
            // handler inside itself.
            appStateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += appStateChangedHandler;
        }

        /// <summary>
        /// Blazor calls this when the component is removed, detaching it from the shared AppState
        /// so the state no longer calls back into this component.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= appStateChangedHandler;
        }
    }
}
