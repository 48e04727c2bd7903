/*
 * Blazor component that draws no markup and only mirrors shared AppState: when another component
 * reports a browser-dimension change it copies ShouldFilterBarShow into its own flag, and it
 * rerenders on any change it did not raise itself.
 */
using Microsoft.AspNetCore.Components;
using BRANELOR.Dashboard.WebApp.Client.Services;

namespace BRANELOR.Dashboard.WebApp.Client.Shared;
public class DateSliderDeprecated : ComponentBase, IDisposable
{
    [Inject]
    BRANELOR.Dashboard.WebApp.Client.Services.AppState AppState { get; set; }

    [Inject]
    private NavigationManager _navManager { get; set; }

    private bool ShowFullDateSlider;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
    }

    /// <summary>
    /// The Source check drops notifications this component raised, so its own updates cannot loop
    /// back into a rerender; other property names still rerender without touching the flag.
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
