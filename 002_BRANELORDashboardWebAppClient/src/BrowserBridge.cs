using Microsoft.JSInterop;

namespace BRANELOR.Dashboard.WebApp.Client
{
    /// <summary>
    /// Receives the window size that the page's BodyResized script reports.
    /// </summary>
    public static class BrowserBridge
    {
        public static AppState AppState { get; set; }

        [JSInvokable]
        public static void UpdateBrowserDimensions(int width, int height)
        {
            AppState?.UpdateBrowserDimensions(null, width, height);
        }
    }
}
