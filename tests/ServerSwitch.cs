using System.Net;
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using Bunit;
using DashboardApi;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace BRANELOR.Dashboard.Tests
{
    /// <summary>
    /// Sits between the client's services and the stand-in server: passes requests on, or answers
    /// them with the status and body it is set to, and holds them while Hold is set.
    /// </summary>
    public class ServerSwitch : DelegatingHandler
    {
        public HttpStatusCode? Status { get; set; }
        public string Body { get; set; } = "";
        public TaskCompletionSource Hold { get; set; }
        public int Held;
        public int Answered;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var hold = Hold;
            if (hold != null)
            {
                // The filter is read now, as the browser would send it, not when released.
                await request.Content.LoadIntoBufferAsync().ConfigureAwait(false);
                Interlocked.Increment(ref Held);
                await hold.Task.ConfigureAwait(false);
            }
            var status = Status;
            var response = status == null
                ? await base.SendAsync(request, cancellationToken).ConfigureAwait(false)
                : new HttpResponseMessage(status.Value) { Content = new StringContent(Body, System.Text.Encoding.UTF8, "application/json") };
            Interlocked.Increment(ref Answered);
            return response;
        }

        /// <summary>
        /// A bUnit context whose statistics and metrics services reach the stand-in server through
        /// this switch, with no filter throttle.
        /// </summary>
        public BunitContext Context(WebApplicationFactory<Program> factory, AppState appState)
        {
            var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            // AntDesign's Row reads the window size after its first render.
            context.JSInterop.Setup<AntDesign.JsInterop.Window>("AntDesign.interop.domInfoHelper.getWindow").SetResult(new AntDesign.JsInterop.Window());
            context.Services.AddAntDesign();
            appState.FilterThrottleTime = 0;
            context.Services.AddSingleton(appState);
            var client = factory.CreateDefaultClient(this);
            context.Services.AddSingleton<IInstallationStatisticsService>(new InstallationStatisticsService(client));
            context.Services.AddSingleton<IMCSMetricsService>(new MCSMetricsService(client));
            context.Services.AddSingleton<IDataExportService, DataExportService>();
            return context;
        }
    }
}
