using System.ComponentModel.DataAnnotations;

namespace BRANELOR.Dashboard.WebApp.Shared
{
    /// <summary>
    /// The address that a password reset link is sent to.
    /// </summary>
    public class ForgotPasswordLinkRequestModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }
}
