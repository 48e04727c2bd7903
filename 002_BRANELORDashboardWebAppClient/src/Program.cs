/*
 * Starts the WebAssembly client. It mounts App on the #app element; registers the HTTP client,
 * shared state, data services, AntDesign, local storage and authentication; then builds and runs
 * the host.
 */
using Blazored.LocalStorage;
using BRANELOR.Dashboard.WebApp.Client;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");

// The base address is the app's own origin, so the relative api routes used by AuthService go back
// to the server that served the app.
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddSingleton<AppState>();
builder.Services.AddScoped<IDataPopulatorService, DataPopulatorService>();
builder.Services.AddScoped<ILocationFilterMenuService, LocationFilterMenuService>();
builder.Services.AddScoped<IInstallationStatisticsService, InstallationStatisticsService>();
builder.Services.AddScoped<IMCSMetricsService, MCSMetricsService>();
builder.Services.AddScoped<IDataExportService, DataExportService>();
builder.Services.AddAntDesign();
builder.Services.AddBlazoredLocalStorage();
builder.Services.AddAuthorizationCore();
builder.Services.AddScoped<ApiAuthenticationStateProvider>();
// AuthenticationStateProvider resolves to the same ApiAuthenticationStateProvider instance that
// AuthService receives, so that instance's notifications reach AuthorizeView.
builder.Services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<ApiAuthenticationStateProvider>());
builder.Services.AddScoped<IAuthService, AuthService>();

var host = builder.Build();
// Set after Build and before RunAsync, so BrowserBridge holds the container's AppState before any
// component renders.
BrowserBridge.AppState = host.Services.GetRequiredService<AppState>();
await host.RunAsync();
