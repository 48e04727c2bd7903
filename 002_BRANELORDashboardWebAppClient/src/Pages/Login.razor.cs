using System.Linq.Expressions;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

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
        if (RequestBeingMade)
        {
            builder.AddMarkupContent(0, "<div id=\"app\"><div class=\"loading-screen-centered \"><div style=\"padding-left:25px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n            <br>\r\n            <div class=\"lds-roller lds-roller-light\" style=\"padding-left:50px\"><div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div></div>\r\n            <div><br>\r\n                <p style=\"color: #FFFFFF; width: 200px\">Logging In...</p></div></div></div>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "loading-screen-centered login-wrapper");
        builder.AddMarkupContent(3, "<div style=\"padding-left:0px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img welcome-centered\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n        <br>\r\n        ");
        builder.AddMarkupContent(4, "<h1 class=\"welcome-centered welcome-message-text\">Login</h1>");

        if (ShowErrors)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "alert alert-danger");
            builder.AddAttribute(7, "role", "alert");
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "login-error-text");
            builder.AddContent(10, Error);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "card");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "card-body");
        builder.OpenComponent<EditForm>(15);
        builder.AddAttribute(16, "Model", (object)loginModel);
        builder.AddAttribute(17, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleLogin));
        builder.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => form => BuildFormContent(form)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers continue from BuildRenderTree.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder form)
    {
        form.OpenComponent<DataAnnotationsValidator>(19);
        form.CloseComponent();

        form.OpenElement(20, "div");
        form.AddAttribute(21, "class", "form-group login-text-inputs");
        form.AddMarkupContent(22, "<label for=\"email\">Email address</label>\r\n                            <br>\r\n                            ");
        form.OpenComponent<InputText>(23);
        form.AddAttribute(24, "Id", (object)"email");
        form.AddAttribute(25, "class", (object)"form-control login-input-box");
        form.AddAttribute(26, "Value", (object)loginModel.Email);
        form.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { loginModel.Email = value; }));
        form.AddAttribute(28, "ValueExpression", (object)(Expression<Func<string>>)(() => loginModel.Email));
        form.CloseComponent();
        form.OpenComponent<ValidationMessage<string>>(29);
        form.AddAttribute(30, "For", (object)(Expression<Func<string>>)(() => loginModel.Email));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(31, "<br>");

        form.OpenElement(32, "div");
        form.AddAttribute(33, "class", "form-group login-text-inputs");
        form.AddMarkupContent(34, "<label for=\"password\">Password</label>\r\n                            <br>\r\n                            ");
        form.OpenComponent<InputText>(35);
        form.AddAttribute(36, "Id", (object)"password");
        form.AddAttribute(37, "type", (object)"password");
        form.AddAttribute(38, "class", (object)"form-control login-input-box");
        form.AddAttribute(39, "Value", (object)loginModel.Password);
        form.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { loginModel.Password = value; }));
        form.AddAttribute(41, "ValueExpression", (object)(Expression<Func<string>>)(() => loginModel.Password));
        form.CloseComponent();
        form.OpenComponent<ValidationMessage<string>>(42);
        form.AddAttribute(43, "For", (object)(Expression<Func<string>>)(() => loginModel.Password));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(44, "<p class=\"welcome-centered\"><a href=\"ForgotPassword\">Forgot your password?</a></p>\r\n                        <br>");

        // Both layouts keep Login as a plain submit button so EditForm's validation runs first.
        if (ShowStackedLoginButtons)
        {
            form.OpenElement(45, "div");
            form.AddAttribute(46, "class");
            form.AddMarkupContent(47, "<div class=\"login-button-group\"><button type=\"submit\" class=\"login-button\">Login</button></div>\r\n                                <br>\r\n                                ");
            form.OpenElement(48, "div");
            form.AddAttribute(49, "class", "login-button-group");
            form.OpenComponent<AntDesign.Button>(50);
            form.AddAttribute(51, "Class", (object)"login-button");
            form.AddAttribute(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelButtonClicked));
            form.AddAttribute(53, "ChildContent", (RenderFragment)(content => content.AddContent(54, "Cancel")));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
        }
        else
        {
            form.OpenElement(55, "div");
            form.AddAttribute(56, "class");
            form.OpenElement(57, "div");
            form.AddAttribute(58, "class", "login-button-group");
            form.AddMarkupContent(59, "<button type=\"submit\" class=\"login-button\">Login</button>\r\n                                    ");
            form.OpenComponent<AntDesign.Button>(60);
            form.AddAttribute(61, "Class", (object)"login-button");
            form.AddAttribute(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelButtonClicked));
            form.AddAttribute(63, "ChildContent", (RenderFragment)(content => content.AddContent(64, "Cancel")));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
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
        ShowErrors = false;
        RequestBeingMade = true;
        StateHasChanged();
        var result = await AuthService.Login(loginModel);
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
