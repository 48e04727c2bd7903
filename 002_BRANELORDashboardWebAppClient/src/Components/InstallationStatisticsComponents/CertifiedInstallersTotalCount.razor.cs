/*
 * Shows a live total of active installers for the current dashboard filters, fetched through the
 * injected statistics service. The output is one Row holding a Card, split into a number cell and
 * a title cell. The number cell's CSS class follows AppState's expanded-layout setting. The first
 * render triggers the first load. Later AppState changes raised by other components clear the
 * number and reload it, but only after the filter change count has held steady for
 * FilterThrottleTime. A dash is shown whenever no record is present.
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
    public class CertifiedInstallersTotalCount : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null before the first response and during each refetch; RenderCountFigure reads it only
        /// when renderCountFigure is true.
        /// </summary>
        private ActiveInstallersRecord totalActiveInstallers;

        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the same delegate instance that was added.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Taken from AppState after each render, so BuildRenderTree sees the value as it was at
        /// the previous render.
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
            // The unexpanded layout adds no-left-border to the number cell. Regions 0 and 1 give
            // each branch its own sequence numbering.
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
            // counterClass is captured here and applied to the number cell when the Card renders
            // its child content.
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
                cardBuilder.AddAttribute(10, "ChildContent", new RenderFragment(titleBuilder => titleBuilder.AddMarkupContent(0, "<div>BRANELOR Certified Contractors Total</div>")));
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
                // N0 inserts culture group separators and drops decimals; for example, 250000
                // becomes "250,000" under en-US.
                builder.AddContent(1, totalActiveInstallers.Count.ToString("N0"));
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
                // Only the first render loads data here; AppState_StateChanged handles reloads
                // after that.
                totalActiveInstallers = await InstallationStatisticsService.GetActiveInstallersRecords(AppState.GetFilterSettings());
            }
            // Setting the flag first means the OnAfterRenderAsync that follows this
            // StateHasChanged finds nothing left to do, which stops the render loop.
            if (totalActiveInstallers != null && !renderCountFigure)
            {
                renderCountFigure = true;
                StateHasChanged();
            }
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Changes raised by this component are skipped.
            if (Source != this)
            {
                // Debounce: with the count at 3 when the event fires and a new change bumping it
                // to 4 during the delay, this call does nothing and the call for 4 fetches.
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // The number is cleared first so a dash shows during the request;
                    // StateHasChanged goes through InvokeAsync to run on the renderer's context.
                    renderCountFigure = false;
                    totalActiveInstallers = null;
                    await InvokeAsync(StateHasChanged);
                    var response = await InstallationStatisticsService.GetActiveInstallersRecords(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    totalActiveInstallers = response;
                    // If the service returns null, the flag stays false and no render is
                    // requested, so the dash stays in place.
                    renderCountFigure = totalActiveInstallers != null;
                    
                    if (totalActiveInstallers != null)
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                } 
            }
        }


        protected override void OnInitialized()
        {
            // Subscribed once per instance here and removed in Dispose.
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
