namespace MelveVo.Plugin.Promotion.NewsletterSubscription;
/// <summary>
/// Defines where to display newsletter subscription popups.
/// </summary>
public enum DestinationAdjustment
{
    /// <summary>
    /// Display popups only on the home page.
    /// </summary>
    HomePage = 0,

    /// <summary>
    /// Display popups on all pages.
    /// </summary>
    AllPages = 1
}
