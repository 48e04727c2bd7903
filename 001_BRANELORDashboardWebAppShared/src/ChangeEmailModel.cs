namespace BRANELOR.Dashboard.WebApp.Shared
{
    /// <summary>
    /// Confirms an e-mail change with the values of the e-mailed link.
    /// </summary>
    public class ChangeEmailModel
    {
        public string Token { get; set; }

        public string User { get; set; }

        public string Email { get; set; }
    }
}
