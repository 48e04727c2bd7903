/*
 * Builds the current user from the token kept in local storage under TokenKey, reading the claims
 * straight out of the token's JSON payload. GetAuthenticationStateAsync reads storage on every
 * call. MarkUserAsAuthenticated and MarkUserAsLoggedOut push a new state to listeners without
 * touching storage, so callers store or remove the token themselves, as AuthService does.
 */
using System.Security.Claims;
using System.Text.Json;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;

namespace BRANELOR.Dashboard.WebApp.Client.Services.Authentication
{
    /// <summary>
    /// Gives the user of the sign-in token kept in local storage, named by the token's "name"
    /// claim, or an anonymous user when there is no token.
    /// </summary>
    public class ApiAuthenticationStateProvider : AuthenticationStateProvider
    {
        public const string TokenKey = "authToken";

        private readonly ILocalStorageService _localStorage;

        public ApiAuthenticationStateProvider(ILocalStorageService localStorage)
        {
            _localStorage = localStorage;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var token = await _localStorage.GetItemAsync<string>(TokenKey);
            if (string.IsNullOrWhiteSpace(token))
            {
                // An identity built without an authentication type reports IsAuthenticated false,
                // which AuthorizeView treats as signed out.
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
            }
            // The "jwt" type makes the identity authenticated, while "name" and "role" are the
            // claim types that Identity.Name and IsInRole read.
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(ParseClaimsFromJwt(token), "jwt", "name", "role")));
        }

        public void MarkUserAsAuthenticated(string token)
        {
            var user = new ClaimsPrincipal(new ClaimsIdentity(ParseClaimsFromJwt(token), "jwt", "name", "role"));
            NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(user)));
        }

        public void MarkUserAsLoggedOut()
        {
            NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()))));
        }

        private static IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
        {
            // The payload is the token's second part, base64url without padding.
            var payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of 4: a 22-character payload gets (4 − 22 % 4) % 4 = 2 "=" signs,
            // and a 24-character one gets none.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(Convert.FromBase64String(payload));
            // Each top-level JSON property becomes one claim whose value is the element's text: a
            // string's content, or the raw JSON of a number, array or object.
            return values.Select(pair => new Claim(pair.Key, pair.Value.ToString()));
        }
    }
}
