/*
 * Carries a user ID and an email token code for verification.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class EmailVerificationModel
    {
        public string UserId { get; set; }

        public string EmailTokenCode { get; set; }
    }
}
