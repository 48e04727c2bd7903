/*
 * Acts as the root route and sends each visitor onward. Once the cascaded authentication state
 * resolves, signed-in users go to /InstallationInsights and everyone else goes to /Welcome. The
 * heading and logo markup may be shown while that state is still pending.
 */
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        [CascadingParameter(Name = "FilterSettings")]
        public FilterSettings FilterSettings { get; set; }

        [CascadingParameter]
        public Task<AuthenticationState> AuthenticationStateTask { get; set; }
        [Inject]
        NavigationManager NavManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h1>The BRANELOR Data Dashboard</h1>\r\n\r\n<img src=\"images/BRANELOR_logo_BLACK_RGB.svg\" width=\"300px\">");
        }

        protected override async Task OnInitializedAsync()
        {
            // Requires an ancestor to cascade AuthenticationStateTask. If the task has not
            // completed yet, the first render happens before this redirect.
            if ((await AuthenticationStateTask).User.Identity.IsAuthenticated)
            {
                NavManager.NavigateTo("/InstallationInsights", false, false);
            }
            else
            {
                NavManager.NavigateTo("/Welcome", false, false);
            }

        }

        protected override void OnInitialized()
        {

        }
    }
}
