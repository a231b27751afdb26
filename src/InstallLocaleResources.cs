/*
 * Keeps one fixed table of resource names and their English texts (admin setting labels,
 * storefront messages, reward point notes and enum member names) and writes or removes it through
 * the localization service. The table is built once per process from two key prefixes and a few
 * full names. InstallAsync adds or updates every entry, and UnInstallAsync deletes the same keys,
 * so any name added to the table is both installed and removed.
 * TestDataPlugin.AutoInstallLocalesAsync also calls InstallAsync when the Subscribed entry is
 * missing for the working language. Both methods resolve the service from EngineContext.Current,
 * so they can only run once the engine context exists.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription;

/// <summary>
/// Adds and removes the locale resources of the plugin
/// </summary>
public static class InstallLocaleResources
{
    /// <summary>
    /// The trailing dot joins this prefix to a setting name: Settings + "Enabled" gives
    /// "Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.Enabled".
    /// </summary>
    private const string Settings = "Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.";
    /// <summary>
    /// An enum entry is this prefix, then the enum type name, a dot and the member, as in Enums +
    /// "BonusTypeAdjustment.Percent".
    /// </summary>
    private const string Enums = "Enums.MelveVo.Plugin.Promotion.NewsletterSubscription.";

    /// <summary>
    /// The index initializer goes through the dictionary's setter, so a repeated key would keep its
    /// last text without throwing. TestDataPlugin checks
    /// "Plugins.ZENDATRA.NewsletterSubscription.Subscribed" to decide whether the table is
    /// installed, so that key must stay here.
    /// </summary>
    private static readonly Dictionary<string, string> Resources = new()
    {
        [Settings + "Enabled"] = "Enabled",
        [Settings + "EnablePopupWindow"] = "Enable popup window",
        [Settings + "PopupWindow"] = "Show the popup on",
        [Settings + "PopupTitle"] = "Popup title",
        [Settings + "PopupMessage"] = "Popup message",
        [Settings + "PopupWindowManuallyClosed"] = "Popup shows until the visitor closes it",
        [Settings + "WelcomeMessage"] = "Welcome message",
        [Settings + "WelcomeMessageTiming"] = "Welcome message time (seconds)",
        [Settings + "PopupTemplate"] = "Popup template",
        [Settings + "PopupTiming"] = "Popup delay (seconds)",
        [Settings + "CookieName"] = "Cookie name",
        [Settings + "CookiesTimeout"] = "Cookie lifetime (days)",
        [Settings + "BonusType"] = "Bonus type",
        [Settings + "ActionType"] = "Action on subscription",
        [Settings + "RewardPointsValue"] = "Reward points",
        [Settings + "DiscountPercentage"] = "Discount percentage",
        [Settings + "DiscountAmount"] = "Discount amount",
        [Settings + "CouponExpiryTime"] = "Coupon expiry (days)",
        [Settings + "CouponPrefix"] = "Coupon prefix",
        [Settings + "CouponSufix"] = "Coupon suffix",
        [Settings + "SerialNumber"] = "Serial number",
        [Settings + "showDebugInfo"] = "Write the debug log",
        [Settings + "StoreUrl"] = "Store URL",
        ["Plugins.ZENDATRA.NewsletterSubscription.Disabled"] = "The newsletter subscription is disabled.",
        ["Plugins.ZENDATRA.NewsletterSubscription.Subscribed"] = "You are already subscribed to our newsletter.",
        ["Plugins.Misc.BonusCaption"] = "Subscribe and get a discount of",
        ["Plugins.Misc.RewardPointsCaption"] = "Subscribe and earn reward points:",
        ["Plugins.Misc.PrivacyNote"] = "We never share your email address.",
        ["Plugins.Misc.PopupClose"] = "Close",
        ["Plugins.Misc.FormError"] = "Please provide valid email address",
        ["MelveVo.NewsletterSubscription.Message.SubscribeEvent"] = "Reward points for subscribing to the newsletter",
        ["MelveVo.NewsletterSubscription.Message.UnsubscribeEvent"] = "Reward points withdrawn on unsubscribing from the newsletter",
        [Enums + "BonusTypeAdjustment.Percent"] = "Discount in percent",
        [Enums + "BonusTypeAdjustment.Amount"] = "Discount amount",
        [Enums + "BonusTypeAdjustment.RewardPoints"] = "Reward points",
        [Enums + "BonusTypeAdjustment.None"] = "None",
        [Enums + "ActionTypeAdjustment.CreateSubscription"] = "Create the subscription",
        [Enums + "ActionTypeAdjustment.SendActivationEmail"] = "Send an activation email",
        [Enums + "DestinationAdjustment.HomePage"] = "Home page",
        [Enums + "DestinationAdjustment.AllPages"] = "All pages"
    };

    public static async Task InstallAsync()
    {
        // With no language id given, nopCommerce adds or updates each entry for every language.
        // Running it again only rewrites the same names.
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
    }

    public static async Task UnInstallAsync(string pluginName)
    {
        // Deletes exactly the names in the table, in every language since no language id is
        // passed. Resources that are not in the table stay.
        await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocaleResourcesAsync(Resources.Keys.ToList());
    }
}
