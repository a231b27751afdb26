/*
 * Adds the plugin's message tokens for a newsletter subscription, so the %...% placeholders in its
 * templates can be filled in. Each call loads the settings for the subscription's own store
 * through the service locator and appends four tokens to the caller's list.
 */
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Messages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Services
{
    /// <summary>
    /// Represents message token provider extensions
    /// </summary>
    public static class MessageTokenProviderExtensions
    {
        /// <summary>
        /// Create a newsletter subscription tokens
        /// </summary>
        /// <param name="messageTokenProvider">Message token provider</param>
        /// <param name="tokens">List of already added tokens</param>
        /// <param name="subscription">Newsletter subscription</param>
        /// <param name="discount">Discount</param>
        public static async Task AddNewsletterSubscriptionTokensAsync(this IMessageTokenProvider messageTokenProvider,
            IList<Token> tokens, NewsLetterSubscription subscription, Discount discount)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var storeId = subscription.StoreId;
            var newsletterSubscriptionSettings = await settingService.LoadSettingAsync<NewsletterSubscriptionSettings>(storeId);

            // Uses the store-specific settings value, which is 0 under the install defaults.
            tokens.Add(new Token("NewsletterSubscriptionDiscount.RewardPointsValue", newsletterSubscriptionSettings.RewardPointsValue.ToString()));
            // With no discount, both coupon tokens become empty strings rather than being left
            // out, so the placeholder is still replaced.
            if (discount != null)
                tokens.Add(new Token("NewsletterSubscriptionDiscount.CouponCode", discount.CouponCode));
            else
                tokens.Add(new Token("NewsletterSubscriptionDiscount.CouponCode", ""));
            tokens.Add(new Token("ZENDATRANewsLetterSubscription.DiscountCode", discount?.CouponCode ?? ""));
            // The "d" format gives the short date pattern of the current culture.
            tokens.Add(new Token("ZENDATRANewsLetterSubscription.CreateDate", subscription.CreatedOnUtc.ToString("d")));
        }
    }
}
