namespace MelveVo.Plugin.Promotion.NewsletterSubscription;

/// <summary>
/// Represents the names of the message templates that the plugin installs
/// </summary>
public static class NewsletterSubscriptionMessageTemplateSystemNames
{
    /// <summary>
    /// Message template with the coupon code for a new subscriber
    /// </summary>
    public const string NewsletterSubscriptionCouponMessage = "MelveVo.NewsletterSubscriptionDiscount.CouponNewSubscriber";

    /// <summary>
    /// Message template that notifies the store owner of a new subscription
    /// </summary>
    public const string NewsletterSubscriptionStoreOwnerNotificationMessage = "DisccountNewletterSubscription.StoreOwnerNotification";
}
