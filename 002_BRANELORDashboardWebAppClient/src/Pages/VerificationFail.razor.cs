/*
 * Shows a fixed message card saying that email verification failed, with a single button that
 * returns the user to the welcome page.
 */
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
        AccountFormParts.AddHeading(builder, 2, "Email Verification");

        AccountFormParts.AddMessageCard(builder, this, 4, "It was not possible to verify your email. The link may have already been used or may not be complete; please check the link in the email.", "Okay", OnOkayButtonClicked);

        builder.CloseElement();
    }

    public async Task OnOkayButtonClicked()
    {
        // A client-side navigation that adds a history entry. Awaiting the completed task only
        // lets the handler be an async method that returns a Task.
        NavigationManager.NavigateTo("/Welcome", false, false);
        await Task.CompletedTask;
    }
}
