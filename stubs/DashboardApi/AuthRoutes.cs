// Stand-in for the dashboard's sign-in service, not the real one: accounts live in memory, seeded
// from Data/accounts.json, and the links the real service would e-mail are written to the log
// (the console) instead.

using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.IdentityModel.Tokens;

public static class AuthRoutes
{
    private class StandInAccount
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string UserGroup { get; set; }
        public bool EmailVerified { get; set; }
        public string VerificationToken { get; set; }
        public string ResetToken { get; set; }
        public string ChangeEmailToken { get; set; }
        public string NewEmail { get; set; }
    }

    private class AccountsFile
    {
        public List<UserGroup> UserGroups { get; set; }
        public List<StandInAccount> Accounts { get; set; }
    }

    public static void MapAuthRoutes(this WebApplication app)
    {
        var data = JsonSerializer.Deserialize<AccountsFile>(
            File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "Data", "accounts.json")), JsonSerializerOptions.Web);
        var accounts = data.Accounts;
        var signingCredentials = new SigningCredentials(
            new SymmetricSecurityKey(Encoding.UTF8.GetBytes(app.Configuration["SignIn:SigningKey"])), SecurityAlgorithms.HmacSha256);

        StandInAccount ByEmail(string email) => accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        StandInAccount ById(string id) => accounts.FirstOrDefault(a => a.Id == id);
        // A used or never issued token is null, and must not match a link that lacks the value.
        bool TokenMatches(string issued, string given) => issued != null && issued == given;
        string NewToken() => Guid.NewGuid().ToString("N");
        void SendLink(HttpRequest request, string what, string email, string pathAndQuery) =>
            app.Logger.LogInformation("{What} link for {Email}: {Scheme}://{Host}{Link}", what, email, request.Scheme, request.Host, pathAndQuery);
        IResult Succeeded() => Results.Ok(new RegisterResult { Successful = true });
        IResult Failed(string error) => Results.BadRequest(new RegisterResult { Successful = false, Errors = new[] { error } });

        app.MapPost("api/Login", (LoginModel model) =>
        {
            var account = ByEmail(model.Email);
            if (account == null || account.Password != model.Password)
            {
                return Results.BadRequest(new LoginResult { Successful = false, Error = "Username and password are invalid." });
            }
            if (!account.EmailVerified)
            {
                return Results.BadRequest(new LoginResult { Successful = false, Error = "Please verify your email address before signing in." });
            }
            var token = new JwtSecurityToken(claims: new[] { new Claim("name", account.Email) },
                expires: DateTime.UtcNow.AddHours(8), signingCredentials: signingCredentials);
            return Results.Ok(new LoginResult { Successful = true, Token = new JwtSecurityTokenHandler().WriteToken(token) });
        });

        app.MapGet("api/UserGroups", () => data.UserGroups);

        app.MapPost("api/Accounts", (RegisterModel model, HttpRequest request) =>
        {
            if (ByEmail(model.Email) != null)
            {
                return Failed("An account already exists for this email address.");
            }
            if (!data.UserGroups.Any(g => g.Id == model.UserGroup))
            {
                return Failed("Unknown user group.");
            }
            var account = new StandInAccount { Id = NewToken(), Email = model.Email, Password = model.Password, UserGroup = model.UserGroup, VerificationToken = NewToken() };
            accounts.Add(account);
            SendLink(request, "Email verification", account.Email, $"/EmailVerification?u={account.Id}&v={account.VerificationToken}");
            return Succeeded();
        });

        app.MapPost("api/Accounts/VerifyEmail", (EmailVerificationModel model) =>
        {
            var account = ById(model.UserId);
            if (account == null || !TokenMatches(account.VerificationToken, model.EmailTokenCode))
            {
                return Failed("The verification link is not valid.");
            }
            account.EmailVerified = true;
            account.VerificationToken = null;
            return Succeeded();
        });

        // Answers the same whether or not the account exists, as the real service does.
        app.MapPost("api/Accounts/ForgotPassword", (ForgotPasswordLinkRequestModel model, HttpRequest request) =>
        {
            var account = ByEmail(model.Email);
            if (account != null)
            {
                account.ResetToken = NewToken();
                SendLink(request, "Password reset", account.Email, $"/ResetPassword?u={account.Id}&v={account.ResetToken}");
            }
            return Succeeded();
        });

        app.MapPost("api/Accounts/ResetPassword", (ResetPasswordModel model) =>
        {
            var account = ById(model.User);
            if (account == null || !TokenMatches(account.ResetToken, model.Token))
            {
                return Failed("The password reset link is not valid.");
            }
            account.Password = model.Password;
            account.ResetToken = null;
            return Succeeded();
        });

        app.MapPost("api/Accounts/ChangeEmailRequest", (ChangeEmailRequestModel model, HttpRequest request) =>
        {
            var account = ByEmail(model.User);
            if (account == null || account.Password != model.Password)
            {
                return Failed("The password is incorrect.");
            }
            if (ByEmail(model.NewEmail) != null)
            {
                return Failed("An account already exists for this email address.");
            }
            account.ChangeEmailToken = NewToken();
            account.NewEmail = model.NewEmail;
            SendLink(request, "Email change", model.NewEmail,
                $"/ChangeEmail?u={account.Id}&v={account.ChangeEmailToken}&w={Uri.EscapeDataString(model.NewEmail)}");
            return Succeeded();
        });

        // The token is kept after use, so confirming the same link again succeeds again: the
        // ChangeEmail page sends it twice for a signed-in visitor, as its sign-out re-mounts it.
        app.MapPost("api/Accounts/ChangeEmail", (ChangeEmailModel model) =>
        {
            var account = ById(model.User);
            if (account == null || !TokenMatches(account.ChangeEmailToken, model.Token) || account.NewEmail != model.Email)
            {
                return Failed("The email change link is not valid.");
            }
            account.Email = account.NewEmail;
            return Succeeded();
        });

        app.MapPost("api/Accounts/UpdateAccountDetails", (UpdateAccountDetailsModel model) =>
        {
            var account = ByEmail(model.User);
            if (account == null)
            {
                return Failed("Unknown account.");
            }
            if (!data.UserGroups.Any(g => g.Id == model.UserGroup))
            {
                return Failed("Unknown user group.");
            }
            account.UserGroup = model.UserGroup;
            return Succeeded();
        });

        app.MapPost("api/Accounts/UpdatePassword", (UpdatePasswordModel model) =>
        {
            var account = ByEmail(model.User);
            if (account == null || account.Password != model.Password)
            {
                return Failed("The current password is incorrect.");
            }
            account.Password = model.NewPassword;
            return Succeeded();
        });
    }
}
