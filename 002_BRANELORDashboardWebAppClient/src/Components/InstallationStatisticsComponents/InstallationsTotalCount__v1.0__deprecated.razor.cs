using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    /// <summary>
    /// This is the CardGrid layout of the installations total counter. Its data loading and
    /// filter-refresh logic are identical to InstallationsTotalCount.
    /// </summary>
    public class InstallationsTotalCount___v1_0___deprecated : ComponentBase, IDisposable
    {
        private TotalInstallationsRecord? totalInstallations;

        private Action<ComponentBase, string>? stateChangedHandler;

        [Inject]
        private AppState AppState { get; set; } = default!;

        [Inject]
        private IInstallationStatisticsService InstallationStatisticsService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<AntDesign.Row>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<AntDesign.Card>(2);
                __builder2.AddAttribute(3, "Bordered", false);
                __builder2.AddAttribute(4, "Class", "installation-statistics-card-clear counter-card");
                __builder2.AddAttribute(5, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<AntDesign.CardGrid>(6);
                    __builder3.AddAttribute(7, "Style", "text-align:left");
                    __builder3.AddAttribute(8, "Class", "total-installations-counter");
                    __builder3.AddAttribute(9, "Hoverable", false);
                    __builder3.AddAttribute(10, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        // The flag is set only after a completed fetch, so the null-forgiving
                        // access below assumes totalInstallations was loaded.
                        if (renderCountFigure)
                        {
                            __builder4.OpenElement(11, "div");
                            // "N0" gives culture-grouped whole numbers, so 5000 shows as "5,000".
                            __builder4.AddContent(12, totalInstallations!.Count.ToString("N0"));
                            __builder4.CloseElement();
                        }
                        else
                        {
                            __builder4.AddMarkupContent(13, "<div>-</div>");
                        }
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(14, "\r\n        ");
                    __builder3.OpenComponent<AntDesign.CardGrid>(15);
                    __builder3.AddAttribute(16, "Style", "text-align:left");
                    __builder3.AddAttribute(17, "Class", "total-installations-counter-title");
                    __builder3.AddAttribute(18, "Hoverable", false);
                    __builder3.AddAttribute(19, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(20, "<div>BRANELOR Certified Installations Total</div>");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }

        private bool renderCountFigure { get; set; } = false;

        /// <summary>
        /// The load is deferred until after the first render. The one-time flag flip prevents
        /// StateHasChanged from looping through this method.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {

                totalInstallations = await InstallationStatisticsService.GetTotalInstallationsCountRecord(AppState.GetFilterSettings());
            }
            if (totalInstallations != null && renderCountFigure == false)
            {
                renderCountFigure = true;

                StateHasChanged();
            }
        }

        /// <summary>
        /// This debounces filter changes. It acts only if no further change bumped
        /// FilterChangeCount during the throttle delay.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                var filterChangeCount = AppState.FilterChangeCount;

                await Task.Delay(AppState.FilterThrottleTime);

                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    renderCountFigure = false;

                    totalInstallations = null;

                    // The render is marshalled via InvokeAsync because the event handler is not
                    // guaranteed to run on the renderer's context.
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

                    if (totalInstallations != null)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            // The delegate is stored so Dispose can detach the same instance. Without that,
            // AppState would keep the disposed component subscribed.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
