/*
 * Blazor component that draws no markup and only follows shared AppState: on a browser-dimension
 * change raised by another component it refreshes its filter-bar visibility flag from
 * ShouldFilterBarShow, and for any foreign change it schedules a rerender on the renderer's
 * context.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using BRANELOR.Dashboard.WebApp.Client.Services;

namespace BRANELOR.Dashboard.WebApp.Client.Shared;
public class DateSliderTimelineDeprecated : ComponentBase, IDisposable
{
    [Inject]
    BRANELOR.Dashboard.WebApp.Client.Services.AppState AppState { get; set; }

    [Inject]
    private NavigationManager _navManager { get; set; }

    [Inject]
    private IJSRuntime iJSRuntime { get; set; }

    private bool ShowFullDateSlider;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
    }

    /// <summary>
    /// Notifications whose Source is this instance are ignored, so the component never rerenders in
    /// response to itself; any other property name skips the flag update but still rerenders.
    /// </summary>
    private async Task AppState_StateChanged(ComponentBase Source, string Property)
    {
        if (Source != this)
        {
            if (Property == "BrowserDimension")
            {
                ShowFullDateSlider = AppState.ShouldFilterBarShow;
            }
            // Manually invokes StateHasChanged from any thread, force the Blazor component to rerender
            // to update the HTML
            await InvokeAsync(StateHasChanged);
        }
    }

    void IDisposable.Dispose()
    {
        AppState.StateChanged -= async (Source, Property) => { await AppState_StateChanged(Source, Property); };
    }
}
