/*
 * Drives the plugin's admin configuration over HTTP, each test against a fresh StoreFactory store
 * with the plugin installed and the admin's cookies kept by the returned client. Forms are posted
 * to the configure action and the saved values are read back with ISettingService, either shared
 * or for one store scope. Coupons, orders, usage history and localized values are set up or
 * checked directly in store.Data. Pages are checked by searching the returned HTML for fixed
 * fragments.
 */
using System.Net;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Promotion.NewsletterSubscription;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;

namespace NewsletterSubscription.Tests;

public class ConfigureTests
{
    private const string Configure = "/Admin/NewsletterSubscriptionSettings/Configure";

    private static FormUrlEncodedContent Form(params (string Name, string Value)[] fields) =>
        new(fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value)));

    /// <summary>
    /// storeId 0 loads the shared values; a store id loads that store's overrides on top of them.
    /// </summary>
    private static Task<NewsletterSubscriptionSettings> LoadAsync(StoreFactory store, int storeId = 0) =>
        store.RunAsync(services => services.GetRequiredService<ISettingService>().LoadSettingAsync<NewsletterSubscriptionSettings>(storeId));

    [Fact]
    public async Task ConfigureLinkOpensThePageWithTheSavedValuesAndTheLicence()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();
        await store.ChangeSettingsAsync(settings => settings.PopupTitle = "Summer offer");

        // Takes the href of the link whose text is Configure on the plugin list, as an admin would
        // click it. PathAndQuery drops the host so the test client can request it.
        var link = Regex.Match(await client.GetStringAsync("/Admin/Plugin/List"), "href=\"([^\"]+)\">Configure").Groups[1].Value;
        var page = await client.GetStringAsync(new Uri(link).PathAndQuery);

        Assert.Contains("value=\"Summer offer\"", page);
        Assert.Contains(">Unregistered<", page);
        // The expected end date is today's UTC date plus TrialPeriodDays, in yyyy-MM-dd form.
        var trialEnd = DateTime.UtcNow.AddDays(NewsletterSubscriptionDefaults.TrialPeriodDays).ToString("yyyy-MM-dd");
        Assert.Contains($"class=\"notification-error\">The trial period ends on {trialEnd}", page);
    }

    [Fact]
    public async Task SaveClampsTheValuesAndSaysSaved()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();

        // Every numeric field is out of range. The negative amount, percentage, points and timing
        // must come back as 0, a cookie timeout of 0 as 365 * 5 = 1825, and the empty cookie name
        // as the default name. The locale row for language 1 must end up as exactly one localized
        // value.
        var page = await (await client.PostAsync(Configure, Form(("Enabled", "true"), ("PopupWindow", "AllPages"), ("BonusType", "Amount"),
            ("DiscountAmount", "-5"), ("DiscountPercentage", "-1"), ("RewardPointsValue", "-3"), ("WelcomeMessageTiming", "-2"),
            ("CookiesTimeout", "0"), ("CookieName", ""), ("Locales[0].LanguageId", "1"), ("Locales[0].PopupTitle", "Angebot")))).Content.ReadAsStringAsync();

        Assert.Contains("The plugin settings have been saved.", page);
        var settings = await LoadAsync(store);
        Assert.Equal((0m, 0m, 0, 0), (settings.DiscountAmount, settings.DiscountPercentage, settings.RewardPointsValue, settings.WelcomeMessageTiming));
        Assert.Equal((365 * 5, NewsletterSubscriptionDefaults.NewsletterCookieName), (settings.CookiesTimeout, settings.CookieName));
        Assert.Equal((DestinationAdjustment.AllPages, BonusTypeAdjustment.Amount), (settings.PopupWindow, settings.BonusType));
        Assert.Equal("Angebot", Assert.Single(store.Data.Query<LocalizedProperty>()).LocaleValue);
    }

    [Fact]
    public async Task SaveInAStoreScopeOverridesOnlyTheTickedSettings()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();
        // Sets the admin's store scope to store 1 through the scope cookie, so the next save is
        // made for that store.
        await client.GetAsync("/Admin/Common/StoreScope?storeId=1");

        // Only PopupTitle has its override box ticked, so the posted PopupTiming of 9 is saved
        // nowhere. Store 1 and the shared settings both keep the default 4, store 1 gets the new
        // title, and the shared title stays Special Offer.
        await client.PostAsync(Configure, Form(("Enabled", "true"), ("PopupTitle", "Store one"), ("PopupTitle_OverrideForStore", "true"), ("PopupTiming", "9")));

        Assert.Equal(("Store one", 4), ((await LoadAsync(store, 1)).PopupTitle, (await LoadAsync(store, 1)).PopupTiming));
        Assert.Equal(("Special Offer", 4), ((await LoadAsync(store)).PopupTitle, (await LoadAsync(store)).PopupTiming));
        // In that scope the configure page shows the PopupTitle override box as ticked.
        Assert.Contains("name=\"PopupTitle_OverrideForStore\" value=\"true\" checked=\"checked\"", await client.GetStringAsync(Configure));
    }

    [Fact]
    public async Task DebugLogIsWrittenDownloadedAndCleared()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();
        await store.ChangeSettingsAsync(settings => settings.showDebugInfo = true);
        // Clearing first makes the later download hold only what this DeleteOldCoupons run writes.
        await client.PostAsync("/Admin/NewsletterSubscriptionSettings/ClearLogFile", null);

        await client.PostAsync("/Admin/NewsletterSubscriptionSettings/DeleteOldCoupons", null);
        var download = await client.GetAsync("/Admin/NewsletterSubscriptionSettings/GetLogFile");
        Assert.Equal("application/x-download", download.Content.Headers.ContentType.MediaType);
        Assert.Contains("Coupons count: 0", await download.Content.ReadAsStringAsync());

        await client.PostAsync("/Admin/NewsletterSubscriptionSettings/ClearLogFile", null);
        var missing = await client.GetAsync("/Admin/NewsletterSubscriptionSettings/GetLogFile");
        // Once the log is cleared, the download answers with a 302 redirect to a page that shows
        // the not-found message.
        Assert.Equal(HttpStatusCode.Found, missing.StatusCode);
        Assert.Contains("Log file not found!", await client.GetStringAsync(missing.Headers.Location));
    }

    [Fact]
    public async Task DeleteOldCouponsRemovesThePluginsEndedOrOnceUsedCouponsOnly()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();
        // 31 days before now serves both as the end date of the ended coupons and as the date of
        // the old order.
        var ended = DateTime.UtcNow.AddDays(-31);
        Discount Coupon(string name, DateTime? end) => new()
        {
            Name = name, DiscountType = DiscountType.AssignedToOrderSubTotal, IsActive = true, EndDateUtc = end,
            DiscountLimitation = DiscountLimitationType.NTimesOnly, LimitationTimes = 1
        };
        // The test counts on the ids 1 to 5 being given in this order, so ids 2 and 3 below are
        // coupons b and c. Coupon a should go because it has ended. Coupon c should go because its
        // single allowed use was on the order from 31 days ago.
        foreach (var (name, end) in new[] { ("Newsletter discount for a", ended), ("Newsletter discount for b", (DateTime?)null),
            ("Newsletter discount for c", null), ("Newsletter discount for d", null), ("Summer sale", ended) })
            store.Data.Insert(Coupon(name, end));
        // Order 1 is placed now and order 2 on the old date.
        store.Data.Insert(new Order { CreatedOnUtc = DateTime.UtcNow });
        store.Data.Insert(new Order { CreatedOnUtc = ended });
        store.Data.Insert(new DiscountUsageHistory { DiscountId = 2, OrderId = 1 });
        store.Data.Insert(new DiscountUsageHistory { DiscountId = 3, OrderId = 2 });

        await client.PostAsync("/Admin/NewsletterSubscriptionSettings/DeleteOldCoupons", null);

        // Three discounts are kept: b, whose one use is on today's order; d, never used and with
        // no end date; and Summer sale, which has ended but does not carry the plugin's coupon
        // name.
        Assert.Equal(["Newsletter discount for b", "Newsletter discount for d", "Summer sale"], store.Data.Query<Discount>().Select(d => d.Name));
    }

    [Fact]
    public async Task ExtendTrialShowsTheRefusalAndTheWarningsPageTheLicence()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();

        // The licence service refuses the extension, and the action redirects to a page that shows
        // the refusal.
        var answer = await client.GetAsync("/Admin/NewsletterSubscriptionSettings/ExtendTrial");
        Assert.Contains("refuses every request", await client.GetStringAsync(answer.Headers.Location));

        // The warnings page lists the plugin's trial notice under its system name.
        Assert.Contains("SystemName plugin: The trial period ends on", await client.GetStringAsync("/Admin/Common/Warnings"));
    }
}
