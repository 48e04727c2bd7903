/*
 * Reports a registration outcome: a success flag, error messages and an integer Type defaulting to
 * 1.
 */
using System.ComponentModel.DataAnnotations;

namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class RegisterResult
    {
        [Required]
        public int Type { get; set; } = 1;

        public bool Successful { get; set; }

        public IEnumerable<string> Errors { get; set; }
    }
}
