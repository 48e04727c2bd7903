// Stand-in for the dashboard's web API server: serves the built client and answers its api/...
// routes from Data/dashboard-data.json. It is not the real server.

var builder = WebApplication.CreateBuilder(args);

var app = builder.Build();

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseRouting();

app.MapAuthRoutes();
app.MapFallbackToFile("index.html");

app.Run();

public partial class Program { }
