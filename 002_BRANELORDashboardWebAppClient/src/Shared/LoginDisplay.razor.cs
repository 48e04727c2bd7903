/*
 * Shows the signed-in user's name with links to log out and manage the account. Only the
 * Authorized fragment of AuthorizeView is set, so nothing is rendered for anonymous users.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;


namespace BRANELOR.Dashboard.WebApp.Client.Shared;
/// <summary>
/// Emits bare li elements and no enclosing list, so a parent must place it inside a ul, as Footer
/// does.
/// </summary>
public class LoginDisplay: ComponentBase
{
    /// <summary>
    /// Shows the signed-in user with log out and account links.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
        {
            content.OpenElement(2, "li");
            content.AddAttribute(3, "class", "footer-menu-link");
            content.OpenElement(4, "h4");
            content.AddAttribute(5, "class", "accountInfoText");
            content.AddContent(6, "Logged in as ");
            // The Identity or Name may be null; AddContent then writes no text after the label.
            content.AddContent(7, context.User.Identity?.Name);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(8, "\r\n        ");
            // The relative hrefs resolve against the page's base address.
            content.AddMarkupContent(9, "<li class=\"footer-menu-link\"><a href=\"LogOut\">Log out</a></li>\r\n        ");
            content.AddMarkupContent(10, "<li class=\"footer-menu-link\"><a href=\"Account\">Manage Account</a></li>");
        }));
        builder.CloseComponent();
    }
}
