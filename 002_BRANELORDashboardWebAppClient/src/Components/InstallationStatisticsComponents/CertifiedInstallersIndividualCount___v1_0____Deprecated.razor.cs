/*
 * Shows a live count of active individual installers for the current dashboard filters, fetched
 * through the injected statistics service. The whole component is one Row holding a Card with two
 * CardGrid cells, one with the number and one with a fixed title. The CSS class of the number cell
 * depends on AppState's expanded-layout setting. The first render triggers the initial fetch.
 * After that, each AppState change raised by another component clears the figure and fetches again
 * once the filter change count has stayed the same for the throttle period. A dash stands in for
 * the number until data arrives.
 */
using System;
using System.Threading.Tasks;
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    public class CertifiedInstallersIndividualCount___v1_0___deprecated : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null until a fetch returns a record, and set back to null while a refetch is running; it
        /// is dereferenced only when renderCountFigure is true.
        /// </summary>
        private ActiveInstallersRecord individualActiveInstallers;

        /// <summary>
        /// Holds the exact delegate that OnInitialized subscribed, because removing an event
        /// handler needs the same instance.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Read during rendering but updated only in OnAfterRenderAsync, so a change in AppState
        /// takes effect one render late.
        /// </summary>
        private bool ShowExpandedCertificationCountComponent { get; set; }

        private bool renderCountFigure { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "ChildContent", new RenderFragment(RenderCounterRow));
            builder.CloseComponent();
        }

        private void RenderCounterRow(RenderTreeBuilder builder)
        {
            // The expanded layout keeps the left border on the number cell; otherwise
            // no-left-border is added. The two region numbers keep the branches apart when
            // diffing.
            if (ShowExpandedCertificationCountComponent)
            {
                builder.OpenRegion(0);
                RenderCounterCard(builder, "total-active-installers-counter");
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(1);
                RenderCounterCard(builder, "total-active-installers-counter no-left-border");
                builder.CloseRegion();
            }
        }

        private void RenderCounterCard(RenderTreeBuilder builder, string counterClass)
        {
            // The lambda captures counterClass, so the CSS class chosen in RenderCounterRow
            // reaches the number cell when the Card renders its child content.
            RenderFragment cardContent = cardBuilder =>
            {
                cardBuilder.OpenComponent<CardGrid>(0);
                cardBuilder.AddAttribute(1, "Style", "text-align:left");
                cardBuilder.AddAttribute(2, "Class", counterClass);
                cardBuilder.AddAttribute(3, "Hoverable", false);
                cardBuilder.AddAttribute(4, "ChildContent", new RenderFragment(RenderCountFigure));
                cardBuilder.CloseComponent();
                cardBuilder.AddMarkupContent(5, "\r\n            ");
                cardBuilder.OpenComponent<CardGrid>(6);
                cardBuilder.AddAttribute(7, "Style", "text-align:left");
                cardBuilder.AddAttribute(8, "Class", "total-active-installers-counter-title");
                cardBuilder.AddAttribute(9, "Hoverable", false);
                cardBuilder.AddAttribute(10, "ChildContent", new RenderFragment(titleBuilder => titleBuilder.AddMarkupContent(0, "<div>BRANELOR Certified Individual Contractors Total</div>")));
                cardBuilder.CloseComponent();
            };

            builder.OpenComponent<Card>(0);
            builder.AddAttribute(1, "Bordered", false);
            builder.AddAttribute(2, "Class", "installation-statistics-card-clear counter-card");
            builder.AddAttribute(3, "ChildContent", cardContent);
            builder.CloseComponent();
        }

        private void RenderCountFigure(RenderTreeBuilder builder)
        {
            if (renderCountFigure)
            {
                builder.OpenElement(0, "div");
                // N0 formats with group separators and no decimals for the current culture; for
                // example, 1500 becomes "1,500" under en-US.
                builder.AddContent(1, individualActiveInstallers.Count.ToString("N0"));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(2, "<div>-</div>");
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            ShowExpandedCertificationCountComponent = AppState.ShowExpandedTotalCountsComponent;

            if (firstRender)
            {
                // The fetch runs only on the first render; afterwards the data comes from
                // AppState_StateChanged.
                individualActiveInstallers = await InstallationStatisticsService.GetActiveIndividualInstallersRecords(AppState.GetFilterSettings());
            }
            // The flag is turned on before StateHasChanged, so the next OnAfterRenderAsync sees it
            // set and does not request another render.
            if (individualActiveInstallers != null && !renderCountFigure)
            {
                renderCountFigure = true;
                StateHasChanged();
            }
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Changes raised by this component are ignored.
            if (Source != this)
            {
                // The count is saved before the delay and compared after it. Any change during
                // FilterThrottleTime makes them differ, so only the handler for the latest change
                // goes on to fetch.
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // The figure is cleared and re-rendered through InvokeAsync, so the dash shows
                    // while the service call is pending.
                    renderCountFigure = false;
                    individualActiveInstallers = null;
                    await InvokeAsync(StateHasChanged);
                    var response = await InstallationStatisticsService.GetActiveIndividualInstallersRecords(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    individualActiveInstallers = response;
                    // With a null response the flag stays false and no render is requested, so the
                    // dash remains.
                    renderCountFigure = individualActiveInstallers != null;

                    if (individualActiveInstallers != null)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
        }


        protected override void OnInitialized()
        {
            // The handler is subscribed here and removed in Dispose, so each component instance
            // holds exactly one subscription while it is alive.
            stateChangedHandler = async (Source, Property) => { await AppState_StateChanged(Source, Property); };
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }


        [Inject] AppState AppState { get; set; } = null!;
        [Inject] IInstallationStatisticsService InstallationStatisticsService { get; set; } = null!;
    }
}
