// The stand-in store's first data, made when its data file does not exist yet.
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Messages;

namespace Nop.Web;

public static class FirstData
{
    public static void Seed(NopDataStore data, string urls)
    {
        // Seeds one language, one currency and one message template, whereas nopCommerce's
        // installation adds several currencies and many message templates.
        data.Insert(new Language { Name = "English" });
        data.Insert(new Store { Name = "Your store name", Url = (urls?.Split(';')[0] ?? "http://localhost:5080").TrimEnd('/') + "/", DefaultLanguageId = 1 });
        data.Insert(new Currency { CurrencyCode = "USD", Rate = 1, DisplayLocale = "en-US" });
        data.Insert(new EmailAccount { Email = "test@mail.com" });
        data.Insert(new Customer { Email = "admin@yourstore.com", FirstName = "John", LastName = "Smith", LanguageId = 1 });
        data.Insert(new NewsLetterSubscriptionType { TickedByDefault = true });
        data.Insert(new MessageTemplate
        {
            Name = MessageService.ActivationMessageTemplateName,
            Subject = "%Store.Name%. Subscription activation message.",
            Body = "<p><a href=\"%NewsLetterSubscription.ActivationUrl%\">Click here to confirm your subscription to our list.</a></p>",
            IsActive = true,
            EmailAccountId = 1
        });
        // Only three locale resources are seeded here, where nopCommerce installs its full English
        // resource set.
        foreach (var (name, value) in new Dictionary<string, string>
        {
            ["Newsletter.Email.Wrong"] = "Wrong email",
            ["Gdpr.Consent.Newsletter"] = "I agree to receive the newsletter",
            ["Admin.Plugins.Saved"] = "The plugin settings have been saved."
        })
            data.Insert(new LocaleStringResource { LanguageId = 1, ResourceName = name, ResourceValue = value });

        var settingService = new SettingService(data);
        settingService.SaveSettingAsync(new CurrencySettings { PrimaryStoreCurrencyId = 1 });
        settingService.SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = 1 });
        settingService.SaveSettingAsync(new RewardPointsSettings { Enabled = true });
        settingService.SaveSettingAsync(new GdprSettings { GdprEnabled = true, LogNewsletterConsent = true });
        settingService.SaveSettingAsync(new WidgetSettings());
    }
}
