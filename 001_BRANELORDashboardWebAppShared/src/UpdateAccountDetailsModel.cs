/*
 * Pairs a user with a user group; neither field is validated.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class UpdateAccountDetailsModel
    {
        public string User { get; set; }

        public string UserGroup { get; set; }
    }
}
