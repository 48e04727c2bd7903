/*
 * Carries a group name and a role ID string for registration.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class RegisterGroupModel
    {
        public string Name { get; set; }

        public string RoleId { get; set; }
    }
}
