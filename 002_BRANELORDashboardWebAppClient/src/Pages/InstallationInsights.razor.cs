/*
 * Builds the whole page in code. An AuthorizeView either renders BuildPage or, for a signed-out
 * user, navigates away. BuildPage stacks AntDesign rows of 24-span columns, and each column holds
 * a chart component with no parameters, optionally wrapped in a borderless card. Four layout flags
 * choose between wide and stacked arrangements; ReadLayoutFlags copies them from the shared
 * AppState at initialisation and again whenever another component reports a BrowserDimension
 * change. The page subscribes to AppState.StateChanged in OnInitialized and removes that same
 * delegate in Dispose.
 */
using System;
using System.Linq;
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents;
using BRANELOR.Dashboard.WebApp.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Pages {
    /// <summary>
    /// The Installation Insights page: totals, timelines, cost averages, property and ownership,
    /// uptake and the ranking tables of the installations passing the filters. Signed-out
    /// visitors are moved to the welcome page.
    /// </summary>
    [Route("/InstallationInsights")]
    public class InstallationInsights : ComponentBase, IDisposable {
        [Inject] AppState AppState { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        bool ShowNonExpandedStackedTotalCountsComponent { get; set; }
        bool ShowUptakeComponentsOnSingleRow { get; set; }
        bool ShowThreeInstallationRankingTablesOnSingleRow { get; set; }
        bool ShowHomeGrownEnergyAreaRankingTablesOnSingleRow { get; set; }
        /// <summary>
        /// Holds the exact delegate added to AppState.StateChanged. Dispose must remove this same
        /// instance, because a fresh lambda would not match and the page would stay subscribed
        /// after it is gone.
        /// </summary>
        Action<ComponentBase, string> StateChangedHandler;

        const string CardClass = "installation-statistics-card";

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<AuthorizeView>(0);
            // The authentication state passed in is not used; the authorized branch is simply the
            // page body.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildPage));
            // This branch is a fragment that navigates instead of emitting markup, so the redirect
            // happens when the renderer builds it. forceLoad false keeps it a client-side move,
            // and replace false adds a history entry.
            builder.AddAttribute(2, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => _ => NavigationManager.NavigateTo("Welcome", false, false)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n\r\n");
            // Rendered alongside the page, this style darkens the AntDesign layout background
            // while the page is in the document.
            builder.AddMarkupContent(4, "<style>\r\n.ant-layout{\r\n    background: #151515;\r\n}\r\n</style>");
        }

        void BuildPage(RenderTreeBuilder builder) {
            AddRow(builder, 0, Column(24, "branelor-metrics-card-clear",
                title => title.AddMarkupContent(0, "<h1 class=\"installation-insights-page-title\">Installation Insights</h1>")));

            var counts = new[] { Chart<InstallationsTotalCount>(), Chart<CertifiedInstallersTotalCount>(), Chart<CertifiedInstallersIndividualCount>(), Chart<CertifiedProductsTotalCount>() };
            // Spans add up to 24 per row. With the stacked flag each count takes 24 and sits on
            // its own line; otherwise 4 × 6 = 24 puts all four side by side.
            var countSpan = ShowNonExpandedStackedTotalCountsComponent ? 24 : 6;
            // The four counts share one card: an inner row is built inside the outer column's card
            // by calling AddRow again on the card's builder.
            AddRow(builder, 1, Column(24, CardClass, totals => AddRow(totals, 0, counts.Select(count => Column(countSpan, null, count)).ToArray())));

            AddRow(builder, 2, Column(24, CardClass, Chart<InstallationsTimelineChart>()));
            // These two render their own column and card.
            AddRow(builder, 3, Chart<AverageCostsTimelineCharts>());
            AddRow(builder, 4, Chart<PropertyAndOwnershipCharts>());

            // The uptake filters render their own cards.
            if (ShowUptakeComponentsOnSingleRow) {
                // 8 + 16 = 24, so the filters and the map share one row.
                AddRow(builder, 5, Column(8, null, Chart<InstallationUptakeFilters>()), Column(16, CardClass, Chart<InstallationUptakeMap>()));
            }
            else {
                AddRow(builder, 6, Column(24, null, Chart<InstallationUptakeFilters>()));
                AddRow(builder, 7, Column(24, CardClass, Chart<InstallationUptakeMap>()));
            }

            // The three-in-a-row flag wins over the two-in-a-row flag when both are set. 8 × 3 and
            // 12 × 2 each fill the 24 columns.
            if (ShowThreeInstallationRankingTablesOnSingleRow) {
                AddRow(builder, 8, Column(8, CardClass, Chart<MonthlyClimbersTable>()), Column(8, CardClass, Chart<TopHomeGrownEnergyAreas>()), Column(8, CardClass, Chart<BottomHomeGrownEnergyAreas>()));
            }
            else if (ShowHomeGrownEnergyAreaRankingTablesOnSingleRow) {
                AddRow(builder, 9, Column(24, CardClass, Chart<MonthlyClimbersTable>()));
                AddRow(builder, 10, Column(12, CardClass, Chart<TopHomeGrownEnergyAreas>()), Column(12, CardClass, Chart<BottomHomeGrownEnergyAreas>()));
            }
            else {
                AddRow(builder, 11, Column(24, CardClass, Chart<MonthlyClimbersTable>()));
                AddRow(builder, 12, Column(24, CardClass, Chart<TopHomeGrownEnergyAreas>()));
                AddRow(builder, 13, Column(24, CardClass, Chart<BottomHomeGrownEnergyAreas>()));
            }
        }

        /// <summary>
        /// Emits a component with no parameters; each reads its own data.
        /// </summary>
        static RenderFragment Chart<TChart>() where TChart : notnull, IComponent => chart => {
            chart.OpenComponent<TChart>(0);
            chart.CloseComponent();
        };

        /// <summary>
        /// A Row holding the given columns. The region gives each call site its own sequence space,
        /// so the layout branches above are never diffed against each other.
        /// </summary>
        static void AddRow(RenderTreeBuilder builder, int sequence, params RenderFragment[] columns) {
            // Inside the region, sequence numbers restart. Every row can therefore use 0 and 1
            // inside, and only the outer sequence must differ per call site, which is why the
            // branch rows carry the distinct numbers 5 to 13.
            builder.OpenRegion(sequence);
            builder.OpenComponent<Row>(0);
            // The columns run in the order given against the Row's child builder, so they appear
            // left to right in that order.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(row => {
                foreach (var column in columns) {
                    column(row);
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A column of the given span (of 24) holding the content in a borderless card of cardClass,
        /// or the content alone when cardClass is null.
        /// </summary>
        static RenderFragment Column(int span, string cardClass, RenderFragment content) => row => {
            row.OpenComponent<Col>(0);
            // Col.Span takes a OneOf of string or int, so the int is cast to select the int case.
            row.AddAttribute(1, "Span", (OneOf<string, int>)span);
            row.AddAttribute(2, "Class", "installation-statistics-column");
            // A null cardClass passes the content straight through as the column's child;
            // otherwise a new fragment wraps the content in a Card.
            row.AddAttribute(3, "ChildContent", cardClass == null ? content : (RenderFragment)(column => {
                column.OpenComponent<Card>(4);
                column.AddAttribute(5, "Bordered", false);
                column.AddAttribute(6, "Class", cardClass);
                column.AddAttribute(7, "ChildContent", content);
                column.CloseComponent();
            }));
            row.CloseComponent();
        };

        void ReadLayoutFlags() {
            ShowNonExpandedStackedTotalCountsComponent = AppState.ShowNonExpandedStackedTotalCountsComponent;
            ShowUptakeComponentsOnSingleRow = AppState.ShowUptakeComponentsOnSingleRow;
            ShowThreeInstallationRankingTablesOnSingleRow = AppState.ShowThreeInstallationRankingTablesOnSingleRow;
            ShowHomeGrownEnergyAreaRankingTablesOnSingleRow = AppState.ShowHomeGrownEnergyAreaRankingTablesOnSingleRow;
        }

        /// <summary>
        /// Ignores changes raised by this page itself; only BrowserDimension refreshes the layout
        /// flags, any other change just re-renders.
        /// </summary>
        async Task AppState_StateChanged(ComponentBase Source, string Property) {
            // Changes this page raised itself are skipped. Any other change triggers a re-render,
            // but only a BrowserDimension change re-reads the flags first, so the four flags are
            // refreshed only on that property.
            if (Source != this) {
                if (Property == nameof(AppState.BrowserDimension)) {
                    ReadLayoutFlags();
                }
                // InvokeAsync moves the re-render onto the renderer's context, because the event
                // may be raised from outside it.
                await InvokeAsync(StateHasChanged);
            }
        }

        protected override void OnInitialized() {
            ReadLayoutFlags();
            StateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            // The flags are read before subscribing, so the first render already uses the current
            // values from AppState.
            AppState.StateChanged += StateChangedHandler;
        }

        void IDisposable.Dispose() {
            AppState.StateChanged -= StateChangedHandler;
        }
    }
}
