/*
 * Sign-in form data; both fields are required and the e-mail must be well-formed.
 */
using System.ComponentModel.DataAnnotations;

namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class LoginModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }

        [Required]
        public string Password { get; set; }
    }
}
