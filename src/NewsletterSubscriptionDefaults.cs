namespace MelveVo.Plugin.Promotion.NewsletterSubscription;

/// <summary>
/// Represents the constants of the newsletter subscription plugin
/// </summary>
public static class NewsletterSubscriptionDefaults
{
    /// <summary>
    /// Gets the path of the configuration view
    /// </summary>
    public static string ConfigurationViewPath => $"~/{PluginLog.Folder}/Views/Configure.cshtml";

    /// <summary>
    /// Gets the path of the file that lists the popup templates
    /// </summary>
    public static string PopupTemplatesPath => $"~/{PluginLog.Folder}/PopupTemplates.xml";

    /// <summary>
    /// Gets the name of the default popup template
    /// </summary>
    public const string PopupTemplateName = "Default";

    /// <summary>
    /// Gets the default name of the cookie that stops the popup
    /// </summary>
    public const string NewsletterCookieName = "MelveVoFreeTrial";

    /// <summary>
    /// Gets the start of the names of the coupons that the plugin creates
    /// </summary>
    public const string CouponPrefix = "Newsletter discount for";

    /// <summary>
    /// Gets the length of the trial period in days
    /// </summary>
    public const int TrialPeriodDays = 30;
}
