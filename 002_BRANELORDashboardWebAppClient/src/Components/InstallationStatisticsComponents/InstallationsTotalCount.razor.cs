/*
 * Shows the filtered total of installations as one large figure above a title card. The total is
 * fetched after the first render and again, after a throttle wait, when another component raises
 * AppState.StateChanged. A dash stands in whenever no total is held. renderCountFigure picks
 * between figure and dash and is true only while totalInstallations holds a record, and the
 * subscription made in OnInitialized is removed in Dispose.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class InstallationsTotalCount : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null until a fetch returns, during a reload, and after a null result.
        /// </summary>
        private TotalInstallationsRecord? totalInstallations;

        private Action<ComponentBase, string>? stateChangedHandler;

        [Inject]
        private AppState AppState { get; set; } = default!;

        [Inject]
        private IInstallationStatisticsService InstallationStatisticsService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers here are literals that Blazor's diff uses to match frames across
            // renders.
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
                        cardBuilder.AddAttribute(7, "class", "total-installations-counter-v2");
                        // N0 adds the current culture's group separators and drops decimals, so
                        // 1234567 can show as 1,234,567. The ! rests on the flag being true only
                        // with a record held.
                        cardBuilder.AddContent(8, totalInstallations!.Count.ToString("N0"));
                        cardBuilder.CloseElement();
                    }
                    else
                    {
                        cardBuilder.AddMarkupContent(9, "<div class=\"total-installations-counter-v2\">-</div>");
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
                    cardBuilder.AddMarkupContent(17, "<div class=\"total-installations-counter-title-v2\">BRANELOR Certified Installations Total</div>");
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

                totalInstallations = await InstallationStatisticsService.GetTotalInstallationsCountRecord(AppState.GetFilterSettings());
            }
            // Sets the flag once a record exists and asks for the render that shows it. On the
            // render after that the flag is already true and nothing happens, and a null first
            // result keeps the dash until a filter change.
            if (totalInstallations != null && renderCountFigure == false)
            {
                renderCountFigure = true;

                StateHasChanged();
            }

        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                // The counter read before the wait tells whether a later filter change superseded
                // this one; only the handler for the last change in a burst gets past the check.
                var filterChangeCount = AppState.FilterChangeCount;

                await Task.Delay(AppState.FilterThrottleTime);

                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // The flag is cleared before the record so no render sees the flag set with a
                    // null record; the render here shows the dash during the request.
                    renderCountFigure = false;

                    totalInstallations = null;

                    await InvokeAsync(StateHasChanged);

                    var response = await InstallationStatisticsService.GetTotalInstallationsCountRecord(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    totalInstallations = response;

                    // The flag stays false if the fetch returned null, so the dash remains.
                    renderCountFigure = totalInstallations != null;

                    if (totalInstallations != null)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // Wraps the Task-returning handler as the Action the event expects; the raiser does
            // not await it.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
