/*
 * Hosts the store application in process with WebApplicationFactory, giving each instance its own
 * temporary data file. The licence server URL is pointed at a path on the same host, and every
 * HttpClient the application makes through its client factory is routed into the in-memory server.
 * The helpers drive the store as a browser would: install, read the antiforgery token, post a
 * subscription, follow an activation link. RunAsync lets code use the store's services inside a
 * scope. Disposing the factory deletes the data file, and the assembly attribute runs the tests
 * one at a time.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Promotion.NewsletterSubscription;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;
using Nop.Services.Configuration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewsletterSubscription.Tests;

/// <summary>
/// The stand-in store in-process, with its own data file; the licence server is the store's stand-in
/// </summary>
public class StoreFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// A new GUID in "N" format, 32 hex digits with no hyphens, gives every factory instance a
    /// separate file, so tests never see each other's data.
    /// </summary>
    private readonly string _dataFile = Path.Combine(Path.GetTempPath(), $"store-{Guid.NewGuid():N}.json");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Server.CreateHandler sits inside a lambda, so it runs only when a client needs a
        // handler, after the test server exists.
        builder.UseContentRoot(AppContext.BaseDirectory)
            .UseSetting("DataFile", _dataFile)
            .UseSetting("NewsletterSubscription:LicenseServerUrl", "http://localhost/licence-server")
            .ConfigureServices(services => services.ConfigureHttpClientDefaults(client =>
                client.ConfigurePrimaryHttpMessageHandler(() => Server.CreateHandler())));
    }

    /// <summary>
    /// Reads and writes through this go straight to the data store, outside any request.
    /// </summary>
    public NopDataStore Data => Services.GetRequiredService<NopDataStore>();

    /// <summary>
    /// Redirects are not followed, so InstallAsync can see the 302 itself. The client keeps cookies
    /// by default, so the antiforgery token must be posted with the same client that fetched it.
    /// </summary>
    public HttpClient NewClient() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public async Task<HttpClient> InstallAsync()
    {
        var client = NewClient();
        // The install endpoint is posted with no body and must answer with a redirect, 302 Found.
        Assert.Equal(HttpStatusCode.Found, (await client.PostAsync("/Admin/Plugin/Install/SystemName", null)).StatusCode);
        return client;
    }

    /// <summary>
    /// Runs code with the store's services, as a request does
    /// </summary>
    public async Task<T> RunAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        // Each call gets its own scope, so scoped services do not outlive the action.
        using var scope = Services.CreateScope();
        var accessor = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
        // Services that read the current HTTP context find one bound to this scope, just as during
        // a real request.
        accessor.HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        try
        {
            return await action(scope.ServiceProvider);
        }
        finally
        {
            // The context is cleared even when the action throws, so no later code reaches
            // services of a disposed scope.
            accessor.HttpContext = null;
        }
    }

    /// <summary>
    /// Adapts an action with no result to the generic overload; the dummy true is discarded.
    /// </summary>
    public Task RunAsync(Func<IServiceProvider, Task> action) => RunAsync(async services =>
    {
        await action(services);
        return true;
    });

    public Task ChangeSettingsAsync(Action<NewsletterSubscriptionSettings> change) => RunAsync(async services =>
    {
        var settingService = services.GetRequiredService<ISettingService>();
        // The settings are loaded, changed by the caller's delegate and saved within one scope.
        var settings = await settingService.LoadSettingAsync<NewsletterSubscriptionSettings>();
        change(settings);
        await settingService.SaveSettingAsync(settings);
    });

    /// <summary>
    /// Moves the start of the trial back, so that it is over
    /// </summary>
    public Task EndTrialAsync() => RunAsync(services => services.GetRequiredService<ISettingService>()
        .SetSettingAsync("NewsletterSubscription.TrialStartUtc", DateTime.UtcNow.AddDays(-NewsletterSubscriptionDefaults.TrialPeriodDays - 1)));

    /// <summary>
    /// Gets the antiforgery token of the popup on the home page
    /// </summary>
    public static async Task<string> GetTokenAsync(HttpClient client) =>
        Regex.Match(await client.GetStringAsync("/"), "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;

    /// <summary>
    /// The answer must be JSON with a boolean Success and a string Result. Parse and GetProperty
    /// throw if the body is not JSON or a property is missing.
    /// </summary>
    public static async Task<(bool Success, string Result)> SubscribeAsync(HttpClient client, string token, string email)
    {
        var response = await client.PostAsync("/plugins/newslettersubscriptiondiscount/subscribe",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["__RequestVerificationToken"] = token }));
        var answer = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        return (answer.GetProperty("Success").GetBoolean(), answer.GetProperty("Result").GetString());
    }

    /// <summary>
    /// Follows the activation link of the email's subscriptions, which activates or deactivates them
    /// </summary>
    public async Task ActivateAsync(HttpClient client, string email, bool active)
    {
        // The GUID comes from the first subscription stored for the address; First throws if there
        // is none.
        var guid = Data.Query<Nop.Core.Domain.Messages.NewsLetterSubscription>(s => s.Email == email).First().NewsLetterSubscriptionGuid;
        (await client.GetAsync($"/newsletter/subscriptionactivation/{guid}/{active}")).EnsureSuccessStatusCode();
    }

    protected override void Dispose(bool disposing)
    {
        // The host is stopped first, so nothing writes to the data file while it is deleted.
        // File.Delete does not throw when the file is already gone.
        base.Dispose(disposing);
        File.Delete(_dataFile);
    }
}
