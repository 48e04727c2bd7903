using System.ComponentModel.DataAnnotations;

namespace BRANELOR.Dashboard.WebApp.Shared
{
    /// <summary>
    /// Asks for a confirmation link to move the signed-in user to a new address.
    /// </summary>
    public class ChangeEmailRequestModel
    {
        public string User { get; set; }

        [Required]
        [EmailAddress]
        public string NewEmail { get; set; }

        [Required]
        public string Password { get; set; }
    }
}
