using System.ComponentModel.DataAnnotations;

namespace BRANELOR.Dashboard.WebApp.Shared
{
    /// <summary>
    /// Changes the signed-in user's password; the current one must be given.
    /// </summary>
    public class UpdatePasswordModel
    {
        public string User { get; set; }

        [Required]
        public string Password { get; set; }

        [Required]
        [StringLength(100, MinimumLength = 6)]
        public string NewPassword { get; set; }

        [Required]
        [Compare(nameof(NewPassword), ErrorMessage = "The passwords do not match.")]
        public string ConfirmNewPassword { get; set; }
    }
}
