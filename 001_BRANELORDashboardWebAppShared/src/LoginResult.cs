namespace BRANELOR.Dashboard.WebApp.Shared
{
    /// <summary>
    /// Token holds the signed-in user's JWT when Successful is true.
    /// </summary>
    public class LoginResult
    {
        public bool Successful { get; set; }

        public string Error { get; set; }

        public string Token { get; set; }
    }
}
