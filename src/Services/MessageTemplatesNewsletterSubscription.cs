namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Services;

/// <summary>
/// Represents the names of message templates for Newsletter Subscription plugin.
/// Contains message templates used by the Newsletter Subscription plugin.
/// </summary>
public static class MessageTemplatesNewsletterSubscription
{
    /// <summary>
    /// Message template for sending a discount code to newsletter subscribers.
    /// </summary>
    public const string MessageWithDiscountCode = "NewsletterSubscription.MessageWithDiscountCode";

    /// <summary>
    /// Message template for sending a link for unsubscribes to newsletter subscribers.
    /// </summary>
    public const string UnsubscribeMessage = "NewsletterSubscription.UnsubscribeMessage";
}
