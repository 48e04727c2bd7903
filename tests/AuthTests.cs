/*
 * Integration tests run the dashboard's server in memory through WebApplicationFactory and call it
 * with the client's real AuthService, ApiAuthenticationStateProvider and Blazored local storage,
 * whose JavaScript calls land in an in-process dictionary. Server log lines are captured, so tests
 * can read the verification and reset links written there and pass the u and v query values back.
 * The tests cover sign-in, failed sign-in, registration with verification, password reset and
 * password update, plus one bUnit test that submits the Login page against the same server.
 */
using Blazored.LocalStorage;
using BRANELOR.Dashboard.WebApp.Client.Pages;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Services.Authentication;
using BRANELOR.Dashboard.WebApp.Shared;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Xunit;

public class AuthTests : IDisposable
{
    private const string SeededEmail = "demo@branelor.example";
    private const string SeededPassword = "Demo-Password-1";

    /// <summary>
    /// The field is initialized before the constructor runs, and the constructor hands it to
    /// ConfigureLogging; every logger the host creates is this one object.
    /// </summary>
    private readonly PrintedLinks links = new();
    private readonly WebApplicationFactory<Program> factory;
    private readonly ServiceProvider services;
    /// <summary>
    /// Both properties resolve from the root provider, so scoped registrations act as one instance
    /// for the whole test, and the storage read here is the same object Blazored.LocalStorage calls
    /// into.
    /// </summary>
    private IAuthService Auth => services.GetRequiredService<IAuthService>();
    private BrowserStorage Storage => (BrowserStorage)services.GetRequiredService<IJSRuntime>();

