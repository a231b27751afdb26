/*
 * Checks the plugin's licence state through TestDataPlugin, resolved from a service scope of a
 * fresh StoreFactory store. Settings are written directly with ISettingService to set up a serial
 * number or a stored status. The tests cover the running and ended trial, a refused serial number
 * and a stored answer value, and show that an ended trial replaces a bad-serial status.
 */
using MelveVo.Plugin.Promotion.NewsletterSubscription;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;

namespace NewsletterSubscription.Tests;

public class LicenceTests
{
    private static Task<LicenseStatus> StatusAsync(StoreFactory store) =>
        store.RunAsync(services => services.GetRequiredService<TestDataPlugin>().GetLicenseStatusAsync());

    private static Task SetAsync<T>(StoreFactory store, string key, T value) =>
        store.RunAsync(services => services.GetRequiredService<ISettingService>().SetSettingAsync(key, value));

    /// <summary>
    /// Saves only the SerialNumber property, so the other plugin settings are left as they are.
    /// </summary>
    private static Task SetSerialNumberAsync(StoreFactory store) =>
        store.RunAsync(services => services.GetRequiredService<ISettingService>()
            .SaveSettingAsync(new NewsletterSubscriptionSettings { SerialNumber = "SERIAL-1" }, settings => settings.SerialNumber));

    [Fact]
    public async Task TrialRunsThenEndsAndUninstallDoesNotResetIt()
    {
        using var store = new StoreFactory();
        Assert.Equal(LicenseStatus.Unregistered, await StatusAsync(store));
        var message = await store.RunAsync(services => services.GetRequiredService<TestDataPlugin>().GetMessageAboutLicenceAsync());
        Assert.Contains(DateTime.UtcNow.AddDays(NewsletterSubscriptionDefaults.TrialPeriodDays).ToString("yyyy-MM-dd"), message);

        // The trial is ended before install, so the uninstall that follows must not bring back a
        // running trial.
        await store.EndTrialAsync();
        var client = await store.InstallAsync();
        await client.PostAsync("/Admin/Plugin/Uninstall/SystemName", null);

        Assert.Equal(LicenseStatus.TrialExpired, await StatusAsync(store));
    }

    [Fact]
    public async Task RefusedSerialNumberStillEndsWithTheTrial()
    {
        using var store = new StoreFactory();
        await SetSerialNumberAsync(store);
        var errors = await store.RunAsync(async services =>
        {
            var licence = services.GetRequiredService<TestDataPlugin>();
            // Asks the licence service about the serial number. It refuses, and the refusal lands
            // in the plugin's error list.
            await licence.RefreshRegisterAsync();
            return licence.GetErrors();
        });

        Assert.Contains(errors, error => error.Contains("refuses"));
        Assert.Equal(LicenseStatus.BadSerialNumber, await StatusAsync(store));

        await store.EndTrialAsync();
        Assert.Equal(LicenseStatus.TrialExpired, await StatusAsync(store));
    }

    [Fact]
    public async Task ServerAnswerOfTwoIsNoStatus()
    {
        using var store = new StoreFactory();
        await SetSerialNumberAsync(store);
        // Writes the raw value 2 under the setting key the plugin reads its status from. With a
        // serial number present, the plugin still reports Unregistered.
        await SetAsync(store, "NewsletterSubscription.LicenseStatus", 2);

        Assert.Equal(LicenseStatus.Unregistered, await StatusAsync(store));
    }
}
