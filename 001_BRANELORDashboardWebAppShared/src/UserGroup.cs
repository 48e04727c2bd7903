/*
 * Pairs a user group's string ID with its name.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class UserGroup
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
