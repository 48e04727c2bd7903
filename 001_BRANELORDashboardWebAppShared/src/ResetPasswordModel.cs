using System.ComponentModel.DataAnnotations;

namespace BRANELOR.Dashboard.WebApp.Shared
{
    /// <summary>
    /// Sets a new password with the user and token of the e-mailed reset link.
    /// </summary>
    public class ResetPasswordModel
    {
        public string User { get; set; }

        public string Token { get; set; }

        [Required]
        [StringLength(100, MinimumLength = 6)]
        public string Password { get; set; }

        [Required]
        [Compare(nameof(Password), ErrorMessage = "The passwords do not match.")]
        public string ConfirmPassword { get; set; }
    }
}
