/*
 * Renders a table of the local authorities with the lowest percentage of households that have
 * installations, building the markup by hand with a RenderTreeBuilder instead of Razor. After the
 * first render it fetches the list through the virtual GetAreasList, using the current AppState
 * filter settings. It then flips renderChart and renders again, so a loader shows until data
 * arrives and a message shows when the list is empty. It subscribes to AppState.StateChanged in
 * OnInitialized, refetches after a throttled filter or date change, and unsubscribes on dispose.
 * Two popover links call browser script functions to export the visualisation as an image or the
 * data as a zipped CSV set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AntDesign;
using CsvHelper;
using CsvHelper.Configuration;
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
    /// Virtual markup and fetch members let a derived component reuse this layout, loading, and
    /// export logic with other text or data.
    /// </summary>
    public class BottomHomeGrownEnergyAreas : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added raw through AddMarkupContent, so it is inserted as HTML without escaping. It holds
        /// the heading and an inline icon inside the div whose id is titleID.
        /// </summary>
        protected virtual string TitleMarkup => @"<div Class=""bottom-home-grown-energy-title"">
            <div Class=""bottom-home-grown-energy-title-text""><h4>Areas with Fewest Installations</h4></div>
            <div Class=""bottom-home-grown-energy-image-wrapper""><svg xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""64.055"" height=""64.012"" viewBox=""0 0 64.055 64.012""><defs><clipPath id=""clip-path""><path id=""Path_696"" data-name=""Path 696"" d=""M0-16.487H64.055V-80.5H0Z"" transform=""translate(0 80.499)"" fill=""none"" /></clipPath></defs>
                    <g id=""Group_751"" data-name=""Group 751"" transform=""translate(-391.224 -1416.499)""><g id=""Group_718"" data-name=""Group 718"" transform=""translate(394.109 1419.392)""><path id=""Path_683"" data-name=""Path 683"" d=""M-15.011-6V28.936H-32.387V11.47H-55.918V28.936H-73.295V-6l29.323-23.29Zm-46.7,5.822h6.156M-20.8-11.149V-23.465"" transform=""translate(73.295 29.289)"" /></g>
                    <g id=""Group_731"" data-name=""Group 731"" transform=""translate(391.224 1416.499)"" clip-path=""url(#clip-path)""><g id=""Group_719"" data-name=""Group 719"" transform=""translate(2.886 2.894)""><path id=""Path_684"" data-name=""Path 684"" d=""M-15.011-6V28.936H-32.387V11.47H-55.918V28.936H-73.295V-6l29.323-23.29Zm-46.7,5.822h6.156M-20.8-11.149V-23.465"" transform=""translate(73.295 29.289)"" fill=""none"" stroke=""#909b9a"" stroke-linejoin=""round"" stroke-width=""5.5"" /></g>
                        <g id=""Group_720"" data-name=""Group 720"" transform=""translate(0.008 23.277)""><path id=""Path_685"" data-name=""Path 685"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_721"" data-name=""Group 721"" transform=""translate(0.008 58.192)""><path id=""Path_686"" data-name=""Path 686"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_722"" data-name=""Group 722"" transform=""translate(17.375 58.192)""><path id=""Path_687"" data-name=""Path 687"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_723"" data-name=""Group 723"" transform=""translate(17.375 40.734)""><path id=""Path_688"" data-name=""Path 688"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_724"" data-name=""Group 724"" transform=""translate(40.893 40.734)""><path id=""Path_689"" data-name=""Path 689"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_725"" data-name=""Group 725"" transform=""translate(40.893 58.192)""><path id=""Path_690"" data-name=""Path 690"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_726"" data-name=""Group 726"" transform=""translate(58.26 58.192)""><path id=""Path_691"" data-name=""Path 691"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_727"" data-name=""Group 727"" transform=""translate(29.315 0)""><path id=""Path_692"" data-name=""Path 692"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_728"" data-name=""Group 728"" transform=""translate(52.471 5.819)""><path id=""Path_693"" data-name=""Path 693"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_729"" data-name=""Group 729"" transform=""translate(17.737 29.096)""><path id=""Path_694"" data-name=""Path 694"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_730"" data-name=""Group 730"" transform=""translate(11.586 29.096)""><path id=""Path_695"" data-name=""Path 695"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g></g>
                    <g id=""Group_732"" data-name=""Group 732"" transform=""translate(434.829 1448.505)""><path id=""Path_697"" data-name=""Path 697"" d=""M0,0H6.152"" fill=""none"" stroke=""#909b9a"" stroke-linejoin=""round"" stroke-width=""5.5"" /></g>
                    <g id=""Group_750"" data-name=""Group 750"" transform=""translate(391.224 1416.499)"" clip-path=""url(#clip-path)""><g id=""Group_733"" data-name=""Group 733"" transform=""translate(46.863 29.096)""><path id=""Path_698"" data-name=""Path 698"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_734"" data-name=""Group 734"" transform=""translate(40.712 29.096)""><path id=""Path_699"" data-name=""Path 699"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_735"" data-name=""Group 735"" transform=""translate(58.267 23.301)""><path id=""Path_700"" data-name=""Path 700"" d=""M-1.491-.75a2.9,2.9,0,0,0-2.9-2.91A2.9,2.9,0,0,0-7.279-.75a2.9,2.9,0,0,0,2.893,2.91,2.9,2.9,0,0,0,2.9-2.91"" transform=""translate(7.279 3.66)"" fill=""#c3ccca"" /></g>
                        <g id=""Group_736"" data-name=""Group 736"" transform=""translate(2.515 25.816)""><path id=""Path_701"" data-name=""Path 701"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_737"" data-name=""Group 737"" transform=""translate(2.515 60.748)""><path id=""Path_702"" data-name=""Path 702"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_738"" data-name=""Group 738"" transform=""translate(19.898 60.748)""><path id=""Path_703"" data-name=""Path 703"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_739"" data-name=""Group 739"" transform=""translate(14.11 31.635)""><path id=""Path_704"" data-name=""Path 704"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_740"" data-name=""Group 740"" transform=""translate(20.42 31.635)""><path id=""Path_705"" data-name=""Path 705"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_741"" data-name=""Group 741"" transform=""translate(19.898 43.273)""><path id=""Path_706"" data-name=""Path 706"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_742"" data-name=""Group 742"" transform=""translate(43.416 43.273)""><path id=""Path_707"" data-name=""Path 707"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_743"" data-name=""Group 743"" transform=""translate(43.134 31.635)""><path id=""Path_708"" data-name=""Path 708"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_744"" data-name=""Group 744"" transform=""translate(49.386 31.635)""><path id=""Path_709"" data-name=""Path 709"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_745"" data-name=""Group 745"" transform=""translate(43.416 60.748)""><path id=""Path_710"" data-name=""Path 710"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_746"" data-name=""Group 746"" transform=""translate(60.799 60.748)""><path id=""Path_711"" data-name=""Path 711"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_747"" data-name=""Group 747"" transform=""translate(60.799 25.84)""><path id=""Path_712"" data-name=""Path 712"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_748"" data-name=""Group 748"" transform=""translate(55.007 8.358)""><path id=""Path_713"" data-name=""Path 713"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g>
                        <g id=""Group_749"" data-name=""Group 749"" transform=""translate(31.838 2.522)""><path id=""Path_714"" data-name=""Path 714"" d=""M-.191-.1A.372.372,0,0,0-.562-.467.372.372,0,0,0-.933-.1.372.372,0,0,0-.562.276.372.372,0,0,0-.191-.1"" transform=""translate(0.933 0.467)"" fill=""#fff"" /></g></g></g></svg></div></div>";

        /// <summary>
        /// Only empty divs; any visible spinner comes from the stylesheet rules for these class
        /// names.
        /// </summary>
        private const string LoaderMarkup = "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>";

        /// <summary>
        /// Two header cells, matching the two td cells written for each row in BuildRenderTree.
        /// </summary>
        private const string TableHeaderMarkup = @"<thead class=""top-home-grown-energy-table-header-text""><tr>
                    <th class=""home-grown-energy-table-text-left-allign"">Local Authority</th>
                    <th class=""home-grown-energy-table-text-right-allign"">% of Households with Installations</th>
                    </tr></thead>";

        /// <summary>
        /// Shown next to the "i" popover button in BuildInteractionButtons. Being virtual, a
        /// subclass can supply its own explanation.
        /// </summary>
        protected virtual string InformationMarkup => @"<ul>
                <li>
                    This table shows the local authorities with the fewest installations, based on the percentage of households within the area that have small-scale renewables installed.
                </li>
            </ul>";

        /// <summary>
        /// Base name for exports. Each handler appends its own suffix, such as "_image" or
        /// "_data.zip".
        /// </summary>
        protected string fileName = $"BRANELOR_areas_with_fewest_installers_table";
        /// <summary>
        /// Null means not loaded yet or being refetched; an empty list means loaded with no
        /// matches. BuildRenderTree shows the loader in the first case and the "no records" message
        /// in the second.
        /// </summary>
        private List<HomegrownEnergyAreasRecord> bottomHomegrownEnergyAreas;
        /// <summary>
        /// Id of the outer div wrapping the title and table. It is also passed to the export
        /// scripts so they can locate the element to capture.
        /// </summary>
        protected string visualisationID = "bottom_homegrown_energy_table_area";
        protected string titleID = "bottom_homegrown_energy_table_area_title_holder";
        /// <summary>
        /// Id for an empty div that is only rendered while the table is shown; this component never
        /// puts content in it.
        /// </summary>
        protected string filterListID = "bottom_homegrown_energy_table_area_filter_list_holder";
        /// <summary>
        /// Passed unchanged to the export script calls together with isLightTheme.
        /// </summary>
        private List<string> decorationIDs = new();
        private bool isLightTheme;
        /// <summary>
        /// Kept in a field so Dispose can remove the exact delegate that was added; a new lambda
        /// would not match and the handler would stay subscribed.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;
        /// <summary>
        /// False shows the loader rows. Every place that sets it true first checks the list is not
        /// null, so the table branch can read bottomHomegrownEnergyAreas.Count without a null
        /// check.
        /// </summary>
        private bool renderChart { get; set; } = false;

        /// <summary>
        /// Turns the CSV file list into the zip content sent to the browser.
        /// </summary>
        [Inject]
        private IDataExportService DataExportService { get; set; }

        /// <summary>
        /// Source of both the table rows and the CSV export, reached through the virtual
        /// GetAreasList and GetAreasListCSV.
        /// </summary>
        [Inject]
        protected IInstallationStatisticsService InstallationStatisticsService { get; set; }

        [Inject]
        private IJSRuntime iJSRuntime { get; set; }

        /// <summary>
        /// Shared state that supplies the filter settings, the change counter and throttle time,
        /// and the StateChanged event.
        /// </summary>
        [Inject]
        private AppState AppState { get; set; }

        /// <summary>
        /// Sequence numbers are fixed per source position, as Blazor's diffing requires. The row
        /// loop reuses 15–21 for every row because they identify the code location, not the
        /// instance.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Everything inside this div, the title and the table group, is what the visualisation
            // id points the export scripts at.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", visualisationID);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", titleID);
            builder.AddMarkupContent(4, TitleMarkup);
            builder.CloseElement();

            builder.AddMarkupContent(5, "<br>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "top-home-grown-energy-table-group");
            // Three states: renderChart false shows the loader and text, a non-empty list shows
            // the table, and an empty list shows the "no records" card.
            if (renderChart == false)
            {
                // Each message row gets its own outer sequence number, and BuildMessageRow opens a
                // region, so both calls can use the same inner numbers.
                BuildMessageRow(builder, 8, LoaderMarkup);
                BuildMessageRow(builder, 9, "<p>Loading Data...</p>");
            }
            else if (bottomHomegrownEnergyAreas.Count > 0)
            {
                builder.OpenElement(10, "table");
                builder.AddAttribute(11, "class", "top-home-grown-energy-table");
                builder.AddMarkupContent(12, TableHeaderMarkup);
                builder.OpenElement(13, "tbody");
                builder.AddAttribute(14, "class", "top-home-grown-energy-table-text");
                foreach (var data in bottomHomegrownEnergyAreas)
                {
                    builder.OpenElement(15, "tr");

                    builder.OpenElement(16, "td");
                    builder.AddAttribute(17, "class", "top-home-grown-energy-table-local-authority-column");
                    builder.AddContent(18, data.LocalAuthorityName);
                    builder.CloseElement();

                    builder.OpenElement(19, "td");
                    builder.AddAttribute(20, "class", "top-home-grown-energy-table-installation-percentage-column");
                    // Rounds to two decimal places for display only, so a value of 0.4567 shows as
                    // 0.46. The stored record is unchanged.
                    builder.AddContent(21, Math.Round(data.InstallationPercentage, 2));
                    builder.CloseElement();

                    builder.CloseElement();
                }
                // Closes tbody and then the table, in the reverse order they were opened.
                builder.CloseElement();
                builder.CloseElement();

                // Placed after the table, so it only exists in the DOM while data rows are shown.
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "id", filterListID);
                builder.CloseElement();
            }
            else
            {
                // Reached when loading has finished and the list has zero entries.
                BuildMessageRow(builder, 24, "<p style=\"font-size: 22px; font-weight:900;\">There are no records to show for the filters selected.</p>");
            }
            // Closes the table group, then the outer visualisation div. The buttons added next are
            // therefore outside the element the export scripts capture.
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(25, "<br>\r\n<br>");

            // The method group is cast to RenderFragment so the Row component receives
            // BuildInteractionButtons as its child content.
            builder.OpenComponent<Row>(26);
            builder.AddAttribute(27, "Class", "download-interaction-buttons");
            builder.AddAttribute(28, "ChildContent", (RenderFragment)BuildInteractionButtons);
            builder.CloseComponent();
        }

        /// <summary>
        /// OpenRegion starts a fresh sequence space, so the inner 0–3 numbers here never collide
        /// with the caller's numbers. The caller's sequence tells successive rows apart. The markup
        /// is wrapped in an unbordered Card inside a Row.
        /// </summary>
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
        /// Same region pattern as BuildMessageRow: the caller's sequence identifies the button, and
        /// the inner numbers are local. The markup becomes the button's raw HTML content.
        /// </summary>
        private static void BuildPopoverButton(RenderTreeBuilder builder, int sequence, string buttonClass, string markup)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Button>(0);
            builder.AddAttribute(1, "Class", buttonClass);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(0, markup)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Two AntDesign columns of span 12 each, which splits the 24-column grid into halves:
        /// information on the left, downloads on the right.
        /// </summary>
        private void BuildInteractionButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Col>(0);
            // Cast to OneOf<string, int> so the value has the Span parameter's declared type when
            // Blazor assigns it. A plain boxed int would not match.
            builder.AddAttribute(1, "Span", (OneOf<string, int>)12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(colBuilder =>
            {
                colBuilder.OpenElement(0, "div");
                colBuilder.AddAttribute(1, "class", "popover-dark popover-information-dark");
                BuildPopoverButton(colBuilder, 2, "information-button-dark", "<h1>i</h1>");
                colBuilder.AddMarkupContent(3, InformationMarkup);
                colBuilder.CloseElement();
            }));
            builder.CloseComponent();

            // Sequence numbers continue from the first column (0–2), so this column uses 3–5 at
            // the same level.
            builder.OpenComponent<Col>(3);
            builder.AddAttribute(4, "Span", (OneOf<string, int>)12);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(colBuilder =>
            {
                colBuilder.OpenElement(0, "div");
                colBuilder.AddAttribute(1, "class", "popover-dark popover-download-dark");
                BuildPopoverButton(colBuilder, 2, "download-button-dark", "<img width=\"30\" src=\"images/download-icon.png\">");

                // The list holds the two download links that appear in the download popover.
                colBuilder.OpenElement(3, "ul");

                colBuilder.OpenElement(4, "li");
                colBuilder.OpenElement(5, "a");
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the handler's task completes.
                colBuilder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, bottomHomegrownEnergyAreasTableDownloadImageButtonOnClick));
                colBuilder.AddContent(7, "Download Image");
                colBuilder.CloseElement();
                colBuilder.CloseElement();

                colBuilder.OpenElement(8, "li");
                colBuilder.OpenElement(9, "a");
                colBuilder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, bottomHomegrownEnergyAreasTableDownloadCSVButtonOnClick));
                colBuilder.AddContent(11, "Download Data");
                colBuilder.CloseElement();
                colBuilder.CloseElement();

                colBuilder.CloseElement();
                colBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fetching here instead of in OnInitialized lets the loader render first. The
        /// StateHasChanged below causes another OnAfterRenderAsync with firstRender false.
        /// renderChart is then true, so the loop stops. If the fetch returns null, the flag stays
        /// false and the loader stays visible.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Uses the filter settings current at this moment. Later changes arrive through
                // AppState_StateChanged.
                bottomHomegrownEnergyAreas = await GetAreasList(AppState.GetFilterSettings());
            }

            if (bottomHomegrownEnergyAreas is not null && renderChart == false)
            {
                renderChart = true;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Override point for the table data. A subclass can fetch another list shaped as
        /// HomegrownEnergyAreasRecord and keep this rendering.
        /// </summary>
        protected virtual Task<List<HomegrownEnergyAreasRecord>> GetAreasList(FilterSettings filterSettings) =>
            InstallationStatisticsService.GetBottomHomegrownEnergyAreasList(filterSettings);

        /// <summary>
        /// Override point for the export data, kept separate from GetAreasList so the CSV set can
        /// differ from the displayed rows.
        /// </summary>
        protected virtual Task<List<CSVFile>> GetAreasListCSV(FilterSettings filterSettings) =>
            InstallationStatisticsService.GetBottomHomegrownEnergyAreasListCSV(filterSettings);

        private async Task bottomHomegrownEnergyAreasTableDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }

        /// <summary>
        /// The CSV set is requested again with the filters in force at click time, not built from
        /// the cached rows. SaveZip packs it, and the script receives the file name, the zip MIME
        /// type, and the zipped content.
        /// </summary>
        private async Task bottomHomegrownEnergyAreasTableDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            var csvFiles = await GetAreasListCSV(AppState.GetFilterSettings());
            var mimeType = "application/zip;charset=utf-8;";
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", mimeType, DataExportService.SaveZip(csvFiles));
        }

        /// <summary>
        /// Sends the current filter settings along with the element id, so the script has them when
        /// it produces the image.
        /// </summary>
        private async Task bottomHomegrownEnergyAreasTableDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Changes raised by this component are ignored. For others, the counter value is noted and
        /// the throttle delay is awaited. Work continues only if no newer change arrived. For
        /// example, if three changes arrive within the delay and set the counter to 5, 6 and 7, the
        /// handlers that saw 5 and 6 find 7 after waiting and stop, so only the last one refetches.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                var filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);

                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // Only property names starting with "Filtered" or ending with "Date" cause a
                    // reload. Any other property skips to the plain re-render below.
                    if (Property.StartsWith("Filtered") || Property.EndsWith("Date"))
                    {
                        // The flag is cleared before the list is nulled and the loader is
                        // rendered. InvokeAsync is used because this code runs after an await
                        // outside a renderer callback and must reach the component's dispatcher.
                        renderChart = false;
                        bottomHomegrownEnergyAreas = null;
                        await InvokeAsync(StateHasChanged);

                        // The flag is set once the fetch completes, so a render while the list is
                        // still null keeps the loader rows; a null result keeps them too.
                        var response = await GetAreasList(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChangeCount != AppState.FilterChangeCount)
                            return;
                        // Setting the flag from the result keeps the invariant that renderChart is
                        // true only with a non-null list.
                        bottomHomegrownEnergyAreas = response;
                        renderChart = bottomHomegrownEnergyAreas is not null;
                    }

                    // Re-renders with the data now held. For non-filter properties this refreshes
                    // the current table; it is skipped while the list is still null.
                    if (bottomHomegrownEnergyAreas is not null)
                        await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// The async lambda adapts the Task-returning handler to the Action signature of the event.
        /// AppState does not wait for the handler to finish.
        /// </summary>
        protected override void OnInitialized()
        {
            stateChangedHandler = new System.Action<ComponentBase, string>(async (Source, Property) => await AppState_StateChanged(Source, Property));
            AppState.StateChanged += stateChangedHandler;
        }

        /// <summary>
        /// Blazor calls this when the component is removed. Unsubscribing stops AppState from
        /// holding this instance and calling StateHasChanged on a disposed component.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
