/*
 * Collects and confirms a new password, then sends it together with the user id and token read
 * from the page's query string. BuildRenderTree chooses among three views: the request screen
 * while a submission is pending, the success card after a reset, and otherwise the form with any
 * returned errors above it. Button stacking follows AppState.ShowStackedLoginButtons, which is
 * refreshed on BrowserDimension changes raised by other components.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

/// <summary>
/// Page reached from the reset link; the query carries "u" (user id) and "v" (token), which are
/// sent with the new password.
/// </summary>
[Route("/ResetPassword")]
public class ResetPassword : ComponentBase, IDisposable
{
    [Inject]
    private AppState AppState { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }
    private bool ShowErrors;
    /// <summary>
    /// The error list from the last failed submission, exactly as the service returned it; it is
    /// rendered only while ShowErrors is true.
    /// </summary>
    private IEnumerable<string> Errors;
    private ResetPasswordModel resetPasswordModel = new ResetPasswordModel();
    private Action<ComponentBase, string> stateChangedHandler;
    private bool ShowStackedLoginButtons { get; set; }
    /// <summary>
    /// Set once on success and never cleared, so from then on the page shows only the success card
    /// with its Login button.
    /// </summary>
    private bool IsPasswordReset { get; set; }
    private bool RequestBeingMade { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (RequestBeingMade)
        {
            AccountFormParts.AddRequestScreen(builder, 0, "Sending Request...");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "loading-screen-centered login-wrapper");
        AccountFormParts.AddHeading(builder, 3, "Reset Password");

        if (IsPasswordReset)
        {
            AccountFormParts.AddMessageCard(builder, this, 5, "Your password has been reset, you can now log in with the new password.", "Login", OnLoginButtonClicked);
        }
        else
        {
            if (ShowErrors)
            {
                AccountFormParts.AddErrors(builder, 19, Errors);
            }

            AccountFormParts.AddFormCard(builder, this, 25, resetPasswordModel, HandleSubmission, BuildFormContent);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers continue from BuildRenderTree.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder form)
    {
        form.OpenComponent<DataAnnotationsValidator>(33);
        form.CloseComponent();
        AccountFormParts.AddTextInput(form, this, 34, "password", "New Password", "password", resetPasswordModel.Password,
            value => { resetPasswordModel.Password = value; }, () => resetPasswordModel.Password);
        AccountFormParts.AddTextInput(form, this, 47, "confirmPassword", "Confirm New Password", "password", resetPasswordModel.ConfirmPassword,
            value => { resetPasswordModel.ConfirmPassword = value; }, () => resetPasswordModel.ConfirmPassword);

        AccountFormParts.AddSubmitAndCancelButtons(form, this, 60, "Submit", ShowStackedLoginButtons, OnCancelButtonClicked);
    }

    protected override void OnInitialized()
    {
        ShowStackedLoginButtons = AppState.ShowStackedLoginButtons;
        stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
        AppState.StateChanged += stateChangedHandler;

        // A missing "u" or "v" is sent as an empty string, leaving the outcome to the server.
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        resetPasswordModel.User = string.Empty;
        resetPasswordModel.Token = string.Empty;
        // ParseQuery yields StringValues, and assigning that to the string property joins repeated
        // keys with commas; for example, ?u=a&u=b gives "a,b".
        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("u", out var u))
        {
            resetPasswordModel.User = u;
        }
        // The query is parsed a second time for the token. Both lookups read the same uri, so the
        // order of u and v in the link does not matter.
        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("v", out var v))
        {
            resetPasswordModel.Token = v;
        }
    }

    private async Task AppState_StateChanged(ComponentBase Source, string Property)
    {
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

    private async Task HandleSubmission()
    {
        // The old errors are hidden first, so a retry that succeeds never shows them again.
        ShowErrors = false;
        RequestBeingMade = true;
        // Renders before the await, so the request screen replaces the form while the service
        // works.
        StateHasChanged();
        var result = await AuthService.ResetPassword(resetPasswordModel);
        RequestBeingMade = false;
        if (result.Successful)
        {
            IsPasswordReset = true;
        }
        else
        {
            Errors = result.Errors;
            ShowErrors = true;
        }
        // Unlike Login, this page stays put in both outcomes, so it re-renders to show either the
        // success card or the error list.
        StateHasChanged();
    }

    public async Task OnLoginButtonClicked()
    {
        // Reached from the success card's Login button; forceLoad false keeps the move inside the
        // client app.
        NavigationManager.NavigateTo("/Login", false, false);
        await Task.CompletedTask;
    }

    public async Task OnCancelButtonClicked()
    {
        NavigationManager.NavigateTo("/Welcome", false, false);
        await Task.CompletedTask;
    }
}
