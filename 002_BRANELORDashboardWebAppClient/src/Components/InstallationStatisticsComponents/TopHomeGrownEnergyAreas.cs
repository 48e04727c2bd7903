using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    /// <summary>
    /// The local authorities with the most installations: the twin of BottomHomeGrownEnergyAreas
    /// over the Top list and its CSV export.
    /// </summary>
    public class TopHomeGrownEnergyAreas : ComponentBase, IDisposable
    {
        private const string TitleMarkup = "<div class=\"top-home-grown-energy-title\"><div class=\"top-home-grown-energy-title-text\"><h4>Areas with Most Installations</h4></div></div>";

        private const string TableHeaderMarkup = "<thead class=\"top-home-grown-energy-table-header-text\"><tr><th class=\"home-grown-energy-table-text-left-allign\">Local Authority</th><th class=\"home-grown-energy-table-text-right-allign\">% of Households with Installations</th></tr></thead>";

        private const string InformationMarkup = "<ul><li>This table shows the local authorities with the most installations, based on the percentage of households within the area that have small-scale renewables installed.</li></ul>";

        private string fileName = "BRANELOR_areas_with_most_installations_table";
        private List<HomegrownEnergyAreasRecord> topHomegrownEnergyAreas;
        private string visualisationID = "top_homegrown_energy_table_area";
        private string titleID = "top_homegrown_energy_table_area_title_holder";
        private string filterListID = "top_homegrown_energy_table_area_filter_list_holder";
        private List<string> decorationIDs = new();
        private bool isLightTheme;
        private Action<ComponentBase, string> stateChangedHandler;
        private bool renderChart;

        [Inject]
        private IDataExportService DataExportService { get; set; }

        [Inject]
        private IInstallationStatisticsService InstallationStatisticsService { get; set; }

        [Inject]
        private IJSRuntime iJSRuntime { get; set; }

        [Inject]
        private AppState AppState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", visualisationID);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", titleID);
            builder.AddMarkupContent(4, TitleMarkup);
            builder.CloseElement();
            builder.AddMarkupContent(5, "<br>");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "top-home-grown-energy-table-group");
            if (renderChart == false)
            {
                BuildMessageRow(builder, 8, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                BuildMessageRow(builder, 9, "<p>Loading Data...</p>");
            }
            else if (topHomegrownEnergyAreas.Count > 0)
            {
                builder.OpenElement(10, "table");
                builder.AddAttribute(11, "class", "top-home-grown-energy-table");
                builder.AddMarkupContent(12, TableHeaderMarkup);
                builder.OpenElement(13, "tbody");
                builder.AddAttribute(14, "class", "top-home-grown-energy-table-text");
                foreach (var data in topHomegrownEnergyAreas)
                {
                    builder.OpenElement(15, "tr");
                    builder.OpenElement(16, "td");
                    builder.AddAttribute(17, "class", "top-home-grown-energy-table-local-authority-column");
                    builder.AddContent(18, data.LocalAuthorityName);
                    builder.CloseElement();
                    builder.OpenElement(19, "td");
                    builder.AddAttribute(20, "class", "top-home-grown-energy-table-installation-percentage-column");
                    builder.AddContent(21, Math.Round(data.InstallationPercentage, 2));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "id", filterListID);
                builder.CloseElement();
            }
            else
            {
                BuildMessageRow(builder, 24, "<p style=\"font-size: 22px; font-weight:900;\">There are no records to show for the filters selected.</p>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "<br>\r\n<br>");
            builder.OpenComponent<Row>(26);
            builder.AddAttribute(27, "Class", "download-interaction-buttons");
            builder.AddAttribute(28, "ChildContent", (RenderFragment)BuildInteractionButtons);
            builder.CloseComponent();
        }

        private static void BuildMessageRow(RenderTreeBuilder builder, int sequence, string markup)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<Card>(0);
                rowBuilder.AddAttribute(1, "Bordered", false);
                rowBuilder.AddAttribute(2, "Class", "installation-statistics-card-clear data-load");
                rowBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder => cardBuilder.AddMarkupContent(0, markup)));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A half-width column holding a popover: its Button shows buttonMarkup, the list beside
        /// it shows on hover.
        /// </summary>
        private static void BuildPopoverColumn(RenderTreeBuilder builder, int sequence, string popoverClass, string buttonClass, string buttonMarkup, RenderFragment list)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Col>(0);
            builder.AddAttribute(1, "Span", (OneOf<string, int>)12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(colBuilder =>
            {
                colBuilder.OpenElement(0, "div");
                colBuilder.AddAttribute(1, "class", popoverClass);
                colBuilder.OpenComponent<Button>(2);
                colBuilder.AddAttribute(3, "Class", buttonClass);
                colBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(0, buttonMarkup)));
                colBuilder.CloseComponent();
                colBuilder.AddContent(5, list);
                colBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void BuildInteractionButtons(RenderTreeBuilder builder)
        {
            BuildPopoverColumn(builder, 0, "popover-dark popover-information-dark", "information-button-dark", "<h1>i</h1>", list => list.AddMarkupContent(0, InformationMarkup));
            BuildPopoverColumn(builder, 1, "popover-dark popover-download-dark", "download-button-dark", "<img width=\"30\" src=\"images/download-icon.png\">", list =>
            {
                list.OpenElement(0, "ul");
                list.OpenElement(1, "li");
                list.OpenElement(2, "a");
                list.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, topHomegrownEnergyAreasTableDownloadImageButtonOnClick));
                list.AddContent(4, "Download Image");
                list.CloseElement();
                list.CloseElement();
                list.OpenElement(5, "li");
                list.OpenElement(6, "a");
                list.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, topHomegrownEnergyAreasTableDownloadCSVButtonOnClick));
                list.AddContent(8, "Download Data");
                list.CloseElement();
                list.CloseElement();
                list.CloseElement();
            });
        }

        /// <summary>
        /// The list is fetched after the first render, so the loader shows while the request runs.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                topHomegrownEnergyAreas = await InstallationStatisticsService.GetTopHomegrownEnergyAreasList(AppState.GetFilterSettings());
            }
            if (topHomegrownEnergyAreas is not null && renderChart == false)
            {
                renderChart = true;
                StateHasChanged();
            }
        }

        private async Task topHomegrownEnergyAreasTableDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            var csvFiles = await InstallationStatisticsService.GetTopHomegrownEnergyAreasListCSV(AppState.GetFilterSettings());
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", "application/zip;charset=utf-8;", DataExportService.SaveZip(csvFiles));
        }

        private async Task topHomegrownEnergyAreasTableDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Reloads after a filter or date change from another component, once changes have stopped
        /// for the throttle period.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                var filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    if (Property.StartsWith("Filtered") || Property.EndsWith("Date"))
                    {
                        renderChart = false;
                        topHomegrownEnergyAreas = null;
                        await InvokeAsync(StateHasChanged);
                        topHomegrownEnergyAreas = await InstallationStatisticsService.GetTopHomegrownEnergyAreasList(AppState.GetFilterSettings());
                        renderChart = topHomegrownEnergyAreas is not null;
                    }
                    if (topHomegrownEnergyAreas is not null)
                        await InvokeAsync(StateHasChanged);
                }
            }
        }

        protected override void OnInitialized()
        {
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
