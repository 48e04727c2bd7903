/*
 * Shows a live count of active individual installers for the current dashboard filters, using the
 * injected statistics service. The count is fetched once after the first render. After that it is
 * fetched again whenever another component raises the shared AppState change event, and a throttle
 * lets only the last change in a burst reach the service. Until a record arrives, a dash is shown
 * in place of the number. The render methods build a count card and a title card, each in its own
 * Row, and wrap both in a bordered div when AppState asks for the expanded layout.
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
    public class CertifiedInstallersIndividualCount : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null until a fetch returns a record, and reset to null while a refetch is running; Count
        /// is read only when renderCountFigure is true.
        /// </summary>
        private ActiveInstallersRecord individualActiveInstallers;

        /// <summary>
        /// Stored so Dispose removes the same delegate instance that OnInitialized added; a new
        /// lambda would not match, and the subscription would remain.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Copied from AppState in OnAfterRenderAsync, so a change there shows up on a later
        /// render, not on the one that just finished.
        /// </summary>
        private bool ShowExpandedCertificationCountComponent { get; set; }

        private bool renderCountFigure { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ShowExpandedCertificationCountComponent)
            {
                // The two branches use different region numbers (2 and 3), so switching the
                // wrapper makes the diff replace the content instead of matching the rows against
                // the div.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "total-active-installers-counter-left-border");
                builder.OpenRegion(2);
                RenderCountRows(builder);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenRegion(3);
                RenderCountRows(builder);
                builder.CloseRegion();
            }
        }

        private void RenderCountRows(RenderTreeBuilder builder)
        {
            // Each card row gets its own region because RenderCardRow numbers its frames from 0 in
            // both calls.
            builder.OpenRegion(0);
            RenderCardRow(builder, RenderCountFigure);
            builder.CloseRegion();
            builder.AddMarkupContent(1, "\r\n    ");
            builder.OpenRegion(2);
            RenderCardRow(builder, RenderTitle);
            builder.CloseRegion();
        }

        private void RenderCardRow(RenderTreeBuilder builder, RenderFragment cardContent)
        {
            RenderFragment rowContent = rowBuilder =>
            {
                rowBuilder.OpenComponent<Card>(0);
                rowBuilder.AddAttribute(1, "Bordered", false);
                rowBuilder.AddAttribute(2, "Class", "installation-statistics-card-clear counter-card");
                rowBuilder.AddAttribute(3, "ChildContent", cardContent);
                rowBuilder.CloseComponent();
            };

            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "ChildContent", rowContent);
            builder.CloseComponent();
        }

        private void RenderCountFigure(RenderTreeBuilder builder)
        {
            if (renderCountFigure)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "total-active-installers-counter-v2");
                // N0 adds group separators and drops decimals for the current culture; for
                // example, 12345 becomes "12,345" under en-US.
                builder.AddContent(2, individualActiveInstallers.Count.ToString("N0"));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(3, "<div class=\"total-active-installers-counter-v2\">-</div>");
            }
        }

        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"total-active-installers-counter-title-v2\">BRANELOR Certified Individual Contractors Total</div>");
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            ShowExpandedCertificationCountComponent = AppState.ShowExpandedTotalCountsComponent;

            if (firstRender)
            {
                // Only the first render fetches here; later filter changes arrive through
                // AppState_StateChanged.
                individualActiveInstallers = await InstallationStatisticsService.GetActiveIndividualInstallersRecords(AppState.GetFilterSettings());
            }
            // The flag is set before StateHasChanged, so the OnAfterRenderAsync that follows the
            // re-render skips this block and render and callback stop after one extra pass.
            if (individualActiveInstallers != null && !renderCountFigure)
            {
                renderCountFigure = true;
                StateHasChanged();
            }
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Events raised by this component itself are ignored.
            if (Source != this)
            {
                // Throttle: if the count was 5 when this event fired and another change makes it 6
                // within FilterThrottleTime, this call stops after the delay and the handler for 6
                // does the fetch.
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // The dash is shown while the request runs; InvokeAsync is used because the
                    // handler may resume outside the renderer's context.
                    renderCountFigure = false;
                    individualActiveInstallers = null;
                    await InvokeAsync(StateHasChanged);
                    var response = await InstallationStatisticsService.GetActiveIndividualInstallersRecords(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    individualActiveInstallers = response;
                    // A null response keeps the flag false and skips the re-render, so the dash
                    // stays.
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
