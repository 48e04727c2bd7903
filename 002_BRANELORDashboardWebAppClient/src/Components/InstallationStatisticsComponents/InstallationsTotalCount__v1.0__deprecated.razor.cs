/*
 * Shows the filtered total of installations and its title as two left-aligned, non-hoverable
 * AntDesign grid cells inside a single card. The total is fetched after the first render, and a
 * dash is shown until a record is held. Each time another component raises AppState.StateChanged,
 * the total is fetched again after a throttle wait. renderCountFigure is set true only with a
 * record present, and the handler added in OnInitialized is removed in Dispose.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class InstallationsTotalCount___v1_0___deprecated : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null before the first fetch completes, during a reload, and when the service returns
        /// null.
        /// </summary>
        private TotalInstallationsRecord? totalInstallations;

        private Action<ComponentBase, string>? stateChangedHandler;

        [Inject]
        private AppState AppState { get; set; } = default!;

        [Inject]
        private IInstallationStatisticsService InstallationStatisticsService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Row>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<AntDesign.Card>(2);
                rowBuilder.AddAttribute(3, "Bordered", false);
                rowBuilder.AddAttribute(4, "Class", "installation-statistics-card-clear counter-card");
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    // The first grid cell holds either the formatted total or a dash; the second
                    // holds the fixed title.
                    cardBuilder.OpenComponent<AntDesign.CardGrid>(6);
                    cardBuilder.AddAttribute(7, "Style", "text-align:left");
                    cardBuilder.AddAttribute(8, "Class", "total-installations-counter");
                    cardBuilder.AddAttribute(9, "Hoverable", false);
                    cardBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(gridBuilder =>
                    {
                        if (renderCountFigure)
                        {
                            gridBuilder.OpenElement(11, "div");
                            // The ! relies on renderCountFigure being true only after a record was
                            // stored. N0 prints the count with the culture's group separators and
                            // no decimals, so 9876 may read 9,876.
                            gridBuilder.AddContent(12, totalInstallations!.Count.ToString("N0"));
                            gridBuilder.CloseElement();
                        }
                        else
                        {
                            gridBuilder.AddMarkupContent(13, "<div>-</div>");
                        }
                    }
                    ));
                    cardBuilder.CloseComponent();
                    cardBuilder.AddMarkupContent(14, "\r\n        ");
                    cardBuilder.OpenComponent<AntDesign.CardGrid>(15);
                    cardBuilder.AddAttribute(16, "Style", "text-align:left");
                    cardBuilder.AddAttribute(17, "Class", "total-installations-counter-title");
                    cardBuilder.AddAttribute(18, "Hoverable", false);
                    cardBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(gridBuilder =>
                    {
                        gridBuilder.AddMarkupContent(20, "<div>BRANELOR Certified Installations Total</div>");
                    }
                    ));
                    cardBuilder.CloseComponent();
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
            // Without the flag check, the StateHasChanged below would start another after-render
            // pass that calls it again; with it, the second pass does nothing.
            if (totalInstallations != null && renderCountFigure == false)
            {
                renderCountFigure = true;

                StateHasChanged();
            }
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Changes raised by this component itself are ignored.
            if (Source != this)
            {
                // Debounce: the counter is read, the throttle time waited out, and the reload
                // happens only if no later change moved the counter in the meantime.
                var filterChangeCount = AppState.FilterChangeCount;

                await Task.Delay(AppState.FilterThrottleTime);

                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // Both fields are cleared and a render requested so the dash shows while the
                    // request runs; InvokeAsync routes StateHasChanged through the component's
                    // dispatcher.
                    renderCountFigure = false;

                    totalInstallations = null;

                    await InvokeAsync(StateHasChanged);

                    var response = await InstallationStatisticsService.GetTotalInstallationsCountRecord(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    totalInstallations = response;

                    // This flag stays false when the result is null, so a later render shows
                    // the dash.
                    renderCountFigure = totalInstallations != null;

                    // On a null result no render is asked for, as the dash is already shown.
                    if (totalInstallations != null)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // The async lambda adapts the handler to the event's Action type, so the raiser
            // returns without waiting for the fetch.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Unsubscribing lets the event stop referencing and calling this component after
            // Blazor disposes it.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
