using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription;

/// <summary>
/// Checks the licence of the plugin: a trial period, or a serial number that the licence server answers for
/// </summary>
public class TestDataPlugin
{
    //kept apart from the plugin's settings, so that uninstalling does not reset them
    private const string TrialStartKey = "NewsletterSubscription.TrialStartUtc";
    private const string LicenseStatusKey = "NewsletterSubscription.LicenseStatus";

    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly ILocalizationService _localizationService;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _licenseServerUrl;
    private readonly List<string> _errors = new();
    private readonly StringBuilder _debug = new();

    private record LicenseServerAnswer(int Status, string Message);

    public TestDataPlugin(ISettingService settingService, IStoreContext storeContext, IWorkContext workContext,
        ILocalizationService localizationService, IHttpClientFactory httpClientFactory, IConfiguration configuration)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _workContext = workContext;
        _localizationService = localizationService;
        _httpClientFactory = httpClientFactory;
        _licenseServerUrl = configuration["NewsletterSubscription:LicenseServerUrl"];
    }

    /// <summary>
    /// Gets when the trial started; it starts the first time the licence is checked
    /// </summary>
    private async Task<DateTime> GetTrialStartAsync()
    {
        var trialStart = await _settingService.GetSettingByKeyAsync<DateTime?>(TrialStartKey);
        if (trialStart == null)
        {
            trialStart = DateTime.UtcNow;
            await _settingService.SetSettingAsync(TrialStartKey, trialStart);
        }
        return trialStart.Value;
    }

    private async Task<string> GetSerialNumberAsync()
    {
        return (await _settingService.LoadSettingAsync<NewsletterSubscriptionSettings>()).SerialNumber;
    }

    /// <summary>
    /// Sends a request to the licence server; its answer, with the reason in the errors when it refused
    /// </summary>
    private async Task<(bool Accepted, LicenseServerAnswer Answer)> AskLicenseServerAsync(string action)
    {
        var url = $"{_licenseServerUrl?.TrimEnd('/')}/{action}";
        _debug.AppendLine($"POST {url}");
        try
        {
            var response = await _httpClientFactory.CreateClient().PostAsJsonAsync(url,
                new { SerialNumber = await GetSerialNumberAsync(), StoreUrl = await GetStoreUrlAsync() });
            var body = await response.Content.ReadAsStringAsync();
            _debug.AppendLine($"{(int)response.StatusCode} {body}");

            var answer = JsonSerializer.Deserialize<LicenseServerAnswer>(body, JsonSerializerOptions.Web);
            if (!response.IsSuccessStatusCode)
                _errors.Add(answer?.Message ?? $"The licence server answered {(int)response.StatusCode}.");
            return (response.IsSuccessStatusCode, answer);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or InvalidOperationException or TaskCanceledException)
        {
            _debug.AppendLine(ex.ToString());
            _errors.Add($"The licence server could not be reached: {ex.Message}");
            return (false, null);
        }
    }

    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        var trialIsOver = DateTime.UtcNow >= (await GetTrialStartAsync()).AddDays(NewsletterSubscriptionDefaults.TrialPeriodDays);

        var status = LicenseStatus.Unregistered;
        if (!string.IsNullOrEmpty(await GetSerialNumberAsync()))
        {
            //the numbers of LicenseStatus skip 2: a number is a status only when it is defined
            var answer = await _settingService.GetSettingByKeyAsync(LicenseStatusKey, (int)LicenseStatus.Unregistered);
            if (Enum.IsDefined(typeof(LicenseStatus), answer))
                status = (LicenseStatus)answer;
        }

        return status != LicenseStatus.Registered && trialIsOver ? LicenseStatus.TrialExpired : status;
    }

    /// <summary>
    /// Sends the serial number and the store's URL to the licence server and keeps its answer
    /// </summary>
    public async Task RefreshRegisterAsync()
    {
        //an earlier answer was for an earlier serial number
        await _settingService.SetSettingAsync(LicenseStatusKey, (int)LicenseStatus.Unregistered);
        if (string.IsNullOrEmpty(await GetSerialNumberAsync()))
            return;

        var (_, answer) = await AskLicenseServerAsync("register");
        if (answer != null)
            await _settingService.SetSettingAsync(LicenseStatusKey, answer.Status);
    }

    /// <summary>
    /// Asks the licence server to extend the trial period
    /// </summary>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        var (accepted, _) = await AskLicenseServerAsync("renewtrial");
        if (accepted)
            await _settingService.SetSettingAsync(TrialStartKey, DateTime.UtcNow);
        return accepted;
    }

    public async Task<string> GetMessageAboutLicenceAsync()
    {
        return await GetLicenseStatusAsync() switch
        {
            LicenseStatus.Registered => string.Empty,
            LicenseStatus.Unregistered => $"The trial period ends on {GetTrialPeriodEnd()}; enter a serial number to register the plugin.",
            LicenseStatus.TrialExpired => "The trial period is over; enter a serial number to use the plugin again.",
            LicenseStatus.Expired => "The licence has expired.",
            LicenseStatus.BadProof => "The licence is not valid.",
            LicenseStatus.BadSerialNumber => "The serial number does not belong to this store.",
            LicenseStatus.Development => "The licence is for development only.",
            _ => "Please contact support about the licence."
        };
    }

    public string GetTrialPeriodEnd()
    {
        return GetTrialStartAsync().GetAwaiter().GetResult().AddDays(NewsletterSubscriptionDefaults.TrialPeriodDays).ToString("yyyy-MM-dd");
    }

    public async Task<string> GetStoreUrlAsync()
    {
        return (await _storeContext.GetCurrentStoreAsync()).Url;
    }

    /// <summary>
    /// Installs the locale resources when they are missing
    /// </summary>
    public async Task AutoInstallLocalesAsync()
    {
        var language = await _workContext.GetWorkingLanguageAsync();
        if (await _localizationService.GetLocaleStringResourceByNameAsync("Plugins.ZENDATRA.NewsletterSubscription.Subscribed", language.Id, false) == null)
            await InstallLocaleResources.InstallAsync();
    }

    public bool HasErrors()
    {
        return _errors.Any();
    }

    public IList<string> GetErrors()
    {
        return _errors;
    }

    public string GetDebug()
    {
        return _debug.ToString();
    }
}
