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
    private IEnumerable<string> Errors;
    private ResetPasswordModel resetPasswordModel = new ResetPasswordModel();
    private Action<ComponentBase, string> stateChangedHandler;
    private bool ShowStackedLoginButtons { get; set; }
    private bool IsPasswordReset { get; set; }
    private bool RequestBeingMade { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (RequestBeingMade)
        {
            builder.AddMarkupContent(0, "<div id=\"app\"><div class=\"loading-screen-centered \"><div style=\"padding-left:25px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n            <br>\r\n            <div class=\"lds-roller lds-roller-light\" style=\"padding-left:50px\"><div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div></div>\r\n            <div><br>\r\n                <p style=\"color: #FFFFFF; width: 200px\">Sending Request...</p></div></div></div>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "loading-screen-centered login-wrapper");
        builder.AddMarkupContent(3, "<div style=\"padding-left:0px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img welcome-centered\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n        <br>\r\n        ");
        builder.AddMarkupContent(4, "<h1 class=\"welcome-centered welcome-message-text\">Reset Password</h1>");

        if (IsPasswordReset)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-body");
            builder.AddMarkupContent(9, "<p style=\"text-align: center\">Your password has been reset, you can now log in with the new password.</p>\r\n                    <br>\r\n                    ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "login-button-group");
            builder.OpenComponent<AntDesign.Button>(14);
            builder.AddAttribute(15, "Class", (object)"login-button");
            builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLoginButtonClicked));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, "Login")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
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
        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("u", out var u))
        {
            resetPasswordModel.User = u;
        }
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
        ShowErrors = false;
        RequestBeingMade = true;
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
        StateHasChanged();
    }

    public async Task OnLoginButtonClicked()
    {
        NavigationManager.NavigateTo("/Login", false, false);
        await Task.CompletedTask;
    }

    public async Task OnCancelButtonClicked()
    {
        NavigationManager.NavigateTo("/Welcome", false, false);
        await Task.CompletedTask;
    }
}
