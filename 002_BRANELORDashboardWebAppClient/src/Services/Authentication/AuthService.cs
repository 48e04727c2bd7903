/*
 * Sends each account request as JSON to a relative api route and reads the reply body as a result
 * object. Every call that returns a RegisterResult goes through PostForResult. Login and Logout
 * also change the stored token and tell ApiAuthenticationStateProvider about it. The provider is
 * injected as its concrete type because the Mark methods exist only there.
 */
using System.Net.Http.Json;
using Blazored.LocalStorage;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services.Authentication
{
    /// <summary>
    /// Client-side wrapper over the sign-in service. Failures come back as a result with
    /// Successful false, whatever the status code, so each call reads the body either way.
    /// </summary>
    public class AuthService : IAuthService
    {
        private HttpClient _httpClient { get; }
        private ApiAuthenticationStateProvider _authenticationStateProvider { get; }
        private ILocalStorageService _localStorage { get; }

        public AuthService(HttpClient httpClient, ApiAuthenticationStateProvider authenticationStateProvider, ILocalStorageService localStorage)
        {
            _httpClient = httpClient;
            _authenticationStateProvider = authenticationStateProvider;
            _localStorage = localStorage;
        }

        /// <summary>
        /// On success the token is kept in local storage, where the provider reads it on later
        /// visits, and the provider is told at once so the layout switches without a reload.
        /// </summary>
        public async Task<LoginResult> Login(LoginModel loginModel)
        {
            var response = await _httpClient.PostAsJsonAsync("api/Login", loginModel);
            var loginResult = await response.Content.ReadFromJsonAsync<LoginResult>();
            // Storage is written before the provider is notified, so anything that calls
            // GetAuthenticationStateAsync in response already finds the token.
            if (loginResult.Successful)
            {
                await _localStorage.SetItemAsync(ApiAuthenticationStateProvider.TokenKey, loginResult.Token);
                _authenticationStateProvider.MarkUserAsAuthenticated(loginResult.Token);
            }
            return loginResult;
        }

        public async Task Logout()
        {
            // The token is removed first, so a later GetAuthenticationStateAsync call agrees with
            // the logged-out state pushed next.
            await _localStorage.RemoveItemAsync(ApiAuthenticationStateProvider.TokenKey);
            _authenticationStateProvider.MarkUserAsLoggedOut();
        }

        public async Task<RegisterResult> RegisterUser(RegisterModel registerModel)
        {
            return await PostForResult("api/Accounts", registerModel);
        }

        public async Task<RegisterResult> VerifyAccount(EmailVerificationModel verificationModel)
        {
            return await PostForResult("api/Accounts/VerifyEmail", verificationModel);
        }

        public async Task<RegisterResult> ForgotPasswordLinkRequest(ForgotPasswordLinkRequestModel forgotPasswordLinkRequestModel)
        {
            return await PostForResult("api/Accounts/ForgotPassword", forgotPasswordLinkRequestModel);
        }

        public async Task<RegisterResult> ResetPassword(ResetPasswordModel resetPasswordModel)
        {
            return await PostForResult("api/Accounts/ResetPassword", resetPasswordModel);
        }

        public async Task<RegisterResult> ChangeEmailRequest(ChangeEmailRequestModel changeEmailRequestModel)
        {
            return await PostForResult("api/Accounts/ChangeEmailRequest", changeEmailRequestModel);
        }

        public async Task<RegisterResult> ChangeEmail(ChangeEmailModel changeEmailModel)
        {
            return await PostForResult("api/Accounts/ChangeEmail", changeEmailModel);
        }

        public async Task<RegisterResult> UpdateAccountDetails(UpdateAccountDetailsModel updateAccountDetailsModel)
        {
            return await PostForResult("api/Accounts/UpdateAccountDetails", updateAccountDetailsModel);
        }

        public async Task<RegisterResult> UpdatePassword(UpdatePasswordModel updatePasswordModel)
        {
            return await PostForResult("api/Accounts/UpdatePassword", updatePasswordModel);
        }

        public async Task<List<UserGroup>> GetUserGroups()
        {
            // Unlike the POST calls, this GET throws HttpRequestException when the reply status is
            // not a success code.
            return await _httpClient.GetFromJsonAsync<List<UserGroup>>("api/UserGroups");
        }

        /// <summary>
        /// Shared by every account call except Login. The reply is read as a RegisterResult
        /// whatever its status, so the server's error body reaches the page, as with
        /// ResetPassword's Errors.
        /// </summary>
        private async Task<RegisterResult> PostForResult<T>(string route, T model)
        {
            var response = await _httpClient.PostAsJsonAsync(route, model);
            return await response.Content.ReadFromJsonAsync<RegisterResult>();
        }
    }
}
