// The stand-in store: a web program doing the host's part for the plugins that lie in the folders of its content root.
using System.Reflection;
using System.Text.Json;
using AutoMapper;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Gdpr;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using Nop.Web;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Framework.Themes;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var contentRoot = builder.Environment.ContentRootPath;
var services = builder.Services;

// Keeps all data in one JSON file, seeded by FirstData when it is missing, in place of the
// database that nopCommerce uses.
var data = NopDataStore.Open(builder.Configuration["DataFile"] ?? Path.Combine(contentRoot, "App_Data", "data.json"),
    store => FirstData.Seed(store, builder.Configuration["urls"]));

//a plugin is a folder of the content root with a plugin.json that names its assembly
var plugins = Directory.GetDirectories(contentRoot)
    .Select(folder => Path.Combine(folder, "plugin.json")).Where(File.Exists)
    .Select(file => JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file)))
    .Select(descriptor => new LoadedPlugin(descriptor, Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.AssemblyFileName))))
    .ToList();
var pluginTypes = plugins.SelectMany(plugin => plugin.Assembly.GetTypes()).Where(type => type.IsClass && !type.IsAbstract).ToList();
IEnumerable<T> CreateAll<T>() => pluginTypes.Where(typeof(T).IsAssignableFrom).Select(type => (T)Activator.CreateInstance(type));

services.AddSingleton(data);
services.AddSingleton<IReadOnlyList<LoadedPlugin>>(plugins);
services.AddSingleton<INopFileProvider>(new NopFileProvider(contentRoot));
services.AddSingleton<IStaticCacheManager, StaticCacheManager>();
// The logger here is ConsoleLogger, whereas nopCommerce's default logger stores entries in the
// database's log table.
services.AddSingleton<Nop.Services.Logging.ILogger, ConsoleLogger>();
services.AddHttpContextAccessor();
services.AddHttpClient();
services.AddScoped<PluginManager>();
services.AddScoped<EventPublisher>();
services.AddScoped(typeof(IRepository<>), typeof(Repository<>));

void AddService<TService>(params Type[] interfaces) where TService : class
{
    services.AddScoped<TService>();
    foreach (var type in interfaces)
        services.AddScoped(type, provider => provider.GetRequiredService<TService>());
}
// One scoped WebWorkContext answers all four interfaces here, whereas nopCommerce has a separate
// class for each.
AddService<WebWorkContext>(typeof(IWebHelper), typeof(IStoreContext), typeof(IWorkContext), typeof(IThemeContext));
AddService<SettingService>(typeof(ISettingService));
AddService<LocalizationService>(typeof(ILocalizationService), typeof(ILanguageService));
AddService<NewsLetterSubscriptionService>(typeof(INewsLetterSubscriptionService), typeof(INewsLetterSubscriptionTypeService));
AddService<MessageService>(typeof(IMessageTemplateService), typeof(IEmailAccountService), typeof(IMessageTokenProvider), typeof(IWorkflowMessageService));
AddService<NotificationService>(typeof(INotificationService));
AddService<CustomerService>(typeof(ICustomerService));
AddService<CurrencyService>(typeof(ICurrencyService), typeof(IPriceFormatter));
AddService<DiscountService>(typeof(IDiscountService));
AddService<OrderService>(typeof(IOrderService), typeof(IRewardPointService));
AddService<GdprService>(typeof(IGdprService));
AddService<StoreService>(typeof(IStoreService));

//each settings class is loaded per request for the current store
foreach (var type in typeof(ISettings).Assembly.GetTypes().Concat(pluginTypes).Where(type => type.IsClass && typeof(ISettings).IsAssignableFrom(type)))
    services.AddScoped(type, provider => provider.GetRequiredService<SettingService>()
        .LoadSetting(type, provider.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result.Id));

// Registers event consumers from plugin assemblies only, whereas nopCommerce registers every
// IConsumer<> class it finds, its own included.
foreach (var type in pluginTypes)
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);

var startups = CreateAll<INopStartup>().OrderBy(startup => startup.Order).ToList();
foreach (var startup in startups)
    startup.ConfigureServices(services, builder.Configuration);

var profiles = CreateAll<IOrderedMapperProfile>().OrderBy(profile => profile.Order).Cast<Profile>().ToList();
services.AddSingleton(new MapperConfiguration(config => profiles.ForEach(config.AddProfile)).CreateMapper());

services.AddControllersWithViews()
    .AddRazorRuntimeCompilation()
    .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null)
    .ConfigureApplicationPartManager(manager =>
    {
        foreach (var plugin in plugins.Where(plugin => !manager.ApplicationParts.OfType<AssemblyPart>().Any(part => part.Assembly == plugin.Assembly)))
            manager.ApplicationParts.Add(new AssemblyPart(plugin.Assembly));
    });

var app = builder.Build();
EngineContext.Create(app.Services);
foreach (var startup in startups)
    startup.Configure(app);

foreach (var routeProvider in CreateAll<IRouteProvider>().OrderByDescending(provider => provider.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

//the licence server stand-in refuses every request
app.MapPost("licence-server/{action}", (string action) => Results.Json(
    new { Status = 5 /* BadSerialNumber */, Message = $"The licence server stand-in refuses every request ({action})." }, statusCode: 403));

app.Run();

public partial class Program;
