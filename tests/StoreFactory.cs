using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewsletterSubscription.Tests;

/// <summary>
/// The stand-in store in-process, with its own data file; the licence server is the store's stand-in
/// </summary>
public class StoreFactory : WebApplicationFactory<Program>
{
    private readonly string _dataFile = Path.Combine(Path.GetTempPath(), $"store-{Guid.NewGuid():N}.json");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(AppContext.BaseDirectory)
            .UseSetting("DataFile", _dataFile)
            .UseSetting("NewsletterSubscription:LicenseServerUrl", "http://localhost/licence-server")
            .ConfigureServices(services => services.ConfigureHttpClientDefaults(client =>
                client.ConfigurePrimaryHttpMessageHandler(() => Server.CreateHandler())));
    }

    public NopDataStore Data => Services.GetRequiredService<NopDataStore>();

    public HttpClient NewClient() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public async Task<HttpClient> InstallAsync()
    {
        var client = NewClient();
        Assert.Equal(HttpStatusCode.Found, (await client.PostAsync("/Admin/Plugin/Install/SystemName", null)).StatusCode);
        return client;
    }

    /// <summary>
    /// Runs code with the store's services, as a request does
    /// </summary>
    public async Task<T> RunAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        var accessor = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
        accessor.HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        try
        {
            return await action(scope.ServiceProvider);
        }
        finally
        {
            accessor.HttpContext = null;
        }
    }

    public Task RunAsync(Func<IServiceProvider, Task> action) => RunAsync(async services =>
    {
        await action(services);
        return true;
    });

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        File.Delete(_dataFile);
    }
}
