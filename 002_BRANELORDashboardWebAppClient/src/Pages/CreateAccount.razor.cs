/*
 * Draws the create-account page as one of three screens: the request screen while RegisterUser
 * runs, the success card after it, or the form with any service errors above it. The form binds
 * straight to registerModel, and EditForm checks its annotations before HandleSubmission sends it.
 * The user group choices come from AuthService when the page starts. The layout follows AppState's
 * narrow-window flag, read on start and again on each BrowserDimension change raised by another
 * component. The StateChanged handler is added in OnInitialized and removed in Dispose.
 */
using System.Linq.Expressions;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

/// <summary>
/// Creates an account in one of the user groups the service lists; the account is usable once the
/// e-mailed verification link has been followed.
/// </summary>
[Route("/CreateAccount")]
public class CreateAccount : ComponentBase, IDisposable
{
    [Inject]
    private AppState AppState { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }
    /// <summary>
    /// Set only after a failed RegisterUser and cleared when the next submit starts.
    /// </summary>
    private bool ShowErrors;
    private IEnumerable<string> Errors;
    /// <summary>
    /// One model lasts for the page's life, so typed values survive a failed attempt and a switch
    /// between layouts.
    /// </summary>
    private RegisterModel registerModel = new RegisterModel();
    /// <summary>
    /// Starts empty, so the first render, which comes before GetUserGroups returns, shows only the
    /// placeholder option.
    /// </summary>
    private List<UserGroup> userGroups = new List<UserGroup>();
    /// <summary>
    /// Kept so that Dispose removes the same delegate.
    /// </summary>
    private Action<ComponentBase, string> stateChangedHandler;
    /// <summary>
    /// The narrow layout puts every field in one column and stacks the buttons.
    /// </summary>
    private bool ShowMobileCreateAccountView { get; set; }
    private bool IsAccountCreated { get; set; }
    private bool RequestBeingMade { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While a request runs, only the request screen is drawn and the method returns.
        if (RequestBeingMade)
        {
            AccountFormParts.AddRequestScreen(builder, 0, "Creating Account...");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "loading-screen-centered login-wrapper");
        // The parts' fixed numbers 3, 5, 19 and 25 keep each block in its place across renders.
        AccountFormParts.AddHeading(builder, 3, "Create Account");

        if (IsAccountCreated)
        {
            AccountFormParts.AddMessageCard(builder, this, 5, "Your account has been created. An email has been sent to the address provided; please follow the link in that email to verify your address before logging in.", "Okay", OnCancelButtonClicked);
        }
        else
        {
            if (ShowErrors)
            {
                AccountFormParts.AddErrors(builder, 19, Errors);
            }

            AccountFormParts.AddFormCard(builder, this, 25, registerModel, HandleSubmission, BuildFormContent);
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

        // Both layouts call the same field builders: the narrow one writes them straight into the
        // form, and the wide one into two columns.
        if (ShowMobileCreateAccountView)
        {
            BuildEmailAndGroupFields(form);
            BuildPasswordFields(form);
            AccountFormParts.AddSubmitAndCancelButtons(form, this, 34, "Create Account", true, OnCancelButtonClicked);
        }
        else
        {
            // Wide layout: e-mail and group on the left, the two passwords on the right.
            form.OpenComponent<Row>(44);
            form.AddAttribute(45, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<Col>(46);
                // A span of 12 in Ant Design's 24-column grid gives two equal halves.
                row.AddAttribute(47, "Span", (OneOf<string, int>)12);
                row.AddAttribute(48, "ChildContent", (RenderFragment)BuildEmailAndGroupFields);
                row.CloseComponent();
                row.OpenComponent<Col>(49);
                row.AddAttribute(50, "Span", (OneOf<string, int>)12);
                row.AddAttribute(51, "ChildContent", (RenderFragment)BuildPasswordFields);
                row.CloseComponent();
            }));
            form.CloseComponent();
            AccountFormParts.AddSubmitAndCancelButtons(form, this, 52, "Create Account", false, OnCancelButtonClicked);
        }
    }

    private void BuildEmailAndGroupFields(RenderTreeBuilder fields)
    {
        AccountFormParts.AddTextInput(fields, this, 62, "email", "Email address", "text", registerModel.Email,
            value => { registerModel.Email = value; }, () => registerModel.Email);

        fields.OpenElement(75, "div");
        fields.AddAttribute(76, "class", "form-group login-text-inputs");
        fields.AddMarkupContent(77, "<label for=\"userGroup\">User group</label>\r\n                            <br>\r\n                            ");
        fields.OpenComponent<InputSelect<string>>(78);
        fields.AddAttribute(79, "Id", "userGroup");
        fields.AddAttribute(80, "class", "form-control login-input-box");
        fields.AddAttribute(81, "Value", registerModel.UserGroup);
        fields.AddAttribute(82, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { registerModel.UserGroup = value; }));
        fields.AddAttribute(83, "ValueExpression", (Expression<Func<string>>)(() => registerModel.UserGroup));
        fields.AddAttribute(84, "ChildContent", (RenderFragment)(options =>
        {
            // Placeholder with an empty value: choosing it sets UserGroup to "", which Required
            // rejects, so a group must be picked.
            options.AddMarkupContent(85, "<option value=\"\">Select a user group</option>");
            foreach (var userGroup in userGroups)
            {
                options.OpenElement(86, "option");
                // The option's value is the group Id, so UserGroup holds the Id rather than the
                // name shown.
                options.AddAttribute(87, "value", userGroup.Id);
                options.AddContent(88, userGroup.Name);
                options.CloseElement();
            }
        }));
        fields.CloseComponent();
        fields.OpenComponent<ValidationMessage<string>>(89);
        fields.AddAttribute(90, "For", (Expression<Func<string>>)(() => registerModel.UserGroup));
        fields.CloseComponent();
        fields.CloseElement();
        fields.AddMarkupContent(91, "<br>");
    }

    private void BuildPasswordFields(RenderTreeBuilder fields)
    {
        AccountFormParts.AddTextInput(fields, this, 92, "password", "Password", "password", registerModel.Password,
            value => { registerModel.Password = value; }, () => registerModel.Password);
        AccountFormParts.AddTextInput(fields, this, 105, "confirmPassword", "Confirm Password", "password", registerModel.ConfirmPassword,
            value => { registerModel.ConfirmPassword = value; }, () => registerModel.ConfirmPassword);
    }

    /// <summary>
    /// Runs after OnInitialized, so the handler is already subscribed while the groups load. The
    /// await yields a first render, and Blazor renders again once the groups arrive.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ShowMobileCreateAccountView = AppState.ShowMobileCreateAccountView;
        userGroups = await AuthService.GetUserGroups();
    }

    private async Task AppState_StateChanged(ComponentBase Source, string Property)
    {
        // Ignores this page's own changes and every property but BrowserDimension. InvokeAsync
        // puts the re-render on the renderer's context, since another component raises the event.
        if (Source != this && Property == "BrowserDimension")
        {
            ShowMobileCreateAccountView = AppState.ShowMobileCreateAccountView;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Blazor calls this before OnInitializedAsync, so the subscription exists before the first
    /// await.
    /// </summary>
    protected override void OnInitialized()
    {
        stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
        AppState.StateChanged += stateChangedHandler;
    }

    void IDisposable.Dispose()
    {
        AppState.StateChanged -= stateChangedHandler;
    }

    private async Task HandleSubmission()
    {
        // Hides old errors and draws the request screen before awaiting. StateHasChanged is needed
        // here because the handler has not returned yet.
        ShowErrors = false;
        RequestBeingMade = true;
        StateHasChanged();
        var result = await AuthService.RegisterUser(registerModel);
        // Reset in both outcomes. On success the form gives way to the message card; otherwise the
        // service's errors show above the same form and model.
        RequestBeingMade = false;
        if (result.Successful)
        {
            IsAccountCreated = true;
        }
        else
        {
            Errors = result.Errors;
            ShowErrors = true;
        }
        StateHasChanged();
    }

    public async Task OnCancelButtonClicked()
    {
        // Client-side navigation without a full reload, adding a history entry. The success card's
        // Okay button uses it too.
        NavigationManager.NavigateTo("/Welcome", false, false);
        await Task.CompletedTask;
    }
}
