/*
 * Lets a user request a password-reset link by email. The page starts with a validated email form.
 * A valid submit switches to a spinner, calls the auth service, and then shows a link-sent card
 * whose Okay button leads to the welcome page. The layout of the Submit and Cancel buttons follows
 * AppState.ShowStackedLoginButtons. That flag is read on init and refreshed when another component
 * raises a BrowserDimension change through AppState.StateChanged. The subscription is made in
 * OnInitialized and removed in Dispose through the same stored delegate.
 */
using System.Linq.Expressions;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

[Route("/ForgotPassword")]
public class ForgotPassword : ComponentBase, IDisposable
{
    [Inject]
    private AppState AppState { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }
    private bool ShowErrors;
    /// <summary>
    /// The error loop enumerates this whenever ShowErrors is true, so it must be non-null in that
    /// state.
    /// </summary>
    private IEnumerable<string> Errors;
    private ForgotPasswordLinkRequestModel forgotPasswordModel = new ForgotPasswordLinkRequestModel();
    /// <summary>
    /// Kept in a field so Dispose removes the very delegate instance that was added; a fresh lambda
    /// would not match, and the handler would stay attached to AppState.
    /// </summary>
    private Action<ComponentBase, string> stateChangedHandler;
    private bool ShowStackedLoginButtons { get; set; }
    private bool IsLinkSent { get; set; }
    /// <summary>
    /// True only while the reset request is in flight, and it takes priority over every other view
    /// in BuildRenderTree.
    /// </summary>
    private bool RequestBeingMade { get; set; }

    /// <summary>
    /// Draws one of three views: a spinner while requesting, the link-sent card once IsLinkSent is
    /// true, or otherwise the form with optional errors. Sequence numbers are fixed literals for
    /// diffing and must stay unique within this builder.
    /// </summary>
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
        builder.AddMarkupContent(4, "<h1 class=\"welcome-centered welcome-message-text\">Forgot Password</h1>");

