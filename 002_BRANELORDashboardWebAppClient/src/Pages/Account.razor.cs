/*
 * Shows an account page where a signed-in user can request an email address change or update their
 * password, with the whole render tree built in C# through RenderTreeBuilder calls. On start-up
 * the component subscribes to the shared AppState change event, then awaits the cascaded
 * authentication state and copies the user's name into both form models. That sets dataLoaded,
 * which swaps the loading placeholder for the two forms. Each form's valid submit calls one
 * handler. The handler sets processingSubmission to show a "Submitting Data..." view, awaits the
 * IAuthService call, then stores a processed flag, a success flag and any errors for the next
 * render. Each handler also clears the other form's result, so only the most recent submission's
 * outcome is shown.
 */
namespace BRANELOR.Dashboard.WebApp.Client.Pages
{
    using BRANELOR.Dashboard.WebApp.Client.Services;
    using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
    using BRANELOR.Dashboard.WebApp.Shared;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading.Tasks;


    /// <summary>
    /// Routable at /Account. The component has no markup file, so every element, attribute and
    /// sequence number below is written by hand, and each sequence number must stay tied to its own
    /// line of code for Blazor's diffing to pair old and new frames correctly.
    /// </summary>
    [Route("/Account")]
    public class Account : ComponentBase, IDisposable
    {
        /// <summary>
        /// Shared application state; only its StateChanged event is used, to re-render this page
        /// when another component changes that state.
        /// </summary>
        [Inject]
        private AppState AppState { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Service that sends the email-change and password-update requests and returns a result
        /// with Successful and Errors.
        /// </summary>
        [Inject]
        private IAuthService AuthService { get; set; }

        /// <summary>
        /// Both models live in fields rather than inside the forms, so typed values survive the
        /// forms being removed from the tree while a submission is in progress.
        /// </summary>
        private ChangeEmailRequestModel changeEmailRequestModel = new();
        private UpdatePasswordModel updatePasswordModel = new();
        /// <summary>
        /// Stays false until OnInitializedAsync has read the authentication state, and keeps the
        /// forms hidden until the models carry the user's name.
        /// </summary>
        private bool dataLoaded;
        /// <summary>
        /// Each Show flag guards the loop over its matching error list, so that list is enumerated
        /// only after a failed result has been stored in it.
        /// </summary>
        private bool ShowEmailChangeErrors;
        private IEnumerable<string> EmailChangeErrors;
        private bool ShowPasswordUpdateErrors;
        private IEnumerable<string> PasswordUpdateErrors;
        /// <summary>
        /// Processed says a submission of that kind finished; Successful picks the success or
        /// failure heading. Successful means nothing while Processed is false.
        /// </summary>
        private bool emailChangeRequestProcessed;
        private bool passwordUpdateProcessed;
        private string user = string.Empty;
        private bool emailChangeRequestSuccessful;
        private bool passwordUpdateSuccessful;
        /// <summary>
        /// True only while an AuthService call is awaited; the render then replaces both forms with
        /// a "Submitting Data..." view.
        /// </summary>
        private bool processingSubmission;
        /// <summary>
        /// Held in a field so Dispose can unsubscribe the exact delegate instance that
        /// OnInitialized added; a fresh lambda would not match and would stay attached.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Supplied by an ancestor that cascades the authentication state. OnInitializedAsync
        /// awaits it, so the page expects that ancestor to be present.
        /// </summary>
        [CascadingParameter]
        public Task<AuthenticationState> AuthenticationStateTask { get; set; }

        private bool IsChangeEmailLinkSent { get; set; }

        /// <summary>
        /// Builds the page from nested RenderFragment lambdas, one per component's ChildContent.
        /// Each Open call must be paired with the matching Close call on the same builder, in
        /// order, or the tree is malformed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // AuthorizeView picks between the Authorized and NotAuthorized fragments below
            // according to the current user's authorization.
            builder.OpenComponent<AuthorizeView>(0);
            // Rendered for an authorized user. A title row comes first, then one of three states:
            // loading, submitting, or the two forms.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)((context) => (authorizedBuilder) => {
                authorizedBuilder.OpenComponent<Row>(2);
                authorizedBuilder.AddAttribute(3, "ChildContent", (RenderFragment)((rowBuilder) => {
                    rowBuilder.OpenComponent<Col>(4);
                    // Col's Span parameter has type OneOf<string, int>. AddAttribute takes an
                    // object, so the int is converted to that type first to match the parameter's
                    // declared type.
                    rowBuilder.AddAttribute(5, "Span", (OneOf.OneOf<string, int>)24);
                    rowBuilder.AddAttribute(6, "Class", "installation-statistics-column");
                    rowBuilder.AddAttribute(7, "ChildContent", (RenderFragment)((colBuilder) => {
                        colBuilder.OpenComponent<Card>(8);
                        colBuilder.AddAttribute(9, "Bordered", false);
                        colBuilder.AddAttribute(10, "Class", "branelor-metrics-card-clear");
                        colBuilder.AddAttribute(11, "ChildContent", (RenderFragment)((cardBuilder) => {
                            cardBuilder.AddMarkupContent(12, "<h1 class=\"installation-insights-page-title\">Account</h1>");
                        }
                        ));
                        colBuilder.CloseComponent();
                    }
                    ));
                    rowBuilder.CloseComponent();
                }
                ));
                authorizedBuilder.CloseComponent();
                // Branch order matters: loading comes before submitting, so a render before
                // initialization finishes never shows the forms.
                if (!dataLoaded)
                {
                    authorizedBuilder.OpenComponent<Row>(13);
                    authorizedBuilder.AddAttribute(14, "ChildContent", (RenderFragment)((rowBuilder) => {
                        rowBuilder.OpenComponent<Card>(15);
                        rowBuilder.AddAttribute(16, "Bordered", false);
                        rowBuilder.AddAttribute(17, "Class", "installation-statistics-card-clear data-load");
                        rowBuilder.AddAttribute(18, "ChildContent", (RenderFragment)((cardBuilder) => {
                            // Fixed block of markup for a busy indicator, shown above the "Loading
                            // Data..." text. The same block is reused in the submitting view.
                            cardBuilder.AddMarkupContent(19, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                        }
                        ));
                        rowBuilder.CloseComponent();
                    }
                    ));
                    authorizedBuilder.CloseComponent();
                    // Whitespace markup between the two rows, carried over the way a markup file
                    // would keep it.
                    authorizedBuilder.AddMarkupContent(20, "\r\n            ");
                    authorizedBuilder.OpenComponent<Row>(21);
                    authorizedBuilder.AddAttribute(22, "ChildContent", (RenderFragment)((rowBuilder) => {
                        rowBuilder.OpenComponent<Card>(23);
                        rowBuilder.AddAttribute(24, "Bordered", false);
                        rowBuilder.AddAttribute(25, "Class", "installation-statistics-card-clear data-load");
                        rowBuilder.AddAttribute(26, "ChildContent", (RenderFragment)((cardBuilder) => {
                            cardBuilder.AddMarkupContent(27, "<p>Loading Data...</p>");
                        }
                        ));
                        rowBuilder.CloseComponent();
                    }
                    ));
                    authorizedBuilder.CloseComponent();
                }
                else
                {
                    // While a request is in flight both forms are removed from the tree. When they
                    // return they are recreated with new edit contexts, so old validation messages
                    // are gone but the model values remain.
                    if (processingSubmission)
                    {
                        authorizedBuilder.OpenComponent<Row>(28);
                        authorizedBuilder.AddAttribute(29, "ChildContent", (RenderFragment)((rowBuilder) => {
                            rowBuilder.OpenComponent<Card>(30);
                            rowBuilder.AddAttribute(31, "Bordered", false);
                            rowBuilder.AddAttribute(32, "Class", "installation-statistics-card-clear data-load");
                            rowBuilder.AddAttribute(33, "ChildContent", (RenderFragment)((cardBuilder) => {
                                cardBuilder.AddMarkupContent(34, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                            }
                            ));
                            rowBuilder.CloseComponent();
                        }
                        ));
                        authorizedBuilder.CloseComponent();
                        authorizedBuilder.AddMarkupContent(35, "\r\n                ");
                        authorizedBuilder.OpenComponent<Row>(36);
                        authorizedBuilder.AddAttribute(37, "ChildContent", (RenderFragment)((rowBuilder) => {
                            rowBuilder.OpenComponent<Card>(38);
                            rowBuilder.AddAttribute(39, "Bordered", false);
                            rowBuilder.AddAttribute(40, "Class", "installation-statistics-card-clear data-load");
                            rowBuilder.AddAttribute(41, "ChildContent", (RenderFragment)((cardBuilder) => {
                                cardBuilder.AddMarkupContent(42, "<p>Submitting Data...</p>");
                            }
                            ));
                            rowBuilder.CloseComponent();
                        }
                        ));
                        authorizedBuilder.CloseComponent();
                    }
                    else
                    {
                        authorizedBuilder.OpenComponent<Row>(43);
                        authorizedBuilder.AddAttribute(44, "ChildContent", (RenderFragment)((rowBuilder) => {
                            rowBuilder.OpenComponent<Col>(45);
                            rowBuilder.AddAttribute(46, "Span", (OneOf.OneOf<string, int>)24);
                            rowBuilder.AddAttribute(47, "Class", "installation-statistics-column");
                            rowBuilder.AddAttribute(48, "ChildContent", (RenderFragment)((colBuilder) => {
                                colBuilder.OpenComponent<Card>(49);
                                colBuilder.AddAttribute(50, "Bordered", false);
                                colBuilder.AddAttribute(51, "Class", "installation-statistics-card table-card");
                                colBuilder.AddAttribute(52, "ChildContent", (RenderFragment)((cardBuilder) => {
                                    // The heading depends on two flags.
                                    // emailChangeRequestProcessed says a request finished, and
                                    // emailChangeRequestSuccessful picks which text is shown. A
                                    // new password submission clears the first flag.
                                    if (emailChangeRequestProcessed)
                                    {
                                        if (emailChangeRequestSuccessful)
                                        {
                                            cardBuilder.AddMarkupContent(53, "<h4 class=\"accountInfoText\">An message has been sent to the new email address. To change the email address please follow the instructions in that message.</h4>");
                                        }
                                        else
                                        {
                                            cardBuilder.AddMarkupContent(54, "<h4 class=\"accountInfoText\">It was not possible to process the email change request at this time.</h4>");
                                        }
                                    }
                                    // Example: a failed email request with errors ["a", "b"] sets
                                    // ShowEmailChangeErrors, so one div with two p elements
                                    // appears under the failure heading. A later password
                                    // submission clears the flag, so both are removed.
                                    if (ShowEmailChangeErrors)
                                    {
                                        cardBuilder.OpenElement(55, "div");
                                        // Sequence numbers are reused on every loop pass; Blazor
                                        // expects this, because they mark a position in the code,
                                        // not in the output.
                                        foreach (var error in EmailChangeErrors)
                                        {
                                            cardBuilder.OpenElement(56, "p");
                                            cardBuilder.AddAttribute(57, "class", "login-error-text accountInfoText");
                                            cardBuilder.AddContent(58, error);
                                            cardBuilder.CloseElement();
                                        }

                                        cardBuilder.CloseElement();
                                    }
                                    cardBuilder.OpenElement(59, "div");
                                    cardBuilder.AddAttribute(60, "class", "card");
                                    cardBuilder.OpenElement(61, "div");
                                    cardBuilder.AddAttribute(62, "class", "card-body");
                                    // EditForm calls OnValidSubmit only after the
                                    // DataAnnotationsValidator below has found the model valid; an
                                    // invalid model shows messages instead and the handler is not
                                    // run.
                                    cardBuilder.OpenComponent<EditForm>(63);
                                    cardBuilder.AddAttribute(64, "Model", changeEmailRequestModel);
                                    // Creating the callback with this as receiver makes Blazor
                                    // re-render this component once the handler's task completes,
                                    // on top of the handler's own StateHasChanged calls.
                                    cardBuilder.AddAttribute(65, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleEmailChangeRequestSubmission));
                                    cardBuilder.AddAttribute(66, "ChildContent", (RenderFragment<EditContext>)((emailChangeRequestForm) => (formBuilder) => {
                                        formBuilder.OpenComponent<DataAnnotationsValidator>(67);
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(68, "\r\n                                        ");
                                        formBuilder.OpenComponent<ValidationSummary>(69);
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(70, "    \r\n                                        ");
                                        formBuilder.OpenElement(71, "div");
                                        formBuilder.AddAttribute(72, "class", "form-group login-text-inputs");
                                        formBuilder.AddMarkupContent(73, "<label for=\"newEmail\">New Email</label>\r\n                                            <br>\r\n                                            ");
                                        formBuilder.OpenComponent<InputText>(74);
                                        formBuilder.AddAttribute(75, "Id", "newEmail");
                                        formBuilder.AddAttribute(76, "type", "email");
                                        formBuilder.AddAttribute(77, "class", "form-control login-input-box");
                                        // Value, ValueChanged and ValueExpression together give
                                        // the two-way binding that @bind-Value would generate.
                                        // ValueExpression names the model field so the edit
                                        // context can attach validation to it.
                                        formBuilder.AddAttribute(78, "Value", changeEmailRequestModel.NewEmail);
                                        formBuilder.AddAttribute(79, "ValueChanged", EventCallback.Factory.Create<string>(this, value => changeEmailRequestModel.NewEmail = value));
                                        formBuilder.AddAttribute(80, "ValueExpression", (Expression<Func<string>>)(() => changeEmailRequestModel.NewEmail));
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(81, "\r\n                                            ");
                                        formBuilder.OpenComponent<ValidationMessage<string>>(82);
                                        // The same field expression as the input's
                                        // ValueExpression, so this message shows only the errors
                                        // for NewEmail.
                                        formBuilder.AddAttribute(83, "For", (Expression<Func<string>>)(() => changeEmailRequestModel.NewEmail));
                                        formBuilder.CloseComponent();
                                        formBuilder.CloseElement();
                                        formBuilder.AddMarkupContent(84, "\r\n                                        <br>\r\n                                        ");
                                        formBuilder.OpenElement(85, "div");
                                        formBuilder.AddAttribute(86, "class", "form-group login-text-inputs");
                                        formBuilder.AddMarkupContent(87, "<label for=\"emailPassword\">Current Password</label>\r\n                                            <br>\r\n                                            ");
                                        formBuilder.OpenComponent<InputText>(88);
                                        formBuilder.AddAttribute(89, "Id", "emailPassword");
                                        formBuilder.AddAttribute(90, "type", "password");
                                        formBuilder.AddAttribute(91, "class", "form-control login-input-box");
                                        formBuilder.AddAttribute(92, "Value", changeEmailRequestModel.Password);
                                        formBuilder.AddAttribute(93, "ValueChanged", EventCallback.Factory.Create<string>(this, value => changeEmailRequestModel.Password = value));
                                        formBuilder.AddAttribute(94, "ValueExpression", (Expression<Func<string>>)(() => changeEmailRequestModel.Password));
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(95, "\r\n                                            ");
                                        formBuilder.OpenComponent<ValidationMessage<string>>(96);
                                        formBuilder.AddAttribute(97, "For", (Expression<Func<string>>)(() => changeEmailRequestModel.Password));
                                        formBuilder.CloseComponent();
                                        formBuilder.CloseElement();
                                        formBuilder.AddMarkupContent(98, "\r\n                                        <br>\r\n                                        ");
                                        // A plain submit button inside the form, which makes
                                        // EditForm run validation and then OnValidSubmit.
                                        formBuilder.AddMarkupContent(99, "<div class><div class=\"login-button-group\"><button type=\"submit\" class=\"login-button\">Request Email Change</button></div></div>");
                                    }
                                    ));
                                    cardBuilder.CloseComponent();
                                    cardBuilder.CloseElement();
                                    cardBuilder.CloseElement();
                                }
                                ));
                                colBuilder.CloseComponent();
                            }
                            ));
                            rowBuilder.CloseComponent();
                        }
                        ));
                        authorizedBuilder.CloseComponent();
                        authorizedBuilder.OpenComponent<Row>(100);
                        authorizedBuilder.AddAttribute(101, "ChildContent", (RenderFragment)((rowBuilder) => {
                            rowBuilder.OpenComponent<Col>(102);
                            rowBuilder.AddAttribute(103, "Span", (OneOf.OneOf<string, int>)24);
                            rowBuilder.AddAttribute(104, "Class", "installation-statistics-column");
                            rowBuilder.AddAttribute(105, "ChildContent", (RenderFragment)((colBuilder) => {
                                colBuilder.OpenComponent<Card>(106);
                                colBuilder.AddAttribute(107, "Bordered", false);
                                colBuilder.AddAttribute(108, "Class", "installation-statistics-card table-card");
                                colBuilder.AddAttribute(109, "ChildContent", (RenderFragment)((cardBuilder) => {
                                    // Same pattern as the email card, driven by the password
                                    // flags; an email submission clears passwordUpdateProcessed,
                                    // which hides this heading.
                                    if (passwordUpdateProcessed)
                                    {
                                        if (passwordUpdateSuccessful)
                                        {
                                            cardBuilder.AddMarkupContent(110, "<h4 class=\"accountInfoText\">Password successfully updated.</h4>");
                                        }
                                        else
                                        {
                                            cardBuilder.AddMarkupContent(111, "<h4 class=\"accountInfoText\">Password not updated.</h4>");
                                        }
                                    }
                                    // Unlike the email errors, password errors sit inside a div
                                    // marked as an alert.
                                    if (ShowPasswordUpdateErrors)
                                    {
                                        cardBuilder.OpenElement(112, "div");
                                        cardBuilder.AddAttribute(113, "class", "alert alert-danger");
                                        cardBuilder.AddAttribute(114, "role", "alert");
                                        foreach (var error in PasswordUpdateErrors)
                                        {
                                            cardBuilder.OpenElement(115, "p");
                                            cardBuilder.AddAttribute(116, "class", "login-error-text accountInfoText");
                                            cardBuilder.AddContent(117, error);
                                            cardBuilder.CloseElement();
                                        }

                                        cardBuilder.CloseElement();
                                    }
                                    // This form is added straight into the card, without the extra
                                    // card and card-body divs that wrap the email form.
                                    cardBuilder.OpenComponent<EditForm>(118);
                                    cardBuilder.AddAttribute(119, "Model", updatePasswordModel);
                                    cardBuilder.AddAttribute(120, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandlePasswordUpdateSubmission));
                                    cardBuilder.AddAttribute(121, "ChildContent", (RenderFragment<EditContext>)((passwordChangeForm) => (formBuilder) => {
                                        formBuilder.OpenComponent<DataAnnotationsValidator>(122);
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(123, "\r\n                                ");
                                        formBuilder.OpenComponent<ValidationSummary>(124);
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(125, "\r\n                                ");
                                        formBuilder.OpenElement(126, "div");
                                        formBuilder.AddAttribute(127, "class", "form-group login-text-inputs");
                                        formBuilder.AddMarkupContent(128, "<label for=\"passwordNewPassword\">New Password</label>\r\n                                    <br>\r\n                                    ");
                                        formBuilder.OpenComponent<InputText>(129);
                                        formBuilder.AddAttribute(130, "Id", "passwordNewPassword");
                                        formBuilder.AddAttribute(131, "type", "password");
                                        formBuilder.AddAttribute(132, "class", "form-control login-input-box");
                                        // Same hand-written two-way binding as the email inputs,
                                        // here for the new password.
                                        formBuilder.AddAttribute(133, "Value", updatePasswordModel.NewPassword);
                                        formBuilder.AddAttribute(134, "ValueChanged", EventCallback.Factory.Create<string>(this, value => updatePasswordModel.NewPassword = value));
                                        formBuilder.AddAttribute(135, "ValueExpression", (Expression<Func<string>>)(() => updatePasswordModel.NewPassword));
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(136, "\r\n                                    ");
                                        formBuilder.OpenComponent<ValidationMessage<string>>(137);
                                        formBuilder.AddAttribute(138, "For", (Expression<Func<string>>)(() => updatePasswordModel.NewPassword));
                                        formBuilder.CloseComponent();
                                        formBuilder.CloseElement();
                                        formBuilder.AddMarkupContent(139, "\r\n                                <br>                      \r\n                                ");
                                        formBuilder.OpenElement(140, "div");
                                        formBuilder.AddAttribute(141, "class", "form-group login-text-inputs");
                                        formBuilder.AddMarkupContent(142, "<label for=\"paasswordConfirmNewPassword\">Confirm New Password</label>\r\n                                    <br>\r\n                                    ");
                                        formBuilder.OpenComponent<InputText>(143);
                                        formBuilder.AddAttribute(144, "Id", "paasswordConfirmNewPassword");
                                        formBuilder.AddAttribute(145, "type", "password");
                                        formBuilder.AddAttribute(146, "class", "form-control login-input-box");
                                        // The confirm field is bound the same way; any check that
                                        // it equals NewPassword comes from the model's data
                                        // annotations, which the validator applies.
                                        formBuilder.AddAttribute(147, "Value", updatePasswordModel.ConfirmNewPassword);
                                        formBuilder.AddAttribute(148, "ValueChanged", EventCallback.Factory.Create<string>(this, value => updatePasswordModel.ConfirmNewPassword = value));
                                        formBuilder.AddAttribute(149, "ValueExpression", (Expression<Func<string>>)(() => updatePasswordModel.ConfirmNewPassword));
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(150, "\r\n                                    ");
                                        formBuilder.OpenComponent<ValidationMessage<string>>(151);
                                        formBuilder.AddAttribute(152, "For", (Expression<Func<string>>)(() => updatePasswordModel.ConfirmNewPassword));
                                        formBuilder.CloseComponent();
                                        formBuilder.CloseElement();
                                        formBuilder.AddMarkupContent(153, "\r\n                                <br>                       \r\n                                ");
                                        formBuilder.OpenElement(154, "div");
                                        formBuilder.AddAttribute(155, "class", "form-group login-text-inputs");
                                        formBuilder.AddMarkupContent(156, "<label for=\"passwordPassword\">Current Password</label>\r\n                                    <br>\r\n                                    ");
                                        // The current password is posted together with the new one
                                        // in updatePasswordModel.
                                        formBuilder.OpenComponent<InputText>(157);
                                        formBuilder.AddAttribute(158, "Id", "passwordPassword");
                                        formBuilder.AddAttribute(159, "type", "password");
                                        formBuilder.AddAttribute(160, "class", "form-control login-input-box");
                                        formBuilder.AddAttribute(161, "Value", updatePasswordModel.Password);
                                        formBuilder.AddAttribute(162, "ValueChanged", EventCallback.Factory.Create<string>(this, value => updatePasswordModel.Password = value));
                                        formBuilder.AddAttribute(163, "ValueExpression", (Expression<Func<string>>)(() => updatePasswordModel.Password));
                                        formBuilder.CloseComponent();
                                        formBuilder.AddMarkupContent(164, "\r\n                                    ");
                                        formBuilder.OpenComponent<ValidationMessage<string>>(165);
                                        formBuilder.AddAttribute(166, "For", (Expression<Func<string>>)(() => updatePasswordModel.Password));
                                        formBuilder.CloseComponent();
                                        formBuilder.CloseElement();
                                        formBuilder.AddMarkupContent(167, "\r\n                                <br>\r\n                                ");
                                        formBuilder.AddMarkupContent(168, "<div class><div class=\"login-button-group\"><button type=\"submit\" class=\"login-button\">Submit Password Update</button></div></div>");
                                    }
                                    ));
                                    cardBuilder.CloseComponent();
                                }
                                ));
                                colBuilder.CloseComponent();
                            }
                            ));
                            rowBuilder.CloseComponent();
                        }
                        ));
                        authorizedBuilder.CloseComponent();
                    }
                }
            }
            ));
            // For a user who is not authorized, rendering this fragment navigates to the relative
            // "Welcome" path without a full page load and without replacing the history entry; it
            // adds no content.
            builder.AddAttribute(169, "NotAuthorized", (RenderFragment<AuthenticationState>)((context) => _ => {
                NavigationManager.NavigateTo("Welcome", false, false);
            }
            ));
            builder.CloseComponent();
            builder.AddMarkupContent(170, "\r\n\r\n\r\n");
            // A style element emitted with the page, which sets the background of elements with
            // the ant-layout class while this page is shown.
            builder.AddMarkupContent(171, "<style>\r\n.ant-layout{\r\n    background: #151515;\r\n}    \r\n</style>");
        }

        /// <summary>
        /// Blazor runs this after OnInitialized, so the StateChanged subscription already exists
        /// here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Waits for the cascaded authentication state, so an unfinished check delays only this
            // step and the page meanwhile renders its loading view.
            var authState = await AuthenticationStateTask;
            // If the identity has no name, both models get null for User.
            changeEmailRequestModel.User = authState.User.Identity.Name;
            updatePasswordModel.User = authState.User.Identity.Name;
            // Setting dataLoaded and asking for a render moves the page out of the loading branch
            // and shows the forms with User already filled in.
            dataLoaded = true;
            StateHasChanged();
        }

        /// <summary>
        /// Ignores changes raised by this component itself. Other changes are marshalled onto the
        /// renderer's context with InvokeAsync, since the event may be raised from outside this
        /// component's render flow.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Wraps the async handler in an Action to match the event's delegate type and keeps it in
        /// a field for removal in Dispose.
        /// </summary>
        protected override void OnInitialized()
        {
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        /// <summary>
        /// Blazor calls this when the component leaves the tree; removing the handler stops
        /// AppState from holding on to, and re-rendering, a page that is gone.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }

        /// <summary>
        /// Runs only after the email form is valid. The first render shows the submitting view and
        /// clears the password result and both error lists. The second render, after the service
        /// replies, shows the email result.
        /// </summary>
        private async Task HandleEmailChangeRequestSubmission()
        {
            processingSubmission = true;
            passwordUpdateProcessed = false;
            ShowEmailChangeErrors = false;
            ShowPasswordUpdateErrors = false;
            // Renders before the await so the submitting view appears while the request is
            // pending.
            StateHasChanged();

            var result = await AuthService.ChangeEmailRequest(changeEmailRequestModel);
            // Cleared before either branch, so both outcomes render the forms again.
            processingSubmission = false;

            // On success the old EmailChangeErrors list is left in place but hidden, since
            // ShowEmailChangeErrors stays false.
            if (result.Successful)
            {
                emailChangeRequestProcessed = true;
                emailChangeRequestSuccessful = true;
                StateHasChanged();
            }
            else
            {
                ShowEmailChangeErrors = true;
                emailChangeRequestProcessed = true;
                emailChangeRequestSuccessful = false;
                // The render loops over this list whenever ShowEmailChangeErrors is true, so a
                // failed result needs a non-null Errors.
                EmailChangeErrors = result.Errors;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Mirror of the email handler. Example: a failed password update after a successful email
        /// request leaves the email card with no heading, because emailChangeRequestProcessed is
        /// cleared, and shows "Password not updated." with each error in the alert.
        /// </summary>
        private async Task HandlePasswordUpdateSubmission()
        {
            processingSubmission = true;
            emailChangeRequestProcessed = false;
            ShowPasswordUpdateErrors = false;
            ShowEmailChangeErrors = false;
            // Forces the submitting view before the request is awaited, the same as in the email
            // handler.
            StateHasChanged();

            var result = await AuthService.UpdatePassword(updatePasswordModel);
            processingSubmission = false;

            if (result.Successful)
            {
                passwordUpdateProcessed = true;
                passwordUpdateSuccessful = true;
                StateHasChanged();
            }
            else
            {
                // Sets the flag and the list together so the next render can enumerate
                // PasswordUpdateErrors.
                ShowPasswordUpdateErrors = true;
                passwordUpdateProcessed = true;
                passwordUpdateSuccessful = false;
                PasswordUpdateErrors = result.Errors;
                StateHasChanged();
            }
        }
    }
}
