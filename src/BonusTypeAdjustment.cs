namespace MelveVo.Plugin.Promotion.NewsletterSubscription;

/// <summary>
/// Defines the type of discount bonus for newsletter subscriptions.
/// </summary>
public enum BonusTypeAdjustment
{
    /// <summary>
    /// Applies a discount as a percentage of the order total.
    /// </summary>
    Percent = 0,

    /// <summary>
    /// Applies a fixed monetary discount amount.
    /// </summary>
    Amount = 1,

    /// <summary>
    /// Provides reward points.
    /// </summary>
    RewardPoints = 2,

    /// <summary>
    /// No discount to be applied.
    /// </summary>
    None = 3
}
