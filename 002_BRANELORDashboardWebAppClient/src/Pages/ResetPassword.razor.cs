using System.Linq.Expressions;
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
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "alert alert-danger");
                builder.AddAttribute(21, "role", "alert");
                foreach (var error in Errors)
                {
                    builder.OpenElement(22, "p");
                    builder.AddAttribute(23, "class", "login-error-text");
                    builder.AddContent(24, error);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "card");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "card-body");
            builder.OpenComponent<EditForm>(29);
            builder.AddAttribute(30, "Model", (object)resetPasswordModel);
            builder.AddAttribute(31, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmission));
            builder.AddAttribute(32, "ChildContent", (RenderFragment<EditContext>)(context => form => BuildFormContent(form)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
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
        AddPasswordInput(form, 34, "password", "New Password", resetPasswordModel.Password,
            value => { resetPasswordModel.Password = value; }, () => resetPasswordModel.Password);
        AddPasswordInput(form, 47, "confirmPassword", "Confirm New Password", resetPasswordModel.ConfirmPassword,
            value => { resetPasswordModel.ConfirmPassword = value; }, () => resetPasswordModel.ConfirmPassword);

        // Both layouts keep Submit as a plain submit button so EditForm's validation runs first.
        if (ShowStackedLoginButtons)
        {
            form.OpenElement(60, "div");
            form.AddAttribute(61, "class");
            form.AddMarkupContent(62, "<div class=\"login-button-group\"><button type=\"submit\" class=\"login-button\">Submit</button></div>\r\n                                <br>\r\n                                ");
            form.OpenElement(63, "div");
            form.AddAttribute(64, "class", "login-button-group");
            form.OpenComponent<AntDesign.Button>(65);
            form.AddAttribute(66, "Class", (object)"login-button");
            form.AddAttribute(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelButtonClicked));
            form.AddAttribute(68, "ChildContent", (RenderFragment)(content => content.AddContent(69, "Cancel")));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
        }
        else
        {
            form.OpenElement(70, "div");
            form.AddAttribute(71, "class");
            form.OpenElement(72, "div");
            form.AddAttribute(73, "class", "login-button-group");
            form.AddMarkupContent(74, "<button type=\"submit\" class=\"login-button\">Submit</button>\r\n                                    ");
            form.OpenComponent<AntDesign.Button>(75);
            form.AddAttribute(76, "Class", (object)"login-button");
            form.AddAttribute(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelButtonClicked));
            form.AddAttribute(78, "ChildContent", (RenderFragment)(content => content.AddContent(79, "Cancel")));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
        }
    }

    /// <summary>
    /// Uses sequence to sequence + 12.
    /// </summary>
    private void AddPasswordInput(RenderTreeBuilder form, int sequence, string id, string label, string value, Action<string> setValue, Expression<Func<string>> field)
    {
        form.OpenElement(sequence, "div");
        form.AddAttribute(sequence + 1, "class", "form-group login-text-inputs");
        form.AddMarkupContent(sequence + 2, $"<label for=\"{id}\">{label}</label>\r\n                            <br>\r\n                            ");
        form.OpenComponent<InputText>(sequence + 3);
        form.AddAttribute(sequence + 4, "Id", (object)id);
        form.AddAttribute(sequence + 5, "type", (object)"password");
        form.AddAttribute(sequence + 6, "class", (object)"form-control login-input-box");
        form.AddAttribute(sequence + 7, "Value", (object)value);
        form.AddAttribute(sequence + 8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        form.AddAttribute(sequence + 9, "ValueExpression", (object)field);
        form.CloseComponent();
        form.OpenComponent<ValidationMessage<string>>(sequence + 10);
        form.AddAttribute(sequence + 11, "For", (object)field);
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(sequence + 12, "<br>");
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
