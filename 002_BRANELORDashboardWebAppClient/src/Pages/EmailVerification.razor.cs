/*
 * Confirms an account's email address from a link. On first load it reads the user id and token
 * from the query string, sends them to the auth service and shows a spinner until the reply
 * arrives. A successful reply sets renderConfirmation and re-renders as a confirmation card with a
 * login button. Any other reply sends the browser to the failure page. BuildRenderTree reads only
 * renderConfirmation, so that flag is the single piece of state linking the async call to what is
 * drawn.
 */
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

[Route("/EmailVerification")]
public class EmailVerification : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }
    private Uri uri;
    private string user;
    private string verify;
    /// <summary>
    /// Starts false, so the spinner is drawn until verification succeeds; nothing sets it back to
    /// false.
    /// </summary>
    private bool renderConfirmation;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders; keep
    /// them unique and unchanged when editing the tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!renderConfirmation)
        {
            builder.AddMarkupContent(0, "<div id=\"app\"><div class=\"loading-screen-centered \"><div style=\"padding-left:25px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n            <br>\r\n            <div class=\"lds-roller lds-roller-light\" style=\"padding-left:50px\"><div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div></div>\r\n            <div><br>\r\n                <p style=\"color: #FFFFFF; width: 200px\">Verifying Email...</p></div></div></div>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "loading-screen-centered login-wrapper");
        builder.AddMarkupContent(3, "<div style=\"padding-left:0px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img welcome-centered\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n        <br>\r\n        ");
        builder.AddMarkupContent(4, "<h1 class=\"welcome-centered welcome-message-text\">Email Verification</h1>\r\n\r\n        ");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card-body");
        builder.AddMarkupContent(9, "<p style=\"text-align: center\">Your Email has been successfully verified, you can now log into your account.</p>\r\n                <br>\r\n                ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "login-button-group");
        builder.OpenComponent<AntDesign.Button>(14);
        builder.AddAttribute(15, "Class", "login-button");
        builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLoginButtonClicked));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, "Login")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        user = string.Empty;
        verify = string.Empty;

        // For a query like ?u=42&v=abc, user becomes "42" and verify becomes "abc". A missing
        // parameter leaves its empty string, and that empty value is still sent to the service.
        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("u", out var userId))
        {
            user = userId;
        }
        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("v", out var token))
        {
                verify = token;
        }

        EmailVerificationModel verifyRequestModel = new EmailVerificationModel()
        {
            EmailTokenCode = verify,
            UserId = user
        };
        // Awaiting here lets Blazor render the spinner while the request is pending.
        var result = await AuthService.VerifyAccount(verifyRequestModel);
        if(result.Successful == true)
        {
            renderConfirmation = true;
            // Forces a render with the confirmation markup as soon as the flag flips.
            StateHasChanged();
        }
        else
        {
            // Navigates inside the app without forcing a full reload and without replacing the
            // current history entry.
            NavigationManager.NavigateTo("/VerificationFail", false, false);
        }
    }

    /// <summary>
    /// Wired as the Login button's click callback; it does no asynchronous work of its own.
    /// </summary>
    public async Task OnLoginButtonClicked()
    {
        NavigationManager.NavigateTo("/login", false, false);
        await Task.CompletedTask;
    }
}
