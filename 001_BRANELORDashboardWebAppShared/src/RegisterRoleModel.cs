/*
 * Carries only the name of a role to register.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class RegisterRoleModel
    {
        public string Name { get; set; }
    }
}
