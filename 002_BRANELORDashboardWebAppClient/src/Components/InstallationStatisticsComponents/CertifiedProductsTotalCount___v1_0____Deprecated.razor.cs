/*
 * Shows a live total of active products for the current dashboard filters, fetched through the
 * injected statistics service. BuildRenderTree nests a Row, a borderless Card and two CardGrid
 * cells, one with the number and one with a fixed title. There is no layout switch. The first
 * render loads the record. Later AppState changes from other components clear the number and
 * reload it once the filter change count has stayed the same for FilterThrottleTime. A dash fills
 * the number cell while no record is present.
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
    public class CertifiedProductsTotalCount___v1_0___deprecated : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null until a response arrives and while a reload runs; its Count is read only when
        /// renderCountFigure is true.
        /// </summary>
        private ActiveProductsRecord totalActiveProducts;

        /// <summary>
        /// Stored so Dispose can remove the exact delegate added in OnInitialized.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        private bool renderCountFigure { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The two fragments are built bottom-up: the cells go inside the Card, and the Card
            // goes inside the Row.
            RenderFragment cardContent = cardBuilder =>
            {
                cardBuilder.OpenComponent<CardGrid>(0);
                cardBuilder.AddAttribute(1, "Style", "text-align:left");
                cardBuilder.AddAttribute(2, "Class", "total-active-products-counter");
                cardBuilder.AddAttribute(3, "Hoverable", false);
                cardBuilder.AddAttribute(4, "ChildContent", new RenderFragment(RenderCountFigure));
                cardBuilder.CloseComponent();
                cardBuilder.AddMarkupContent(5, "\r\n        ");
                cardBuilder.OpenComponent<CardGrid>(6);
                cardBuilder.AddAttribute(7, "Style", "text-align:left");
                cardBuilder.AddAttribute(8, "Class", "total-active-products-counter-title");
                cardBuilder.AddAttribute(9, "Hoverable", false);
                cardBuilder.AddAttribute(10, "ChildContent", new RenderFragment(titleBuilder => titleBuilder.AddMarkupContent(0, "<div>BRANELOR Certified Products Total</div>")));
                cardBuilder.CloseComponent();
            };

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
                // N0 shows the count with culture group separators and no decimals; for example,
                // 4321 becomes "4,321" under en-US.
                builder.AddContent(1, totalActiveProducts.Count.ToString("N0"));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(2, "<div>-</div>");
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The first render is the only place this method fetches; reloads happen in
                // AppState_StateChanged.
                totalActiveProducts = await InstallationStatisticsService.GetActiveProductsRecord(AppState.GetFilterSettings());
            }
            // The flag is set before StateHasChanged, so the following OnAfterRenderAsync leaves
            // this branch and no further render is requested.
            if (totalActiveProducts != null && !renderCountFigure)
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
                // After the throttle delay, a different count means a newer change arrived, and
                // only the handler for that change fetches.
                int filterChangeCount = AppState.FilterChangeCount;
                await Task.Delay(AppState.FilterThrottleTime);
                if (filterChangeCount == AppState.FilterChangeCount)
                {
                    // The dash shows while the request runs; InvokeAsync moves StateHasChanged
                    // onto the renderer's context.
                    renderCountFigure = false;
                    totalActiveProducts = null;
                    await InvokeAsync(StateHasChanged);
                    var response = await InstallationStatisticsService.GetActiveProductsRecord(AppState.GetFilterSettings());
                    // A filter change made during the request has its own fetch, so this older
                    // answer is dropped rather than shown over the newer one.
                    if (filterChangeCount != AppState.FilterChangeCount)
                        return;
                    totalActiveProducts = response;
                    // A null response leaves the flag false and requests no render, so the dash
                    // remains.
                    renderCountFigure = totalActiveProducts != null;
                    
                    if (totalActiveProducts != null)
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
