/*
 * Shows a static logging-out screen while OnInitializedAsync clears the stored token through the
 * auth service, then sends the browser to the welcome page.
 */
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

/// <summary>
/// Reached from the footer's Log out link: drops the sign-in token, then goes to the welcome page.
/// </summary>
[Route("/LogOut")]
public class LogOut : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Pure markup with no bound values, so this screen looks the same on every render until
        // the navigation replaces it.
        builder.AddMarkupContent(0, "<div id=\"app\"><div class=\"loading-screen-centered \"><div style=\"padding-left:25px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n            <br>\r\n            <div class=\"lds-roller lds-roller-light\" style=\"padding-left:50px\"><div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div></div>\r\n            <div><br>\r\n                <p style=\"color: #FFFFFF; width: 200px\">Logging Out...</p></div></div></div>");
    }

    protected override async Task OnInitializedAsync()
    {
        await AuthService.Logout();
        // Navigation waits for Logout to finish, so the welcome page is reached with the token
        // already removed and the signed-out state already pushed by the provider.
        NavigationManager.NavigateTo("/Welcome", false, false);
    }
}
