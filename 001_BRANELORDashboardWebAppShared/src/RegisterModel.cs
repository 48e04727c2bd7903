/*
 * Registration form data checked by data annotations: a well-formed e-mail, a 6 to 100 character
 * password typed twice, and a user group.
 */
using System.ComponentModel.DataAnnotations;

namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class RegisterModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }

        [Required]
        [StringLength(100, MinimumLength = 6)]
        public string Password { get; set; }

        /// <summary>
        /// Compare fails unless both strings are equal, so a typo in either box blocks submission.
        /// </summary>
        [Required]
        [Compare(nameof(Password), ErrorMessage = "The passwords do not match.")]
        public string ConfirmPassword { get; set; }

        [Required]
        public string UserGroup { get; set; }
    }
}
