/*
 * Installs the plugin through StoreFactory and checks what it adds to the store, then uninstalls
 * it from the admin plugin list and checks that all of it is gone. Settings are read with
 * ISettingService, while message templates, locale resources and raw setting rows are read
 * directly from store.Data.
 */
using System.Net;
using MelveVo.Plugin.Promotion.NewsletterSubscription;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Messages;

namespace NewsletterSubscription.Tests;

public class PluginInstallTests
{
    [Fact]
    public async Task InstallThenUninstallFromThePluginList()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();

        // Install saves the default settings: enabled, with a 10 percent discount.
        var settings = await store.RunAsync(services => services.GetRequiredService<ISettingService>().LoadSettingAsync<NewsletterSubscriptionSettings>());
        Assert.True(settings.Enabled);
        Assert.Equal(10, settings.DiscountPercentage);
        var widgets = await store.RunAsync(services => services.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>());
        // The plugin is listed as an active widget under its system name.
        Assert.Contains("SystemName", widgets.ActiveWidgetSystemNames);
        var templates = store.Data.Query<MessageTemplate>().Select(template => template.Name).ToList();
        Assert.Contains(NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionCouponMessage, templates);
        Assert.Contains(NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionStoreOwnerNotificationMessage, templates);
        Assert.Contains(store.Data.Query<LocaleStringResource>(), resource => resource.ResourceName == "Plugins.Misc.FormError");
        Assert.Contains("/Admin/NewsletterSubscription", await client.GetStringAsync("/Admin/Plugin/List"));

        // Uninstall answers with a 302 redirect back to the list.
        Assert.Equal(HttpStatusCode.Found, (await client.PostAsync("/Admin/Plugin/Uninstall/SystemName", null)).StatusCode);

        // Raw setting rows are matched by the lower-case prefix of the settings class name.
        Assert.DoesNotContain(store.Data.Query<Setting>(), setting => setting.Name.StartsWith("newslettersubscriptionsettings."));
        widgets = await store.RunAsync(services => services.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>());
        Assert.Empty(widgets.ActiveWidgetSystemNames);
        // Only the store's own activation template may remain; both plugin templates are deleted.
        Assert.Equal([MessageService.ActivationMessageTemplateName], store.Data.Query<MessageTemplate>().Select(template => template.Name));
        Assert.DoesNotContain(store.Data.Query<LocaleStringResource>(), resource => resource.ResourceName.Contains("NewsletterSubscription") || resource.ResourceName.StartsWith("Plugins.Misc."));
        // The list offers the Install link again.
        Assert.Contains("/Admin/Plugin/Install/SystemName", await client.GetStringAsync("/Admin/Plugin/List"));
    }
}
