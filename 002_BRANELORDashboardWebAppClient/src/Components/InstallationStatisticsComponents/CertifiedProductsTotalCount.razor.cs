/*
 * Shows the filtered count of active products as one large figure, with a title card and an
 * information popover below it. The count is loaded after the first render and again after each
 * filter change raised by another component. Until a value arrives, and while a reload runs, the
 * card shows a dash. OnInitialized subscribes to AppState.StateChanged and Dispose removes the
 * same delegate, so the handler runs only while the component is live. renderCountFigure decides
 * what BuildRenderTree draws and is set true only when totalActiveProducts holds a record.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class CertifiedProductsTotalCount : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null before the first fetch returns, while a reload is in flight, and when the service
        /// returns null.
        /// </summary>
        private ActiveProductsRecord? totalActiveProducts;

        /// <summary>
        /// Kept in a field so Dispose can remove the very delegate instance that OnInitialized
        /// added.
        /// </summary>
        private Action<ComponentBase, string>? stateChangedHandler;

        [Inject]
        private AppState AppState { get; set; } = default!;

        [Inject]
        private IInstallationStatisticsService InstallationStatisticsService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integer arguments are sequence numbers that Blazor's diff uses to match frames
            // between renders, so they stay literal and rise in source order.
            builder.OpenComponent<AntDesign.Row>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<AntDesign.Card>(2);
                rowBuilder.AddAttribute(3, "Bordered", false);
                rowBuilder.AddAttribute(4, "Class", "installation-statistics-card-clear counter-card");
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    if (renderCountFigure)
                    {
                        cardBuilder.OpenElement(6, "div");
                        cardBuilder.AddAttribute(7, "class", "total-active-products-counter-v2");
                        // The ! holds because renderCountFigure is true only after a non-null
                        // record has been stored, and it is cleared before the record is set to
                        // null. N0 groups thousands with no decimals, so 12345 shows as 12,345 in
                        // a culture that uses commas.
                        cardBuilder.AddContent(8, totalActiveProducts!.Count.ToString("N0"));
                        cardBuilder.CloseElement();
                    }
                    else
                    {
                        cardBuilder.AddMarkupContent(9, "<div class=\"total-active-products-counter-v2\">-</div>");
                    }
                }
                ));
                rowBuilder.CloseComponent();
            }
            ));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n");
            builder.OpenComponent<AntDesign.Row>(11);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<AntDesign.Card>(13);
                rowBuilder.AddAttribute(14, "Bordered", false);
                rowBuilder.AddAttribute(15, "Class", "installation-statistics-card-clear counter-card");
                rowBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.AddMarkupContent(17, "<div class=\"total-active-products-counter-title-v2\">BRANELOR Certified Products Total</div>");
                }
                ));
                rowBuilder.CloseComponent();
            }
            ));
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\r\n<br>\r\n<br>\r\n");
            builder.OpenComponent<AntDesign.Row>(19);
            builder.AddAttribute(20, "Class", "download-interaction-buttons no-background-download-buttons");
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<AntDesign.Col>(22);
                // AntDesign rows have 24 columns, so a span of 12 with an offset of 12 puts the
                // information button in the right half.
                rowBuilder.AddAttribute(23, "Span", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(24, "Offset", (OneOf.OneOf<string, int>)12);
                rowBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(colBuilder =>
                {
                    colBuilder.OpenElement(26, "div");
                    colBuilder.AddAttribute(27, "class", "popover-dark popover-information-dark");
                    colBuilder.OpenComponent<AntDesign.Button>(28);
                    colBuilder.AddAttribute(29, "Class", "information-button-dark");
                    colBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddMarkupContent(31, "<h1>i</h1>");
                    }
                    ));
                    colBuilder.CloseComponent();
                    colBuilder.AddMarkupContent(32, "\r\n            ");
                    colBuilder.AddMarkupContent(33, "<ul><li>\r\n                    These BRANELOR contractor and product totals represent a snapshot of how many contractors or products were certified at the end of the timescale selected. BRANELOR certified product totals refer to product listings in the MID.\r\n                </li></ul>");
                    colBuilder.CloseElement();
                }
                ));
                rowBuilder.CloseComponent();
            }
            ));
            builder.CloseComponent();
        }

        private bool renderCountFigure { get; set; } = false;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {

                totalActiveProducts = await InstallationStatisticsService.GetActiveIndividualProductsRecord(AppState.GetFilterSettings());
            }
            // A null first fetch leaves the dash until the next filter change. Once the flag is
            // true, the render that StateHasChanged causes skips this block, which stops a render
            // loop.
            if (totalActiveProducts != null && renderCountFigure == false)
            {
                renderCountFigure = true;

                StateHasChanged();
            }
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                // Each event reads the counter, waits out the throttle time, and goes on only if
                // no further change came meanwhile. If changes bring the counter to 5, 6 and 7 in
                // quick order, the first two handlers find 7 after their wait and stop, so only
                // the last one fetches.
                var filterChangeCount = AppState.FilterChangeCount;

                await Task.Delay(AppState.FilterThrottleTime);

                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // Clearing first makes the next render show the dash while the request runs.
                    renderCountFigure = false;

                    totalActiveProducts = null;

                    await InvokeAsync(StateHasChanged);

                    var response = await InstallationStatisticsService.GetActiveIndividualProductsRecord(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    totalActiveProducts = response;

                    // The flag stays false when the fetch returned null, so any later render
                    // shows the dash.
                    renderCountFigure = totalActiveProducts != null;

                    // On null no second render is asked for, since the one above already shows the
                    // dash.
                    if (totalActiveProducts != null)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // The lambda adapts the Task-returning handler to the event's Action type. The raiser
            // does not wait on it, so several handlers can run at once, and the FilterChangeCount
            // checks settle which one takes effect.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        /// <summary>
        /// Blazor calls this when the component leaves the page; unsubscribing stops the event from
        /// keeping and calling the removed component.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
