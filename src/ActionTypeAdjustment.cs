namespace MelveVo.Plugin.Promotion.NewsletterSubscription;
/// <summary>
/// Defines the action type for newsletter subscription.
/// </summary>
public enum ActionTypeAdjustment
{
    /// <summary>
    /// Creates a new newsletter subscription.
    /// </summary>
    CreateSubscription = 0,

    /// <summary>
    /// Sends an activation email with subscription details.
    /// </summary>
    SendActivationEmail = 1
}
