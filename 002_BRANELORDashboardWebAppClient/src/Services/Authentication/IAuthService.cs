/*
 * Defines the client's account operations, all asynchronous: sign-in, sign-out, registration,
 * verification, password reset and change, email change, detail updates and fetching user groups.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services.Authentication
{
    public interface IAuthService
    {
        /// <summary>
        /// Only sign-in returns a LoginResult, and Logout returns no result at all.
        /// </summary>
        Task<LoginResult> Login(LoginModel loginModel);
        Task Logout();

        Task<RegisterResult> RegisterUser(RegisterModel registerModel);

        /// <summary>
        /// Every operation from registration through to the password update reports its outcome as
        /// a RegisterResult, not just registration.
        /// </summary>
        Task<RegisterResult> VerifyAccount(EmailVerificationModel verificationModel);

        Task<RegisterResult> ForgotPasswordLinkRequest(ForgotPasswordLinkRequestModel forgotPasswordLinkRequestModel);

        Task<RegisterResult> ResetPassword (ResetPasswordModel resetPasswordModel);

        Task<RegisterResult> ChangeEmailRequest(ChangeEmailRequestModel changeEmailRequestModel);

        Task<RegisterResult> ChangeEmail(ChangeEmailModel changeEmailModel);

        Task<RegisterResult> UpdateAccountDetails(UpdateAccountDetailsModel updateAccountDetailsModel);
        Task<RegisterResult> UpdatePassword(UpdatePasswordModel updatePasswordModel);

        Task<List<UserGroup>> GetUserGroups();
    }
}
