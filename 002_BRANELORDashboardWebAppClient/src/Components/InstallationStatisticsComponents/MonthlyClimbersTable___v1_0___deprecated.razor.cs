/*
 * Shows the monthly climbers table, with one row per local authority, and keeps it in step with
 * the shared application filters. OnInitialized subscribes to AppState.StateChanged, and the first
 * OnAfterRenderAsync fetches records through InstallationStatisticsService using the current
 * filter settings. The renderChart flag decides between a loading spinner and the table, and it
 * becomes true only once a non-empty list is held. Filter changes made by other components are
 * debounced on AppState.FilterChangeCount before the data is cleared and fetched again. The
 * download links pass monthlyClimbers, or the visualisation element id, to JavaScript functions,
 * and Dispose removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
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
    /// The render tree is built by hand in BuildRenderTree rather than from markup. Each Open call
    /// must therefore be matched by a Close call in reverse order, and each call site keeps a fixed
    /// sequence number so the renderer can diff one render against the next. IDisposable is
    /// implemented explicitly so that the AppState subscription made in OnInitialized is removed
    /// when the renderer disposes the component.
    /// </summary>
    public class MonthlyClimbersTable___v1_0___deprecated : ComponentBase, IDisposable
    {
        #region Services

        /// <summary>
        /// Application State Service
        /// </summary>
        [Inject] AppState AppState { get; set; }

        /// <summary>
        /// JS runtime service
        /// </summary>
        [Inject] IJSRuntime iJSRuntime { get; set; }

        /// <summary>
        /// Data export service
        /// </summary>
        [Inject] IDataExportService DataExportService { get; set; }

        /// <summary>
        /// Installation statistics service
        /// </summary>
        [Inject] IInstallationStatisticsService InstallationStatisticsService { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Fragment for local authority column titles
        /// </summary>
        private RenderFragment localAuthorityColumnTitle = titleBuilder =>
        {
            // Each header fragment runs on its own builder, so its sequence number (88 to 90) only
            // has to stay stable within that fragment. This one renders two empty nested spans, so
            // the first column shows no header text.
            titleBuilder.AddMarkupContent(88, "<span><span></span></span>");
        };

        /// <summary>
        /// Fragment for installation % column titles
        /// </summary>
        private RenderFragment installationColumnTitle = titleBuilder =>
            {
                // This fragment is passed to the household percentage Column as its TitleTemplate,
                // so this markup is used instead of a plain title string.
                titleBuilder.AddMarkupContent(89, "<span><span>% of Households</span></span>");
            };
        
        /// <summary>
        /// Fragment for percentage increase column titles
        /// </summary>
        private RenderFragment increaseColumnTitle = titleBuilder =>
        {
            // The trailing line break is part of the emitted markup, so it ends up inside the
            // header cell as whitespace.
            titleBuilder.AddMarkupContent(90, "<span><span>% of increase</span></span>\r\n");
        };

        /// <summary>
        /// Monthly climbers by local authority data
        /// </summary>
        private List<MonthlyLocalAuthorityClimbersRecord> monthlyClimbers;

        /// <summary>
        /// File name of downloads
        /// </summary>
        private string fileName = "BRANELOR_installation_growth_table_for_" + DateTime.UtcNow.AddMonths(-1).ToString("M-yyyy");

        /// <summary>
        /// Visualisation identifier
        /// </summary>
        private string visualisationID = "installation_growth_table_area";

        /// <summary>
        /// Title identifier
        /// </summary>
        private string titleID = "installation_growth_table_area_title_holder";

        /// <summary>
        /// Filter list identifier
        /// </summary>
        private string filterListID = "installation_growth_table_area_filter_list_holder";

        /// <summary>
        /// Light theme flag
        /// </summary>
        private bool isLightTheme;

        /// <summary>
        /// Decoration identifiers
        /// </summary>
        private List<string> decorationIDs = new List<string>();

        /// <summary>
        /// Handler subscribed to application state changes
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Render chart
        /// </summary>
        private bool renderChart { get; set; }

        #endregion

        #region Layout

        /// <summary>
        /// Builds the component layout
        /// </summary>
        /// <param name="builder">Render tree builder</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Visualisation area with its title and icon
            builder.OpenElement(0, "div");
            // visualisationID is both this div's id and an argument of the image and PDF
            // JavaScript calls. Editing the field keeps the two matched, whereas hardcoding either
            // value would split them.
            builder.AddAttribute(1, "id", visualisationID);
            // The title text and the icon form one static markup block. The renderer treats it as
            // a single frame and never diffs inside it, so no dynamic value can be placed in this
            // string.
            builder.AddMarkupContent(2, "<div><div class=\"top-home-grown-energy-title\"><div class=\"top-home-grown-energy-title-text\"><h4>Climbers</h4></div>\r\n            <div class=\"top-home-grown-energy-image-wrapper\"><svg id=\"Group_1096\" data-name=\"Group 1096\" xmlns=\"http://www.w3.org/2000/svg\" width=\"54.87\" height=\"35.898\" viewBox=\"0 0 54.87 35.898\"><path id=\"Path_940\" data-name=\"Path 940\" d=\"M762.23,692.413l15.563-15.563h18.731\" transform=\"translate(-759.865 -658.872)\" fill=\"none\" stroke=\"#7c7c7b\" stroke-width=\"4\"></path>\r\n                    <line id=\"Line_109\" data-name=\"Line 109\" x1=\"15.796\" y2=\"15.796\" transform=\"translate(36.405 2.226)\" fill=\"none\" stroke=\"#7c7c7b\" stroke-width=\"4\"></line>\r\n                    <path id=\"Path_941\" data-name=\"Path 941\" d=\"M753.345,728.473a2.381,2.381,0,1,1,1.847,2.816,2.381,2.381,0,0,1-1.847-2.816\" transform=\"translate(-753.295 -695.441)\" fill=\"#d0d0d0\"></path>\r\n                    <path id=\"Path_942\" data-name=\"Path 942\" d=\"M761.177,734.689a.3.3,0,1,1,.231.352.3.3,0,0,1-.231-.352\" transform=\"translate(-759.086 -701.233)\" fill=\"#fff\"></path>\r\n                    <line id=\"Line_110\" data-name=\"Line 110\" x1=\"0.187\" y1=\"16.621\" transform=\"translate(52.503 1.743)\" fill=\"none\"></line>\r\n                    <line id=\"Line_111\" data-name=\"Line 111\" x1=\"16.622\" y2=\"0.102\" transform=\"translate(35.819 1.801)\" fill=\"none\"></line>\r\n                    <path id=\"Path_948\" data-name=\"Path 948\" d=\"M950.457,615.329a.3.3,0,1,1,.3-.3.3.3,0,0,1-.3.3\" transform=\"translate(-898.071 -613.191)\" fill=\"#fff\"></path>\r\n                    <path id=\"Path_949\" data-name=\"Path 949\" d=\"M811.871,670.064a2.381,2.381,0,1,1,1.846,2.816,2.381,2.381,0,0,1-1.846-2.816\" transform=\"translate(-796.336 -652.486)\" fill=\"#d0d0d0\"></path>\r\n                    <path id=\"Path_950\" data-name=\"Path 950\" d=\"M819.7,676.28a.3.3,0,1,1,.231.352.3.3,0,0,1-.231-.352\" transform=\"translate(-802.127 -658.278)\" fill=\"#fff\"></path>\r\n                    <path id=\"Path_951\" data-name=\"Path 951\" d=\"M884.349,672.652a2.381,2.381,0,1,1,2.381-2.381,2.381,2.381,0,0,1-2.381,2.381\" transform=\"translate(-847.923 -652.282)\" fill=\"#d0d0d0\"></path>\r\n                    <path id=\"Path_952\" data-name=\"Path 952\" d=\"M890.141,676.359a.3.3,0,1,1,.3-.3.3.3,0,0,1-.3.3\" transform=\"translate(-853.714 -658.073)\" fill=\"#fff\"></path>\r\n                    <line id=\"Line_112\" data-name=\"Line 112\" x2=\"16.442\" transform=\"translate(36.046 2.382)\" fill=\"none\" stroke=\"#7c7c7b\" stroke-width=\"4\"></line>\r\n                    <line id=\"Line_113\" data-name=\"Line 113\" y1=\"16.442\" transform=\"translate(52.489 2.382)\" fill=\"none\" stroke=\"#7c7c7b\" stroke-width=\"4\"></line>\r\n                    <g id=\"Group_969\" data-name=\"Group 969\" transform=\"translate(50.107 15.983)\"><path id=\"Path_943\" data-name=\"Path 943\" d=\"M946.141,674.19a2.381,2.381,0,1,1,1.919-2.767,2.381,2.381,0,0,1-1.919,2.767\" transform=\"translate(-943.336 -669.466)\" fill=\"#d0d0d0\"></path>\r\n                    <path id=\"Path_944\" data-name=\"Path 944\" d=\"M951.562,677.932a.3.3,0,1,1,.24-.346.3.3,0,0,1-.24.346\" transform=\"translate(-949.128 -675.257)\" fill=\"#fff\"></path></g>\r\n                    <g id=\"Group_968\" data-name=\"Group 968\" transform=\"translate(33.665 0)\"><path id=\"Path_945\" data-name=\"Path 945\" d=\"M880.187,609.034a2.381,2.381,0,1,1,1.846,2.816,2.381,2.381,0,0,1-1.846-2.816\" transform=\"translate(-880.137 -607.138)\" fill=\"#d0d0d0\"></path>\r\n                    <path id=\"Path_946\" data-name=\"Path 946\" d=\"M888.019,615.251a.3.3,0,1,1,.231.352.3.3,0,0,1-.231-.352\" transform=\"translate(-885.929 -612.93)\" fill=\"#fff\"></path></g>\r\n                    <g id=\"Group_970\" data-name=\"Group 970\" transform=\"translate(50.107 0)\"><path id=\"Path_954\" data-name=\"Path 954\" d=\"M946.141,674.19a2.381,2.381,0,1,1,1.919-2.767,2.381,2.381,0,0,1-1.919,2.767\" transform=\"translate(-943.336 -669.466)\" fill=\"#d0d0d0\"></path>\r\n                    <path id=\"Path_955\" data-name=\"Path 955\" d=\"M951.562,677.932a.3.3,0,1,1,.24-.346.3.3,0,0,1-.24.346\" transform=\"translate(-949.128 -675.257)\" fill=\"#fff\"></path></g></svg></div></div></div>\r\n    <br>\r\n    ");

            // Table group
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "monthly-climbers-table-group");

            // renderChart starts as false, so the first render always shows the spinner and the
            // loading message. The table appears only after OnAfterRenderAsync or the state
            // handler holds a non-empty list.
            if (!renderChart)
            {
                // Loading spinner
                builder.OpenComponent<Row>(5);
                // The lambda is cast to RenderFragment because AddAttribute takes an object, and a
                // bare lambda has no delegate type to match the Row's ChildContent parameter.
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<Card>(7);
                    rowBuilder.AddAttribute(8, "Bordered", false);
                    rowBuilder.AddAttribute(9, "Class", "installation-statistics-card-clear data-load");
                    rowBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        // The eight empty child divs are what the lds-roller CSS classes style;
                        // the markup has no other content.
                        cardBuilder.AddMarkupContent(11, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                    }));
                    rowBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(12, "\r\n            ");

                // Loading message
                builder.OpenComponent<Row>(13);
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<Card>(15);
                    rowBuilder.AddAttribute(16, "Bordered", false);
                    rowBuilder.AddAttribute(17, "Class", "installation-statistics-card-clear data-load");
                    rowBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        cardBuilder.AddMarkupContent(19, "<p>Loading Data...</p>");
                    }));
                    rowBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Climbers table
                builder.OpenComponent<Table<MonthlyLocalAuthorityClimbersRecord>>(20);
                builder.AddAttribute(21, "Bordered", false);
                // The list reference itself is handed to the table. The state handler replaces
                // monthlyClimbers with a new list instead of changing it in place, and the next
                // render passes that new reference.
                builder.AddAttribute(22, "DataSource", monthlyClimbers);
                // With pagination hidden and PageSize set to 400, up to 400 rows sit on the single
                // page, scrolled inside a 378px body.
                builder.AddAttribute(23, "HidePagination", true);
                builder.AddAttribute(24, "ScrollY", "378px");
                builder.AddAttribute(25, "PageSize", 400);
                builder.AddAttribute(26, "Class", "monthly-climbers-table");
                builder.AddAttribute(27, "Size", TableSize.Small);
                // The table calls this template once for each record to produce its columns, so
                // the three columns below are rebuilt for every row and read their values from
                // that record.
                builder.AddAttribute(28, "ChildContent", (RenderFragment<MonthlyLocalAuthorityClimbersRecord>)(record => columnsBuilder =>
                {
                    // Local authority column
                    columnsBuilder.OpenComponent<Column<string>>(29);
                    columnsBuilder.AddAttribute(30, "Width", "110");
                    columnsBuilder.AddAttribute(31, "Align", ColumnAlign.Left);
                    columnsBuilder.AddAttribute(32, "TitleTemplate", localAuthorityColumnTitle);
                    // Field, FieldChanged and FieldExpression form the same triple that
                    // @bind-Field would produce. FieldChanged writes an edited value back into the
                    // record, and the expression names the bound property for the column.
                    columnsBuilder.AddAttribute(33, "Field", record.LocalAuthorityName);
                    columnsBuilder.AddAttribute(34, "FieldChanged", EventCallback.Factory.Create<string>(this, value => { record.LocalAuthorityName = value; }));
                    columnsBuilder.AddAttribute(35, "FieldExpression", (Expression<Func<string>>)(() => record.LocalAuthorityName));
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(36, "\r\n                    ");

                    // Installation percentage column
                    columnsBuilder.OpenComponent<Column<double>>(37);
                    columnsBuilder.AddAttribute(38, "Width", "85");
                    columnsBuilder.AddAttribute(39, "Align", ColumnAlign.Left);
                    columnsBuilder.AddAttribute(40, "TitleTemplate", installationColumnTitle);
                    // The generic argument must match the property type, because Column<double>
                    // declares Field as double.
                    columnsBuilder.AddAttribute(41, "Field", record.InstallationPercentage);
                    columnsBuilder.AddAttribute(42, "FieldChanged", EventCallback.Factory.Create<double>(this, value => { record.InstallationPercentage = value; }));
                    columnsBuilder.AddAttribute(43, "FieldExpression", (Expression<Func<double>>)(() => record.InstallationPercentage));
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(44, "\r\n                    ");

                    // Percentage increase column
                    columnsBuilder.OpenComponent<Column<double>>(45);
                    columnsBuilder.AddAttribute(46, "Width", "65");
                    columnsBuilder.AddAttribute(47, "Align", ColumnAlign.Left);
                    columnsBuilder.AddAttribute(48, "TitleTemplate", increaseColumnTitle);
                    // This uses the same binding triple as the other columns, here on
                    // PercentageIncrease, with increaseColumnTitle as its header.
                    columnsBuilder.AddAttribute(49, "Field", record.PercentageIncrease);
                    columnsBuilder.AddAttribute(50, "FieldChanged", EventCallback.Factory.Create<double>(this, value => { record.PercentageIncrease = value; }));
                    columnsBuilder.AddAttribute(51, "FieldExpression", (Expression<Func<double>>)(() => record.PercentageIncrease));
                    columnsBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // These calls close the table group div opened at sequence 3 and then the
            // visualisation div opened at sequence 0. Both branches above close their own
            // components, so these calls balance whichever branch ran.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(52, " \r\n<br>\r\n<br>\r\n");

            // Information and download buttons
            builder.OpenComponent<Row>(53);
            // The buttons row sits outside the div whose id is visualisationID, so it is not part
            // of the element that the JavaScript calls are given.
            builder.AddAttribute(54, "Class", "download-interaction-buttons");
            builder.AddAttribute(55, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                // Information popover
                rowBuilder.OpenComponent<Col>(56);
                // Col.Span is a OneOf<string, int>, so the int is cast to that type. Two spans of
                // 12 split the row into equal halves of AntDesign's 24-column grid.
                rowBuilder.AddAttribute(57, "Span", (OneOf<string, int>)12);
                rowBuilder.AddAttribute(58, "ChildContent", (RenderFragment)(colBuilder =>
                {
                    colBuilder.OpenElement(59, "div");
                    colBuilder.AddAttribute(60, "class", "popover-dark popover-information-dark");
                    colBuilder.OpenComponent<Button>(61);
                    colBuilder.AddAttribute(62, "Class", "information-button-dark");
                    colBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddMarkupContent(64, "<h1>i</h1>");
                    }));
                    colBuilder.CloseComponent();
                    colBuilder.AddMarkupContent(65, "\r\n            ");
                    colBuilder.AddMarkupContent(66, "<ul><li>\r\n                Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut \r\n                labore et dolore magna aliqua. Lectus vestibulum mattis ullamcorper velit sed. Quis commodo odio \r\n                aenean sed adipiscing diam.\r\n                </li></ul>");
                    colBuilder.CloseElement();
                }));
                rowBuilder.CloseComponent();
                rowBuilder.AddMarkupContent(67, "\r\n    ");

                // Download popover
                rowBuilder.OpenComponent<Col>(68);
                rowBuilder.AddAttribute(69, "Span", (OneOf<string, int>)12);
                rowBuilder.AddAttribute(70, "ChildContent", (RenderFragment)(colBuilder =>
                {
                    colBuilder.OpenElement(71, "div");
                    colBuilder.AddAttribute(72, "class", "popover-dark popover-download-dark");
                    colBuilder.OpenComponent<Button>(73);
                    colBuilder.AddAttribute(74, "Class", "download-button-dark");
                    colBuilder.AddAttribute(75, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddMarkupContent(76, "<img width=\"30\" src=\"images/download-icon.png\">");
                    }));
                    colBuilder.CloseComponent();
                    colBuilder.AddMarkupContent(77, "\r\n            ");
                    colBuilder.OpenElement(78, "ul");

                    colBuilder.OpenElement(79, "li");
                    colBuilder.OpenElement(80, "a");
                    // EventCallback.Factory.Create, with this as the receiver, makes the component
                    // re-render once the handler's task completes.
                    colBuilder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installationGrowthTableDownloadImageButtonOnClick));
                    colBuilder.AddContent(82, "Download Image");
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                    colBuilder.AddMarkupContent(83, "\r\n                ");

                    colBuilder.OpenElement(84, "li");
                    colBuilder.OpenElement(85, "a");
                    // The CSV link exports monthlyClimbers as it stands at click time. While a
                    // fetch is in progress, that is the empty list set by the state handler.
                    colBuilder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installationGrowthTableDownloadCSVButtonOnClick));
                    colBuilder.AddContent(87, "Download Data");
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();

                    // These calls close the ul and then the popover div, in the reverse of their
                    // opening order.
                    colBuilder.CloseElement();
                    colBuilder.CloseElement();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion

        /// <summary>
        /// When the component has rendered
        /// </summary>
        /// <param name="firstRender">Is the first render</param>
        /// <returns>Task</returns>
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // Check for first render
            if (firstRender == true)
            {
                // Update the chart areas
                monthlyClimbers = await InstallationStatisticsService.GetMonthlyLocalAuthorityClimbersRecords(AppState.GetFilterSettings());
            }

            // This check runs after every render, not only the first. When the first fetch
            // returns, say, 12 records, renderChart becomes true and a second render shows the
            // table. The call after that finds renderChart already true and stops, so the cycle
            // ends. A null or empty result leaves the spinner in place and triggers no further
            // render.
            if (monthlyClimbers != null && monthlyClimbers.Count() > 0 && renderChart == false)
            {
                renderChart = true;

                // StateHasChanged is needed here because work done in OnAfterRenderAsync does not
                // schedule another render by itself.
                StateHasChanged();
            }
        }

        #region Download Buttons

        /// <summary>
        /// Downloads the visualisation as a PDF file
        /// </summary>
        /// <param name="args">Mouse event arguments</param>
        /// <returns>Async task</returns>
        async Task installationGrowthTableDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            // Download the PDF file
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile",
                fileName + "_pdf",
                visualisationID,
                decorationIDs,
                isLightTheme);
        }

        /// <summary>
        /// Raises the click event of the download data link
        /// </summary>
        /// <param name="args">Mouse event arguments</param>
        /// <returns>Async task</returns>
        async Task installationGrowthTableDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            // Convert the view data to a CSV byte stream
            var csvByteStream = DataExportService.ConvertDataRecordsToByteStream(monthlyClimbers);

            // Set the mime type
            string mime = "text/csv";

            // Download the CSV file
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.csv", mime, csvByteStream);
        }

        /// <summary>
        /// Raises the click event of the download image link
        /// </summary>
        /// <param name="args">Mouse event arguments</param>
        /// <returns>Async task</returns>
        async Task installationGrowthTableDownloadImageButtonOnClick(MouseEventArgs args)
        {
            // Download the image file
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation",
                fileName + "_image",
                visualisationID,
                decorationIDs,
                isLightTheme,
                AppState.GetFilterSettings());
        }

        #endregion

        #region Event Handlers

        // Initialise the component
        protected override void OnInitialized()
        {
            // The async Task method is wrapped in an Action so that it fits the event's delegate
            // type, and the event does not wait for it. The delegate is stored so that Dispose can
            // remove this exact instance.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        // Clear the component
        void IDisposable.Dispose()
        {
            // The stored delegate must be used here. A new lambda would be a different instance,
            // leaving the handler attached and keeping this component reachable through AppState.
            AppState.StateChanged -= stateChangedHandler;
        }

        // Application state has changed event handler
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Check for self change
            if (Source != this)
            {
                // Record the current counter
                var filterChangeCount = AppState.FilterChangeCount;

                // Delay the update
                await Task.Delay(AppState.FilterThrottleTime);

                // Check the identifiers
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // Check the property
                    if (Property.StartsWith("Filtered") || Property.EndsWith("Date") == true)
                    {
                        // Reset the data
                        renderChart = false;
                        // This is reached only after the debounce. Each call stores
                        // FilterChangeCount, waits FilterThrottleTime, and continues only if the
                        // count is still the same. For example, if two calls store 5 and 6 and the
                        // count is 6 after the delay, the first stops and only the second
                        // continues. Changes raised by this component itself are ignored. Property
                        // names that neither start with Filtered nor end with Date skip this block
                        // and only re-render with the current list.
                        monthlyClimbers = new List<MonthlyLocalAuthorityClimbersRecord>();
                        // This render shows the spinner, because renderChart and the list were
                        // cleared just above. InvokeAsync runs StateHasChanged on the renderer's
                        // dispatcher, since code after Task.Delay may resume outside it.
                        await InvokeAsync(StateHasChanged);

                        // The filter settings are read after the delay, so the request uses the
                        // latest settings rather than those in effect when the event fired.
                        var response = await InstallationStatisticsService.GetMonthlyLocalAuthorityClimbersRecords(AppState.GetFilterSettings());
                        // A filter change made during the request has its own fetch, so this older
                        // answer is dropped rather than shown over the newer one.
                        if (filterChangeCount != AppState.FilterChangeCount)
                            return;
                        // If the response is null, renderChart stays false and the final render
                        // check below is skipped, so the spinner from the earlier render remains.
                        // An empty list renders again but still shows the spinner.
                        monthlyClimbers = response;
                        // Update the chart once the new data has arrived
                        renderChart = monthlyClimbers != null && monthlyClimbers.Count() > 0;
                    }

                    // Check the chart has been loaded
                    if(monthlyClimbers != null)
                    {
                        // Update the component
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
        }       

        #endregion
    }
}