        if (IsLinkSent)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-body");
            builder.AddMarkupContent(9, "<p style=\"text-align: center\">If a user exists with the email provided then A link has been sent to that email that can be used to reset the password. Please follow the link in the email to reset your password, this link will expire within thirty minutes.</p>\r\n                    <br>\r\n                    ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class");
            builder.AddMarkupContent(12, "<br>\r\n                        ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "login-button-group");
            builder.OpenComponent<AntDesign.Button>(15);
            builder.AddAttribute(16, "Class", "login-button");
            builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOkayButtonClicked));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, "Okay")));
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
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "alert alert-danger");
                builder.AddAttribute(22, "role", "alert");
                foreach (var error in Errors)
                {
                    builder.OpenElement(23, "p");
                    builder.AddAttribute(24, "class", "login-error-text");
                    builder.AddContent(25, error);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "card");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "card-body");
            builder.OpenComponent<EditForm>(30);
            builder.AddAttribute(31, "Model", forgotPasswordModel);
            // EditForm calls HandleSubmission only when validation of forgotPasswordModel passes,
            // using the DataAnnotationsValidator added in BuildFormContent.
            builder.AddAttribute(32, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmission));
            // The lambda ignores the EditContext and hands the fragment's own builder to
            // BuildFormContent. Its sequence numbers therefore belong to a separate frame range
            // from the outer tree.
            builder.AddAttribute(33, "ChildContent", (RenderFragment<EditContext>)(context => form => BuildFormContent(form)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the form body: validators, the email input bound to forgotPasswordModel.Email, and
    /// the Submit and Cancel buttons in either a stacked or a side-by-side layout.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder form)
    {
        form.OpenComponent<DataAnnotationsValidator>(34);
        form.CloseComponent();
        form.AddMarkupContent(35, "\r\n                        ");
        form.OpenComponent<ValidationSummary>(36);
        form.CloseComponent();
        form.AddMarkupContent(37, "\r\n\r\n                        ");

        form.OpenElement(38, "div");
        form.AddAttribute(39, "class", "form-group login-text-inputs");
        form.AddMarkupContent(40, "<label for=\"email\">Email address</label>\r\n                            <br>\r\n                            ");
        form.OpenComponent<InputText>(41);
        form.AddAttribute(42, "Id", "email");
        form.AddAttribute(43, "class", "form-control login-input-box");
        form.AddAttribute(44, "Value", forgotPasswordModel.Email);
        // ValueChanged writes typed input back into the model. ValueExpression tells InputText
        // which field to track for validation state. Together they do what @bind-Value would.
        form.AddAttribute(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { forgotPasswordModel.Email = value; }));
        form.AddAttribute(46, "ValueExpression", (Expression<Func<string>>)(() => forgotPasswordModel.Email));
        form.CloseComponent();
        form.AddMarkupContent(47, "\r\n                            ");
        form.OpenComponent<ValidationMessage<string>>(48);
        // Points the message at the same model field so DataAnnotations errors for Email appear
        // under the input.
        form.AddAttribute(49, "For", (Expression<Func<string>>)(() => forgotPasswordModel.Email));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(50, "                \r\n                        <br>");

        // The stacked layout puts Submit and Cancel in separate groups with a line break between
        // them. The other branch places both buttons in one group.
        if (ShowStackedLoginButtons)
        {
            form.OpenElement(51, "div");
            form.AddAttribute(52, "class");
            // The plain submit button submits the EditForm, which runs validation before
            // OnValidSubmit fires.
            form.AddMarkupContent(53, "<div class=\"login-button-group\"><button type=\"submit\" class=\"login-button\">Submit</button></div>\r\n                                <br>\r\n                                ");
            form.OpenElement(54, "div");
            form.AddAttribute(55, "class", "login-button-group");
            form.OpenComponent<AntDesign.Button>(56);
            form.AddAttribute(57, "Class", "login-button");
            form.AddAttribute(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelButtonClicked));
            form.AddAttribute(59, "ChildContent", (RenderFragment)(content => content.AddContent(60, "Cancel")));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
        }
        else
        {
            form.OpenElement(61, "div");
            form.AddAttribute(62, "class");
            form.OpenElement(63, "div");
            form.AddAttribute(64, "class", "login-button-group");
            form.AddMarkupContent(65, "<button type=\"submit\" class=\"login-button\">Submit</button>\r\n                                    ");
            form.OpenComponent<AntDesign.Button>(66);
            form.AddAttribute(67, "Class", "login-button");
            form.AddAttribute(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelButtonClicked));
            form.AddAttribute(69, "ChildContent", (RenderFragment)(content => content.AddContent(70, "Cancel")));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Seeds the layout flag; later changes arrive through AppState_StateChanged.
        ShowStackedLoginButtons = AppState.ShowStackedLoginButtons;

        await Task.CompletedTask;
    }

    /// <summary>
    /// Ignores events raised by this component itself. Every other change re-renders the page, and
    /// a BrowserDimension change also refreshes the layout flag first. InvokeAsync runs
    /// StateHasChanged on the renderer's dispatcher, because the event can be raised from outside
    /// it.
    /// </summary>
    private async Task AppState_StateChanged(ComponentBase Source, string Property)
    {
        if (Source != this)
        {
            if (Property == "BrowserDimension")
            {
                ShowStackedLoginButtons = AppState.ShowStackedLoginButtons;
            }
            await InvokeAsync(() => StateHasChanged());
        }
    }

    protected override void OnInitialized()
    {
        // OnInitialized runs before OnInitializedAsync, so the subscription exists before the
        // first render.
        stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
        AppState.StateChanged += stateChangedHandler;
    }
    void IDisposable.Dispose()
    {
        AppState.StateChanged -= stateChangedHandler;
    }

    private async Task HandleSubmission()
    {
        ShowErrors = false;
        RequestBeingMade = true;
        // Rendering before the await makes the spinner visible while the request is pending.
        StateHasChanged();
        var result = await AuthService.ForgotPasswordLinkRequest(forgotPasswordModel);
        // Both branches set the same state, so success and failure both show the link-sent card.
        // The card's text is worded as conditional on a user existing for that email.
        if (result.Successful == true)
        {
            IsLinkSent = true;
            RequestBeingMade = false;
            StateHasChanged();
        }
        else
        {
            IsLinkSent = true;
            RequestBeingMade = false;
            StateHasChanged();
        }
    }

    public async Task OnCancelButtonClicked()
    {
        // Returns to the login route without a full reload, keeping the history entry.
        NavigationManager.NavigateTo("/Login", false, false);
        await Task.CompletedTask;
    }

    public async Task OnOkayButtonClicked()
    {
        // Leaves the confirmation card for the welcome route, again without a full reload.
        NavigationManager.NavigateTo("/Welcome", false, false);
        await Task.CompletedTask;
    }
}
