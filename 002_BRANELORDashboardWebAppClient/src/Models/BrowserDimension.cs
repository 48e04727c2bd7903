namespace BRANELOR.Dashboard.WebApp.Client.Models
{
    /// <summary>
    /// The browser window's size in CSS pixels, as the page reports it.
    /// </summary>
    public class BrowserDimension
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
