/*
 * Renders a Blazor page at /ChangeEmail that logs the current user out, reads the query parameters
 * u, v and w into a ChangeEmailModel, and submits it once through AuthService.ChangeEmail as soon
 * as the page initialises. The flags RequestBeingMade, EmailSuccessfullyChanged and ShowErrors,
 * together with Errors, are the only state BuildRenderTree reads, and HandleSubmission sets them.
 * The page shows a loading screen, a success card with a Login button, or a failure card with an
 * optional error list and an Okay button. Blazor calls OnInitialized before OnInitializedAsync, so
 * the AppState subscription is in place before the request starts, and Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;

namespace BRANELOR.Dashboard.WebApp.Client.Pages
{
    [Route("/ChangeEmail")]
    public class ChangeEmail: ComponentBase, IDisposable
    {
        [Inject]
        private AppState AppState { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IAuthService AuthService { get; set; }
        /// <summary>
        /// Filled from the query string in OnInitializedAsync and sent unchanged to
        /// AuthService.ChangeEmail.
        /// </summary>
        private ChangeEmailModel changeEmailModel = new ChangeEmailModel();
        private Uri uri;
        private string user;
        private string verify;
        private string email;
        private bool ShowErrors;
        private IEnumerable<string> Errors;
        /// <summary>
        /// Keeps the exact delegate instance added to AppState.StateChanged, because removing a
        /// newly built lambda in Dispose would not match and would leave the handler attached.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        /// <summary>
        /// Copied from AppState on init and refreshed only when AppState reports a BrowserDimension
        /// change.
        /// </summary>
        private bool ShowStackedLoginButtons { get; set; }
        private bool RequestBeingMade { get; set; }
        private bool EmailSuccessfullyChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While the request is pending, the whole page is replaced by the loading markup, and
            // the early return skips the wrapper element opened below.
            if (RequestBeingMade)
            {
                builder.AddMarkupContent(0, "<div id=\"app\"><div class=\"loading-screen-centered \"><div style=\"padding-left:25px\"><a href=\"https://scheme-portal.example/\"><img class=\"branelor-logo-img\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n            <br>\r\n            <div class=\"lds-roller lds-roller-light\" style=\"padding-left:50px\"><div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div></div>\r\n            <div><br>\r\n                <p style=\"color: #FFFFFF; width: 200px\">Sending Request...</p></div></div></div>");
                return;
            }

            // This wrapper is opened for both the success and failure branches and is closed by
            // the final CloseElement at the end of the method.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "loading-screen-centered login-wrapper");
            builder.AddMarkupContent(3, "<div style=\"padding-left:0px\"><a href=\"https://scheme-portal.example/\"><img class=\"branelor-logo-img welcome-centered\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n        <br>\r\n        ");
            builder.AddMarkupContent(4, "<h1 class=\"welcome-centered welcome-message-text\">Change Email</h1>");

            if (EmailSuccessfullyChanged)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "card");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "card-body");
                builder.AddMarkupContent(9, "<p class=\"accountInfoText\">Email successfully changed.</p>\r\n                    <br>\r\n                    ");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class");
                builder.AddMarkupContent(12, "<br>\r\n                        ");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "login-button-group");
                builder.OpenComponent<Button>(15);
                builder.AddAttribute(16, "Class", "login-button");
                builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLoginButtonClicked));
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, "Login")));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "card");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "card-body");
                builder.AddMarkupContent(24, "<p class=\"accountInfoText\">Email change unsucessful.</p>");
                // ShowErrors is set to true only in the same step that assigns a non-null Errors,
                // so the loop below never enumerates null.
                if (ShowErrors)
                {
                    builder.AddMarkupContent(25, "<br>\r\n                        ");
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "alert alert-danger");
                    builder.AddAttribute(28, "role", "alert");
                    foreach (var error in Errors)
                    {
                        builder.OpenElement(29, "p");
                        builder.AddAttribute(30, "class", "login-error-text accountInfoText");
                        builder.AddContent(31, error);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.AddMarkupContent(32, "<br>\r\n                    ");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class");
                builder.AddMarkupContent(35, "<br>\r\n                        ");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "login-button-group");
                builder.OpenComponent<Button>(38);
                builder.AddAttribute(39, "Class", "login-button");
                builder.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOkayButtonClicked));
                builder.AddAttribute(41, "ChildContent", (RenderFragment)(content => content.AddContent(42, "Okay")));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The order is logout, then query parsing, then submission, so the request is always sent
        /// with whatever u, v and w the URL carries, even if some are absent.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await AuthService.Logout();
            ShowStackedLoginButtons = AppState.ShowStackedLoginButtons;
            uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
            user = string.Empty;
            verify = string.Empty;
            email = string.Empty;
            if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("u", out var u))
            {
                user = u;
            }
            if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("v", out var v))
            {
                verify = v;
            }
            if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("w", out var e))
            {
                email = e;
            }
            // The v parameter becomes the token, u becomes the user and w becomes the new email.
            changeEmailModel.Token = verify;
            changeEmailModel.User = user;
            changeEmailModel.Email = email;
            StateHasChanged();
            await HandleSubmission();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Ignores events this component raised itself. A BrowserDimension change refreshes the
        /// stacked-button flag, and any other property from another source just triggers a
        /// re-render. InvokeAsync marshals the render onto the renderer's context, because the
        /// event may be raised from elsewhere.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                if (Property == "BrowserDimension")
                {
                    ShowStackedLoginButtons = AppState.ShowStackedLoginButtons;
                }
                await InvokeAsync(StateHasChanged);
            }
        }

        protected override void OnInitialized()
        {
            // The async lambda adapts the Task-returning handler to the Action signature that
            // AppState.StateChanged expects.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        /// <summary>
        /// Blazor calls this when the component is removed, which detaches the handler so AppState
        /// no longer holds a reference to this page.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }

        /// <summary>
        /// Clears old errors and shows the loading screen before awaiting the service. Both
        /// outcomes then clear RequestBeingMade so the result card appears. On failure with null
        /// Errors, ShowErrors stays false and only the generic unsuccessful message is shown.
        /// </summary>
        private async Task HandleSubmission()
        {
            ShowErrors = false;
            RequestBeingMade = true;
            StateHasChanged();
            var result = await AuthService.ChangeEmail(changeEmailModel);

            if (result.Successful)
            {
                RequestBeingMade = false;
                EmailSuccessfullyChanged = true;
                StateHasChanged();
            }
            else
            {
                if (result.Errors != null)
                {
                    Errors = result.Errors;
                    ShowErrors = true;
                }
                RequestBeingMade = false;
                EmailSuccessfullyChanged = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Performs client-side navigation without a forced reload and adds a history entry instead
        /// of replacing the current one.
        /// </summary>
        public async Task OnLoginButtonClicked()
        {
            NavigationManager.NavigateTo("/Login", false, false);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Used by the failure card's Okay button and navigates the same way to /Welcome.
        /// </summary>
        public async Task OnOkayButtonClicked()
        {
            NavigationManager.NavigateTo("/Welcome", false, false);
            await Task.CompletedTask;
        }
    }
}
