using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

/// <summary>
/// Where EmailVerification sends a link the service did not accept.
/// </summary>
[Route("/VerificationFail")]
public class VerificationFail : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "loading-screen-centered login-wrapper");
        builder.AddMarkupContent(2, "<div style=\"padding-left:0px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img welcome-centered\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n        <br>\r\n        ");
        builder.AddMarkupContent(3, "<h1 class=\"welcome-centered welcome-message-text\">Email Verification</h1>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card-body");
        builder.AddMarkupContent(8, "<p style=\"text-align: center\">It was not possible to verify your email. The link may have already been used or may not be complete; please check the link in the email.</p>\r\n                <br>\r\n                ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "login-button-group");
        builder.OpenComponent<AntDesign.Button>(13);
        builder.AddAttribute(14, "Class", (object)"login-button");
        builder.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOkayButtonClicked));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(17, "Okay")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    public async Task OnOkayButtonClicked()
    {
        NavigationManager.NavigateTo("/Welcome", false, false);
        await Task.CompletedTask;
    }
}
