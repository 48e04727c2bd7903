/*
 * Builds the Scheme Insights page at /SchemeInsights by writing the Blazor render tree by hand
 * from AntDesign rows, columns and cards, each card holding one metrics component. BuildRenderTree
 * lays out five rows, using Chart to make a fragment for a component type and CardColumn to wrap a
 * fragment in a column and a borderless card. A layout flag copied from the shared AppState
 * decides whether the technology breakdown chart and the manufacturers table share one row.
 * OnInitialized subscribes to AppState change events, the handler re-reads that flag when the
 * browser dimension changes and re-renders, and Dispose removes the same delegate.
 */
using System;
using System.Threading.Tasks;
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Components.BRANELORMetricsComponents;
using BRANELOR.Dashboard.WebApp.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Pages { 
    /// <summary>
    /// Class used for handling the Scheme Insights page of BRANELOR WebApp. The page shows a high level overview of the installations and installers on the platform.
    /// </summary>
    [Route("/SchemeInsights")]
    public class BRANELORMetrics : ComponentBase, IDisposable{
        [Inject] AppState AppState { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Read on every render to pick the column span; set from AppState during initialization
        /// and again whenever BrowserDimension changes.
        /// </summary>
        bool ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow { get; set; } = false;
        /// <summary>
        /// Kept in a field so Dispose can remove the exact delegate instance that was added; a
        /// newly written lambda would be a different delegate and would not unsubscribe.
        /// </summary>
        Action<ComponentBase, string> StateChangedHandler;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer's diff can match the same frames
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "ChildContent", CardColumn("installation-statistics-column", "branelor-metrics-card-clear",
                title => title.AddMarkupContent(0, "<h1 class=\"branelor-metrics-page-title\">Scheme Insights</h1>")));
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\r\n");

            builder.OpenComponent<Row>(3);
            // Two half-width columns share the row; two full-width ones wrap one under the other.
            int span = ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow ? 12 : 24;
            // The + combines the two fragments into one multicast delegate, so invoking it renders
            // the chart column and then the table column, in that order.
            builder.AddAttribute(4, "ChildContent", CardColumn("branelor-metrics-column", "branelor-metrics-card", Chart<TechnologyBreakdownChart>(), span)
                + CardColumn("branelor-metrics-column", "branelor-metrics-card", Chart<CommonManufacturersTable>(), span));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n");

            builder.OpenComponent<Row>(6);
            // The maps component is placed straight into the row, with no column or card around
            // it.
            builder.AddAttribute(7, "ChildContent", Chart<InstallersLocationMaps>());
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n<br>\r\n<br>\r\n");

            builder.OpenComponent<Row>(9);
            builder.AddAttribute(10, "ChildContent", CardColumn("branelor-metrics-column", "branelor-metrics-card", Chart<NewInstallersChart>()));
            builder.CloseComponent();
            builder.AddMarkupContent(11, "\r\n<br>\r\n");

            builder.OpenComponent<Row>(12);
            builder.AddAttribute(13, "ChildContent", CardColumn("branelor-metrics-column", "branelor-metrics-card", Chart<ActiveInstallersTimelineChart>()));
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\r\n\r\n\r\n");
            // The inline style block sets the page's layout background colour.
            builder.AddMarkupContent(15, "<style>\r\n.ant-layout{\r\n    background: #F0F0F0;\r\n}\r\n</style>");
        }

        /// <summary>
        /// Renders one instance of the given component type with no parameters.
        /// </summary>
        static RenderFragment Chart<TChart>() where TChart : notnull, IComponent => chart => {
            chart.OpenComponent<TChart>(0);
            chart.CloseComponent();
        };

        /// <summary>
        /// Wraps content in a column (full width by default: 24 is the whole grid span) holding a
        /// borderless card. Sequence numbers inside the fragment restart at 0 because each fragment
        /// has its own sequence space.
        /// </summary>
        static RenderFragment CardColumn(string columnClass, string cardClass, RenderFragment content, int span = 24) => row => {
            row.OpenComponent<Col>(0);
            // Col's Span parameter is typed OneOf<string, int>, so the int is cast explicitly; for
            // example, 12 covers half of the 24-unit grid.
            row.AddAttribute(1, "Span", (OneOf<string, int>)span);
            row.AddAttribute(2, "Class", columnClass);
            row.AddAttribute(3, "ChildContent", (RenderFragment)(column => {
                column.OpenComponent<Card>(4);
                column.AddAttribute(5, "Bordered", false);
                column.AddAttribute(6, "Class", cardClass);
                column.AddAttribute(7, "ChildContent", content);
                column.CloseComponent();
            }));
            row.CloseComponent();
        };

        protected override async Task OnInitializedAsync() {
            ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow = AppState.ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow;
            await Task.CompletedTask;
        }
        async Task AppState_StateChanged(ComponentBase Source, string Property) {
            // Ignores changes this component raised itself; a property other than BrowserDimension
            // leaves the flag alone but still triggers a re-render.
            if (Source != this) {
                if (Property == nameof(AppState.BrowserDimension)) {
                    ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow = AppState.ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow;
                }
                // InvokeAsync runs StateHasChanged on the component's renderer context, since the
                // event can be raised from outside this component.
                await InvokeAsync(StateHasChanged);
            }
        }
        /// <summary>
        /// Blazor calls this before OnInitializedAsync, so the subscription is in place before the
        /// flag is first copied.
        /// </summary>
        protected override void OnInitialized() {            
            // Wraps the Task-returning handler to fit the Action signature that the event expects.
            StateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += StateChangedHandler;
        }

        void IDisposable.Dispose() {            
            // Removing the stored delegate stops AppState from calling into this component once it
            // is disposed.
            AppState.StateChanged -= StateChangedHandler;
        }
    }
}
