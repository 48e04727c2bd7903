// Stand-in for the dashboard's web API server: serves the built client and answers its api/...
// routes from Data/dashboard-data.json. It is not the real server.

using DashboardApi;

var builder = WebApplication.CreateBuilder(args);
// Serves the client's files from the build output in every environment, not only Development.
builder.WebHost.UseStaticWebAssets();

var app = builder.Build();
var data = StubData.Load(app.Environment.ContentRootPath);

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseRouting();

app.MapReferenceRoutes(data);
app.MapStatisticsRoutes(data);
app.MapMetricsRoutes(data);
app.MapAuthRoutes();

app.MapFallbackToFile("index.html");

app.Run();

public partial class Program { }
