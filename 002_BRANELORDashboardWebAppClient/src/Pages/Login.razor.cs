/*
 * Renders the sign-in form in code from shared AccountFormParts pieces and posts the LoginModel
 * through IAuthService. While a request is pending, a request screen replaces the whole page. When
 * the request ends, the page either navigates to InstallationInsights or shows the returned error
 * above the form. The button layout follows AppState.ShowStackedLoginButtons, which is re-read
 * when another component reports a BrowserDimension change; Dispose removes the subscription
 * again.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

/// <summary>
/// Sign-in form; on success the user goes on to the dashboard, on failure the service's error is
/// shown above the form.
/// </summary>
[Route("/Login")]
public class Login : ComponentBase, IDisposable
{
    [Inject]
    private AppState AppState { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }
    private bool ShowErrors;
    private string Error;
    private LoginModel loginModel = new LoginModel();
    private Action<ComponentBase, string> stateChangedHandler;
    private bool ShowStackedLoginButtons { get; set; }
    private bool RequestBeingMade { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Checked first: while RequestBeingMade is true, only the request screen is built and the
        // method returns before any of the form.
        if (RequestBeingMade)
        {
            AccountFormParts.AddRequestScreen(builder, 0, "Logging In...");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "loading-screen-centered login-wrapper");
        AccountFormParts.AddHeading(builder, 3, "Login");

        if (ShowErrors)
        {
            // Error is a single string, so it is wrapped in a one-element array for AddErrors,
            // which ResetPassword feeds a whole list.
            AccountFormParts.AddErrors(builder, 5, new[] { Error });
        }

        AccountFormParts.AddFormCard(builder, this, 11, loginModel, HandleLogin, BuildFormContent);

        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers continue from BuildRenderTree.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder form)
    {
        form.OpenComponent<DataAnnotationsValidator>(19);
        form.CloseComponent();

        AccountFormParts.AddTextInput(form, this, 20, "email", "Email address", "text", loginModel.Email,
            value => { loginModel.Email = value; }, () => loginModel.Email);

        AccountFormParts.AddTextInput(form, this, 32, "password", "Password", "password", loginModel.Password,
            value => { loginModel.Password = value; }, () => loginModel.Password);
        form.AddMarkupContent(44, "<p class=\"welcome-centered\"><a href=\"ForgotPassword\">Forgot your password?</a></p>\r\n                        <br>");

        AccountFormParts.AddSubmitAndCancelButtons(form, this, 45, "Login", ShowStackedLoginButtons, OnCancelButtonClicked);
    }

    protected override void OnInitialized()
    {
        ShowStackedLoginButtons = AppState.ShowStackedLoginButtons;
        stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
        AppState.StateChanged += stateChangedHandler;
    }

    private async Task AppState_StateChanged(ComponentBase Source, string Property)
    {
        // Only BrowserDimension changes from other components matter here. Any other property, or
        // a change this page raised, is ignored without a re-render.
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

    private async Task HandleLogin()
    {
        // ShowErrors is cleared first, so an error from an earlier attempt is gone once this
        // request ends.
        ShowErrors = false;
        RequestBeingMade = true;
        // Renders before the await, so the request screen is visible while the server answers.
        StateHasChanged();
        var result = await AuthService.Login(loginModel);
        // Cleared before branching so the form comes back on failure; on success the page
        // navigates away instead.
        RequestBeingMade = false;
        if (result.Successful)
        {
            NavigationManager.NavigateTo("/InstallationInsights", false, false);
        }
        else
        {
            Error = result.Error;
            ShowErrors = true;
            StateHasChanged();
        }
    }

    public async Task OnCancelButtonClicked()
    {
        NavigationManager.NavigateTo("/Welcome", false, false);
        await Task.CompletedTask;
    }
}
