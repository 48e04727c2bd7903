/*
 * Renders the signed-out landing card with Login and Create Account buttons, and each button
 * navigates to its page. ShowStackedLoginButtons chooses the layout: either each button is stacked
 * in its own group, or both sit side by side in one shared group. The flag is copied from AppState
 * at initialisation and again whenever another component reports a BrowserDimension change.
 * Dispose removes the subscription made in OnInitialized using the same stored delegate.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

/// <summary>
/// Landing page for signed-out users, with the ways to sign in or create an account.
/// </summary>
[Route("/Welcome")]
public class Welcome : ComponentBase, IDisposable
{
    [Inject]
    private AppState AppState { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    private Action<ComponentBase, string> stateChangedHandler;
    private bool ShowStackedLoginButtons { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "loading-screen-centered login-wrapper");
        AccountFormParts.AddHeading(builder, 2, "Welcome to the BRANELOR Data Dashboard");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card-body");
        builder.AddMarkupContent(8, "<p style=\"text-align: center\">Please log in or create an account to view the dashboard.</p>\r\n            <br>\r\n            ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class");
        // Narrow layouts put each button in its own group, one above the other.
        if (ShowStackedLoginButtons)
        {
            // Stacked sequences: Login takes 11 to 16, the break takes 17, and Create Account
            // takes 18 to 23. The side-by-side branch starts at 24, so the two branches never
            // share a number.
            AddButton(builder, 11, "Login", OnLoginButtonClicked, true);
            builder.AddMarkupContent(17, "<br>");
            AddButton(builder, 18, "Create Account", OnCreateAccountButtonClicked, true);
        }
        else
        {
            // In the shared group the buttons pass ownGroup false, so sequences 26, 27, 32 and 33
            // stay unused, while 28 to 31 and 34 to 37 hold the two buttons.
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "login-button-group");
            AddButton(builder, 26, "Login", OnLoginButtonClicked, false);
            AddButton(builder, 32, "Create Account", OnCreateAccountButtonClicked, false);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence to sequence + 5; with ownGroup the button sits in its own login-button-group.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, string text, Func<Task> onClick, bool ownGroup)
    {
        if (ownGroup)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "login-button-group");
        }
        builder.OpenComponent<AntDesign.Button>(sequence + 2);
        builder.AddAttribute(sequence + 3, "Class", "login-button");
        // Passing this as the receiver makes the page re-render after the click handler's task
        // completes.
        builder.AddAttribute(sequence + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // The text goes into a child fragment of its own, so its sequence 0 is counted apart from
        // the page's numbers.
        builder.AddAttribute(sequence + 5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        if (ownGroup)
        {
            builder.CloseElement();
        }
    }

    protected override void OnInitialized()
    {
        ShowStackedLoginButtons = AppState.ShowStackedLoginButtons;
        stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
        AppState.StateChanged += stateChangedHandler;
    }

    private async Task AppState_StateChanged(ComponentBase Source, string Property)
    {
        // Other properties, and changes raised by this page, leave the button layout as it is.
        if (Source != this && Property == "BrowserDimension")
        {
            ShowStackedLoginButtons = AppState.ShowStackedLoginButtons;
            await InvokeAsync(StateHasChanged);
        }
    }

    void IDisposable.Dispose()
    {
        AppState.StateChanged -= stateChangedHandler;
    }

    public async Task OnLoginButtonClicked()
    {
        NavigationManager.NavigateTo("/Login", false, false);
        await Task.CompletedTask;
    }

    public async Task OnCreateAccountButtonClicked()
    {
        NavigationManager.NavigateTo("/CreateAccount", false, false);
        await Task.CompletedTask;
    }
}
