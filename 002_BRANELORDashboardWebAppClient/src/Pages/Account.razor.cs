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
    using System.Threading.Tasks;


    /// <summary>
    /// The page is reached at /Account. Signed-out visitors are moved to the welcome page by the
    /// NotAuthorized fragment.
    /// </summary>
    [Route("/Account")]
    public class Account : ComponentBase, IDisposable
    {
        [Inject]
        private AppState AppState { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IAuthService AuthService { get; set; }

        /// <summary>
        /// The models live as long as the page. Field values stay in the inputs after a submission,
        /// whether it succeeded or failed.
        /// </summary>
        private ChangeEmailRequestModel changeEmailRequestModel = new();
        private UpdatePasswordModel updatePasswordModel = new();
        /// <summary>
        /// This stays false until the user name has been read, which keeps the forms hidden until
        /// then.
        /// </summary>
        private bool dataLoaded;
        private bool ShowEmailChangeErrors;
        private IEnumerable<string> EmailChangeErrors;
        private bool ShowPasswordUpdateErrors;
        private IEnumerable<string> PasswordUpdateErrors;
        private bool emailChangeRequestProcessed;
        private bool passwordUpdateProcessed;
        private string user = string.Empty;
        private bool emailChangeRequestSuccessfull;
        private bool passwordUpdateSuccessfull;
        private bool processingSubmission;
        /// <summary>
        /// This holds the subscribed delegate so the same instance can be removed in Dispose.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// This is supplied by an ancestor. It is awaited once, during initialization.
        /// </summary>
        [CascadingParameter]
        public Task<AuthenticationState> AuthenticationStateTask { get; set; }

        /// <summary>
        /// Nothing shown here reads or sets this property.
        /// </summary>
        private bool IsChangeEmailLinkSent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // AuthorizeView picks between the Authorized and NotAuthorized fragments using the
            // cascading authentication state.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(0);
            __builder.AddAttribute(1, "Authorized", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                __builder2.OpenComponent<global::AntDesign.Row>(2);
                __builder2.AddAttribute(3, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::AntDesign.Col>(4);
                    // Ant Design uses a 24-column grid, so a span of 24 makes the column full
                    // width.
                    __builder3.AddAttribute(5, "Span", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::OneOf.OneOf<string, int>>(24));
                    __builder3.AddAttribute(6, "Class", "installation-statistics-column");
                    __builder3.AddAttribute(7, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::AntDesign.Card>(8);
                        __builder4.AddAttribute(9, "Bordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                        __builder4.AddAttribute(10, "Class", "branelor-metrics-card-clear");
                        __builder4.AddAttribute(11, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(12, "<h1 class=\"installation-insights-page-title\">Account</h1>");
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                // The page title card above always renders. The branch below picks between
                // loading, submitting and the two forms.
                if (!dataLoaded)
                {
                    __builder2.OpenComponent<global::AntDesign.Row>(13);
                    __builder2.AddAttribute(14, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenComponent<global::AntDesign.Card>(15);
                        __builder3.AddAttribute(16, "Bordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                        __builder3.AddAttribute(17, "Class", "installation-statistics-card-clear data-load");
                        __builder3.AddAttribute(18, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddMarkupContent(19, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(20, "\r\n            ");
                    __builder2.OpenComponent<global::AntDesign.Row>(21);
                    __builder2.AddAttribute(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenComponent<global::AntDesign.Card>(23);
                        __builder3.AddAttribute(24, "Bordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                        __builder3.AddAttribute(25, "Class", "installation-statistics-card-clear data-load");
                        __builder3.AddAttribute(26, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddMarkupContent(27, "<p>Loading Data...</p>");
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                else
                {
                    // While a submission is running, neither form is rendered. A second request
                    // therefore cannot start from this page until the current one finishes and
                    // this flag is cleared again.
                    if (processingSubmission)
                    {
                        __builder2.OpenComponent<global::AntDesign.Row>(28);
                        __builder2.AddAttribute(29, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.OpenComponent<global::AntDesign.Card>(30);
                            __builder3.AddAttribute(31, "Bordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                            __builder3.AddAttribute(32, "Class", "installation-statistics-card-clear data-load");
                            __builder3.AddAttribute(33, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddMarkupContent(34, "<div class=\"lds-roller lds-roller-light\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>");
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(35, "\r\n                ");
                        __builder2.OpenComponent<global::AntDesign.Row>(36);
                        __builder2.AddAttribute(37, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.OpenComponent<global::AntDesign.Card>(38);
                            __builder3.AddAttribute(39, "Bordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                            __builder3.AddAttribute(40, "Class", "installation-statistics-card-clear data-load");
                            __builder3.AddAttribute(41, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddMarkupContent(42, "<p>Submitting Data...</p>");
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                    else
                    {
                        __builder2.OpenComponent<global::AntDesign.Row>(43);
                        __builder2.AddAttribute(44, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.OpenComponent<global::AntDesign.Col>(45);
                            __builder3.AddAttribute(46, "Span", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::OneOf.OneOf<string, int>>(24));
                            __builder3.AddAttribute(47, "Class", "installation-statistics-column");
                            __builder3.AddAttribute(48, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.OpenComponent<global::AntDesign.Card>(49);
                                __builder4.AddAttribute(50, "Bordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                                __builder4.AddAttribute(51, "Class", "installation-statistics-card table-card");
                                __builder4.AddAttribute(52, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                    // The heading depends on two flags.
                                    // emailChangeRequestProcessed says a request finished, and
                                    // emailChangeRequestSuccessfull picks which text is shown. A
                                    // new password submission clears the first flag.
                                    if (emailChangeRequestProcessed)
                                    {
                                        if (emailChangeRequestSuccessfull)
                                        {
                                            __builder5.AddMarkupContent(53, "<h4 class=\"accountInfoText\">An message has been sent to the new email address. To change the email address please follow the instructions in that message.</h4>");
                                        }
                                        else
                                        {
                                            __builder5.AddMarkupContent(54, "<h4 class=\"accountInfoText\">It was not possible to process the email change request at this time.</h4>");
                                        }
                                    }
                                    // Server-side error texts are listed one paragraph each, below
                                    // the heading.
                                    if (ShowEmailChangeErrors)
                                    {
                                        __builder5.OpenElement(55, "div");
                                        foreach (var error in EmailChangeErrors)
                                        {
                                            __builder5.OpenElement(56, "p");
                                            __builder5.AddAttribute(57, "class", "login-error-text accountInfoText");
                                            __builder5.AddContent(58, error);
                                            __builder5.CloseElement();
                                        }

                                        __builder5.CloseElement();
                                    }
                                    __builder5.OpenElement(59, "div");
                                    __builder5.AddAttribute(60, "class", "card");
                                    __builder5.OpenElement(61, "div");
                                    __builder5.AddAttribute(62, "class", "card-body");
                                    __builder5.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.EditForm>(63);
                                    // OnValidSubmit only fires after the DataAnnotationsValidator
                                    // inside the form finds no errors. Invalid input never reaches
                                    // the service.
                                    __builder5.AddAttribute(64, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(changeEmailRequestModel));
                                    __builder5.AddAttribute(65, "OnValidSubmit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.EditContext>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.EditContext>(this, HandleEmailChangeRequestSubmission)));
                                    __builder5.AddAttribute(66, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Forms.EditContext>)((emailChangeRequestForm) => (__builder6) => {
                                        // This validator applies the data annotation attributes on
                                        // the model to the form. Without it, OnValidSubmit would
                                        // fire without those checks.
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.DataAnnotationsValidator>(67);
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(68, "\r\n                                        ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationSummary>(69);
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(70, "    \r\n                                        ");
                                        __builder6.OpenElement(71, "div");
                                        __builder6.AddAttribute(72, "class", "form-group login-text-inputs");
                                        __builder6.AddMarkupContent(73, "<label for=\"newEmail\">New Email</label>\r\n                                            <br>\r\n                                            ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(74);
                                        __builder6.AddAttribute(75, "Id", "newEmail");
                                        __builder6.AddAttribute(76, "type", "email");
                                        __builder6.AddAttribute(77, "class", "form-control login-input-box");
                                        __builder6.AddAttribute(78, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((changeEmailRequestModel.NewEmail)));
                                        __builder6.AddAttribute(79, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => changeEmailRequestModel.NewEmail = __value, changeEmailRequestModel.NewEmail))));
                                        // ValueExpression tells the input which model field it
                                        // edits. Validation messages and field state are matched
                                        // to the field through this expression.
                                        __builder6.AddAttribute(80, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => changeEmailRequestModel.NewEmail));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(81, "\r\n                                            ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>>(82);
                                        // The For expression must point at the same field as the
                                        // input's ValueExpression, or the field's message will not
                                        // appear here.
                                        __builder6.AddAttribute(83, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => changeEmailRequestModel.NewEmail));
                                        __builder6.CloseComponent();
                                        __builder6.CloseElement();
                                        __builder6.AddMarkupContent(84, "\r\n                                        <br>\r\n                                        ");
                                        __builder6.OpenElement(85, "div");
                                        __builder6.AddAttribute(86, "class", "form-group login-text-inputs");
                                        __builder6.AddMarkupContent(87, "<label for=\"emailPassword\">Current Password</label>\r\n                                            <br>\r\n                                            ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(88);
                                        __builder6.AddAttribute(89, "Id", "emailPassword");
                                        __builder6.AddAttribute(90, "type", "password");
                                        __builder6.AddAttribute(91, "class", "form-control login-input-box");
                                        __builder6.AddAttribute(92, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((changeEmailRequestModel.Password)));
                                        __builder6.AddAttribute(93, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => changeEmailRequestModel.Password = __value, changeEmailRequestModel.Password))));
                                        __builder6.AddAttribute(94, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => changeEmailRequestModel.Password));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(95, "\r\n                                            ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>>(96);
                                        __builder6.AddAttribute(97, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => changeEmailRequestModel.Password));
                                        __builder6.CloseComponent();
                                        __builder6.CloseElement();
                                        __builder6.AddMarkupContent(98, "\r\n                                        <br>\r\n                                        ");
                                        __builder6.AddMarkupContent(99, "<div class><div class=\"login-button-group\"><button type=\"submit\" class=\"login-button\">Request Email Change</button></div></div>");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.CloseElement();
                                    __builder5.CloseElement();
                                }
                                ));
                                __builder4.CloseComponent();
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.OpenComponent<global::AntDesign.Row>(100);
                        __builder2.AddAttribute(101, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.OpenComponent<global::AntDesign.Col>(102);
                            __builder3.AddAttribute(103, "Span", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::OneOf.OneOf<string, int>>(24));
                            __builder3.AddAttribute(104, "Class", "installation-statistics-column");
                            __builder3.AddAttribute(105, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.OpenComponent<global::AntDesign.Card>(106);
                                __builder4.AddAttribute(107, "Bordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                                __builder4.AddAttribute(108, "Class", "installation-statistics-card table-card");
                                __builder4.AddAttribute(109, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                    // This has the same two-flag pattern as the email card. A
                                    // later email submission hides this message by clearing
                                    // passwordUpdateProcessed.
                                    if (passwordUpdateProcessed)
                                    {
                                        if (passwordUpdateSuccessfull)
                                        {
                                            __builder5.AddMarkupContent(110, "<h4 class=\"accountInfoText\">Password successfully updated.</h4>");
                                        }
                                        else
                                        {
                                            __builder5.AddMarkupContent(111, "<h4 class=\"accountInfoText\">Password not updated.</h4>");
                                        }
                                    }
                                    // PasswordUpdateErrors is only read while this flag is true.
                                    if (ShowPasswordUpdateErrors)
                                    {
                                        __builder5.OpenElement(112, "div");
                                        __builder5.AddAttribute(113, "class", "alert alert-danger");
                                        __builder5.AddAttribute(114, "role", "alert");
                                        foreach (var error in PasswordUpdateErrors)
                                        {
                                            __builder5.OpenElement(115, "p");
                                            __builder5.AddAttribute(116, "class", "login-error-text accountInfoText");
                                            __builder5.AddContent(117, error);
                                            __builder5.CloseElement();
                                        }

                                        __builder5.CloseElement();
                                    }
                                    __builder5.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.EditForm>(118);
                                    // Validation on this model runs before
                                    // HandlePasswordUpdateSubmission is called. The handler only
                                    // runs once every annotated field passes.
                                    __builder5.AddAttribute(119, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(updatePasswordModel));
                                    __builder5.AddAttribute(120, "OnValidSubmit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.EditContext>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.EditContext>(this, HandlePasswordUpdateSubmission)));
                                    __builder5.AddAttribute(121, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Forms.EditContext>)((passwordChangeForm) => (__builder6) => {
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.DataAnnotationsValidator>(122);
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(123, "\r\n                                ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationSummary>(124);
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(125, "\r\n                                ");
                                        __builder6.OpenElement(126, "div");
                                        __builder6.AddAttribute(127, "class", "form-group login-text-inputs");
                                        __builder6.AddMarkupContent(128, "<label for=\"passwordNewPassword\">New Password</label>\r\n                                    <br>\r\n                                    ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(129);
                                        __builder6.AddAttribute(130, "Id", "passwordNewPassword");
                                        __builder6.AddAttribute(131, "type", "password");
                                        __builder6.AddAttribute(132, "class", "form-control login-input-box");
                                        __builder6.AddAttribute(133, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((updatePasswordModel.NewPassword)));
                                        __builder6.AddAttribute(134, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => updatePasswordModel.NewPassword = __value, updatePasswordModel.NewPassword))));
                                        __builder6.AddAttribute(135, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => updatePasswordModel.NewPassword));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(136, "\r\n                                    ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>>(137);
                                        __builder6.AddAttribute(138, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => updatePasswordModel.NewPassword));
                                        __builder6.CloseComponent();
                                        __builder6.CloseElement();
                                        __builder6.AddMarkupContent(139, "\r\n                                <br>                      \r\n                                ");
                                        __builder6.OpenElement(140, "div");
                                        __builder6.AddAttribute(141, "class", "form-group login-text-inputs");
                                        __builder6.AddMarkupContent(142, "<label for=\"paasswordConfirmNewPassword\">Confirm New Password</label>\r\n                                    <br>\r\n                                    ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(143);
                                        __builder6.AddAttribute(144, "Id", "paasswordConfirmNewPassword");
                                        __builder6.AddAttribute(145, "type", "password");
                                        __builder6.AddAttribute(146, "class", "form-control login-input-box");
                                        // The confirmation field is bound to its own property. Any
                                        // check that it matches NewPassword comes from the model's
                                        // annotations, not from this page.
                                        __builder6.AddAttribute(147, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((updatePasswordModel.ConfirmNewPassword)));
                                        __builder6.AddAttribute(148, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => updatePasswordModel.ConfirmNewPassword = __value, updatePasswordModel.ConfirmNewPassword))));
                                        __builder6.AddAttribute(149, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => updatePasswordModel.ConfirmNewPassword));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(150, "\r\n                                    ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>>(151);
                                        __builder6.AddAttribute(152, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => updatePasswordModel.ConfirmNewPassword));
                                        __builder6.CloseComponent();
                                        __builder6.CloseElement();
                                        __builder6.AddMarkupContent(153, "\r\n                                <br>                       \r\n                                ");
                                        __builder6.OpenElement(154, "div");
                                        __builder6.AddAttribute(155, "class", "form-group login-text-inputs");
                                        __builder6.AddMarkupContent(156, "<label for=\"passwordPassword\">Current Password</label>\r\n                                    <br>\r\n                                    ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(157);
                                        __builder6.AddAttribute(158, "Id", "passwordPassword");
                                        __builder6.AddAttribute(159, "type", "password");
                                        __builder6.AddAttribute(160, "class", "form-control login-input-box");
                                        __builder6.AddAttribute(161, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((updatePasswordModel.Password)));
                                        __builder6.AddAttribute(162, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => updatePasswordModel.Password = __value, updatePasswordModel.Password))));
                                        __builder6.AddAttribute(163, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => updatePasswordModel.Password));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(164, "\r\n                                    ");
                                        __builder6.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>>(165);
                                        __builder6.AddAttribute(166, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => updatePasswordModel.Password));
                                        __builder6.CloseComponent();
                                        __builder6.CloseElement();
                                        __builder6.AddMarkupContent(167, "\r\n                                <br>\r\n                                ");
                                        __builder6.AddMarkupContent(168, "<div class><div class=\"login-button-group\"><button type=\"submit\" class=\"login-button\">Submit Password Update</button></div></div>");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                }
                                ));
                                __builder4.CloseComponent();
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                }
            }
            ));
            __builder.AddAttribute(169, "NotAuthorized", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                // Navigation happens while the page is rendering. The fragment itself adds
                // nothing, so a signed-out visitor sees a blank area until the welcome page loads.
                // Passing false for forceLoad keeps the move inside the client app, so the app is
                // not reloaded.
                NavigationManager.NavigateTo("Welcome", false, false);
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(170, "\r\n\r\n\r\n");
            // The style block follows AuthorizeView, so the background is applied whether or not
            // the user is signed in.
            __builder.AddMarkupContent(171, "<style>\r\n.ant-layout{\r\n    background: #151515;\r\n}    \r\n</style>");
        }

        /// <summary>
        /// This loads the signed-in user's name into both form models before the forms are shown.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The task comes from a cascading authentication state higher in the tree. If no such
            // ancestor provides it, the await has nothing to wait on.
            var authState = await AuthenticationStateTask;
            // Both models carry the user name, so each request names the account without the user
            // typing it in.
            changeEmailRequestModel.User = authState.User.Identity.Name;
            updatePasswordModel.User = authState.User.Identity.Name;
            // Until this is set, the Authorized branch shows only the loading spinner and text,
            // never the forms.
            dataLoaded = true;
            // The framework also renders once this method completes. This call makes the forms
            // appear as soon as the flag is set.
            StateHasChanged();
        }

        /// <summary>
        /// This re-renders when some other component changes shared state. The Property argument is
        /// not looked at, so any property change causes a refresh.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Changes raised by this page itself are skipped, because its own handlers already
            // call StateHasChanged.
            if (Source != this)
            {
                // InvokeAsync runs the render on the renderer's dispatcher, since the event may be
                // raised from outside this component's render flow.
                await InvokeAsync(StateHasChanged);
            }
        }

        protected override void OnInitialized()
        {
            // The delegate is kept in a field so that Dispose removes the exact instance that was
            // added. A fresh lambda in Dispose would not match it, and the handler would stay
            // attached.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            // This runs in the synchronous OnInitialized, which the framework calls before
            // OnInitializedAsync. The subscription is therefore in place before the first await.
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            // Unsubscribing stops AppState from holding a reference to this page after it leaves
            // the screen. Without it, later state changes would call StateHasChanged on a disposed
            // component.
            AppState.StateChanged -= stateChangedHandler;
        }

        /// <summary>
        /// This sends the email change request with the new address and current password. The
        /// result decides which message and errors appear above the form.
        /// </summary>
        private async Task HandleEmailChangeRequestSubmission()
        {
            // The flag is set and the page re-rendered before the await, so the spinner shows for
            // the whole round trip. If StateHasChanged were moved after the call, the form would
            // stay on screen and could be submitted again.
            processingSubmission = true;
            // The password form's earlier result and both error lists are cleared. Only the
            // outcome of the latest request is ever shown, whichever form sent it.
            passwordUpdateProcessed = false;
            ShowEmailChangeErrors = false;
            ShowPasswordUpdateErrors = false;
            StateHasChanged();

            // The page does not catch exceptions from this call. If it throws,
            // processingSubmission stays true and the spinner remains on screen.
            var result = await AuthService.ChangeEmailRequest(changeEmailRequestModel);
            // The flag is cleared before the branch, so both success and failure bring the forms
            // back.
            processingSubmission = false;

            if (result.Successful)
            {
                emailChangeRequestProcessed = true;
                emailChangeRequestSuccessfull = true;
                StateHasChanged();
            }
            else
            {
                // Errors are shown together with the general failure heading. EmailChangeErrors is
                // only read while ShowEmailChangeErrors is true, so the two must be set together.
                ShowEmailChangeErrors = true;
                emailChangeRequestProcessed = true;
                emailChangeRequestSuccessfull = false;
                EmailChangeErrors = result.Errors;
                StateHasChanged();
            }
        }

        /// <summary>
        /// This sends the new password, its confirmation and the current password. The result is
        /// shown above the password form.
        /// </summary>
        private async Task HandlePasswordUpdateSubmission()
        {
            // This mirrors the email handler. It clears the email form's earlier outcome and both
            // error lists, then shows the spinner before awaiting the service.
            processingSubmission = true;
            emailChangeRequestProcessed = false;
            ShowPasswordUpdateErrors = false;
            ShowEmailChangeErrors = false;
            StateHasChanged();

            // As with the email request, an exception here would leave processingSubmission set.
            var result = await AuthService.UpdatePassword(updatePasswordModel);
            // The flag is reset on both outcomes so the forms come back after success or failure.
            processingSubmission = false;

            if (result.Successful)
            {
                passwordUpdateProcessed = true;
                passwordUpdateSuccessfull = true;
                StateHasChanged();
            }
            else
            {
                // PasswordUpdateErrors is only enumerated while ShowPasswordUpdateErrors is true,
                // so it is assigned in the same branch that raises the flag.
                ShowPasswordUpdateErrors = true;
                passwordUpdateProcessed = true;
                passwordUpdateSuccessfull = false;
                PasswordUpdateErrors = result.Errors;
                StateHasChanged();
            }
        }
    }
}