    public AuthTests()
    {
        // xUnit builds a new class instance for each test, so each test gets its own in-memory
        // host and provider, and Dispose releases both afterward.
        factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.ConfigureLogging(log => log.AddProvider(links)));
        // The client from CreateClient is the only HttpClient registered, so every auth call goes
        // to the in-memory host; the IJSRuntime registration replaces the browser's.
        services = AddClientServices(new ServiceCollection(), factory.CreateClient())
            .AddSingleton<IJSRuntime, BrowserStorage>()
            .BuildServiceProvider();
    }

    public void Dispose()
    {
        services.Dispose();
        factory.Dispose();
    }

    /// <summary>
    /// The constructor and the bUnit test both call this, so they wire up the same client services;
    /// it returns the collection so that more registrations can be chained onto it.
    /// </summary>
    private static IServiceCollection AddClientServices(IServiceCollection collection, HttpClient client) => collection
        .AddSingleton(client)
        .AddBlazoredLocalStorage()
        .AddScoped<ApiAuthenticationStateProvider>()
        .AddScoped<IAuthService, AuthService>();

    [Fact]
    public async Task Signing_in_with_the_seeded_account_gives_its_name()
    {
        var result = await Auth.Login(new LoginModel { Email = SeededEmail, Password = SeededPassword });

        // Read after Login, so it reports the state that follows sign-in; the identity name is
        // expected to equal the e-mail.
        var state = await services.GetRequiredService<ApiAuthenticationStateProvider>().GetAuthenticationStateAsync();
        Assert.True(result.Successful);
        Assert.Equal(SeededEmail, state.User.Identity.Name);
    }

    [Fact]
    public async Task A_wrong_password_fails_and_keeps_no_token()
    {
        var result = await Auth.Login(new LoginModel { Email = SeededEmail, Password = "wrong" });

        Assert.False(result.Successful);
        Assert.Null(result.Token);
        // An empty dictionary shows that a failed sign-in wrote nothing to local storage.
        Assert.Empty(Storage.Items);
    }

    [Fact]
    public async Task A_new_account_signs_in_once_verified()
    {
        var login = new LoginModel { Email = "new@branelor.example", Password = "new-password" };
        var groups = await Auth.GetUserGroups();
        // Registration needs a user group ID, so the test takes the first group the server offers.
        await Auth.RegisterUser(new RegisterModel { Email = login.Email, Password = login.Password, ConfirmPassword = login.Password, UserGroup = groups[0].Id });
        // Before verification the new account is expected to be refused.
        Assert.False((await Auth.Login(login)).Successful);

        // The newest verification link logged carries the user in u and the token in v.
        var link = links.Query("/EmailVerification?");
        var verified = await Auth.VerifyAccount(new EmailVerificationModel { UserId = link["u"], EmailTokenCode = link["v"] });

        Assert.True(verified.Successful);
        Assert.True((await Auth.Login(login)).Successful);
    }

    [Fact]
    public async Task A_reset_link_sets_a_new_password()
    {
        await Auth.ForgotPasswordLinkRequest(new ForgotPasswordLinkRequestModel { Email = SeededEmail });
        var link = links.Query("/ResetPassword?");

        var reset = await Auth.ResetPassword(new ResetPasswordModel { User = link["u"], Token = link["v"], Password = "reset-password", ConfirmPassword = "reset-password" });

        Assert.True(reset.Successful);
        // After the reset, the old password is expected to fail and only the new one to work.
        Assert.False((await Auth.Login(new LoginModel { Email = SeededEmail, Password = SeededPassword })).Successful);
        Assert.True((await Auth.Login(new LoginModel { Email = SeededEmail, Password = "reset-password" })).Successful);
    }

    [Fact]
    public async Task UpdatePassword_with_a_wrong_current_password_fails()
    {
        var result = await Auth.UpdatePassword(new UpdatePasswordModel { User = SeededEmail, Password = "wrong", NewPassword = "other-password", ConfirmNewPassword = "other-password" });

        Assert.False(result.Successful);
        // The error list is compared exactly, so changed wording or an extra message fails the
        // test.
        Assert.Equal(new[] { "The current password is incorrect." }, result.Errors);
    }

    [Fact]
    public void The_login_page_signs_in_and_goes_to_the_dashboard()
    {
        using var context = new BunitContext();
        // Loose mode lets JS calls made by the page and its components succeed without a setup for
        // each.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        // A fresh client on the same factory is registered in the bUnit container, along with
        // AppState and the AntDesign services the page renders with.
        AddClientServices(context.Services, factory.CreateClient()).AddSingleton<AppState>().AddAntDesign();
        var page = context.Render<Login>();

        // Change and Submit raise the input and submit events the page binds to, in the order a
        // user would.
        page.Find("#email").Change(SeededEmail);
        page.Find("#password").Change(SeededPassword);
        page.Find("form").Submit();

        var navigation = context.Services.GetRequiredService<NavigationManager>();
        // Navigation happens only after an awaited server round trip, so the check is retried
        // until the URI ends with the dashboard path or the wait times out.
        page.WaitForAssertion(() => Assert.EndsWith("/InstallationInsights", navigation.Uri));
    }

    /// <summary>
    /// The browser's localStorage as Blazored.LocalStorage reaches it through IJSRuntime.
    /// </summary>
    private class BrowserStorage : IJSRuntime
    {
        public readonly Dictionary<string, string> Items = new();

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args)
        {
            // Only setItem, removeItem and getItem touch the dictionary; any other identifier
            // returns null.
            if (identifier == "localStorage.setItem")
            {
                Items[(string)args[0]] = (string)args[1];
            }
            if (identifier == "localStorage.removeItem")
            {
                Items.Remove((string)args[0]);
            }
            // getItem on a missing key yields null, as the browser's getItem does.
            var found = identifier == "localStorage.getItem" && Items.TryGetValue((string)args[0], out var value) ? (object)value : null;
            return ValueTask.FromResult((TValue)found);
        }

        /// <summary>
        /// The cancellable overload ignores the token and forwards the call.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args) => InvokeAsync<TValue>(identifier, args);
    }

    /// <summary>
    /// Keeps what the stand-in logs, where it writes the links the real service would e-mail.
    /// </summary>
    private class PrintedLinks : ILoggerProvider, ILogger
    {
        private readonly List<string> lines = new();

        public Dictionary<string, string> Query(string page)
        {
            string line;
            // The server may log on its own threads while a test reads, so both Log and Query lock
            // the list.
            lock (lines)
            {
                // Last takes the newest matching line, so a link requested twice is read from the
                // later request; it throws when no such line was logged.
                line = lines.Last(l => l.Contains(page));
            }
            // Example: page /ResetPassword? has length 15, so the substring starts 14 characters
            // past the match, at the question mark, which ParseQuery skips; this needs page to end
            // in a question mark.
            return QueryHelpers.ParseQuery(line.Substring(line.IndexOf(page) + page.Length - 1)).ToDictionary(p => p.Key, p => p.Value.ToString());
        }

        /// <summary>
        /// Every category shares this logger, and IsEnabled returns true for every level, so no log
        /// line is filtered out.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            lock (lines)
            {
                // Only the formatted message is kept; the level, event ID and exception object are
                // dropped.
                lines.Add(formatter(state, exception));
            }
        }
        public void Dispose() { }
    }
}
