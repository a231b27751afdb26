using MelveVo.Plugin.Promotion.NewsletterSubscription.Logger;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Services;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Messages;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription;

/// <summary>
/// Represents event consumer
/// </summary>
public class NewsLetterSubscriptionEventConsumer : IConsumer<EmailSubscribedEvent>,
    IConsumer<EmailUnsubscribedEvent>, IConsumer<AdditionalTokensAddedEvent>
{
    #region Fields

    private readonly ISettingService _settingService;
    private readonly ICustomerService _customerService;
    private readonly IRewardPointService _rewardPointService;
    private readonly ILocalizationService _localizationService;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly IWebHelper _webHelper;
    private readonly IDiscountService _discountService;
    private readonly INewsLetterSubscriptionService _newsLetterSubscriptionService;
    private readonly RewardPointsSettings _rewardPointsSettings;
    private readonly bool _showDebugInfo;
    private readonly ZENDATRALogger _zendatraLogger;

    #endregion

    #region Ctor

    public NewsLetterSubscriptionEventConsumer(ISettingService settingService,
        ICustomerService customerService,
        IDiscountService discountService,
        INewsLetterSubscriptionService newsLetterSubscriptionService,
        IRewardPointService rewardPointService,
        ILocalizationService localizationService,
        IWorkflowMessageService workflowMessageService,
        IWebHelper webHelper,
        RewardPointsSettings rewardPointsSettings,
        NewsletterSubscriptionSettings newsletterSubscriptionSettings,
        ZENDATRALogger zendatraLogger)
    {
        _settingService = settingService;
        _customerService = customerService;
        _discountService = discountService;
        _newsLetterSubscriptionService = newsLetterSubscriptionService;
        _rewardPointService = rewardPointService;
        _localizationService = localizationService;
        _workflowMessageService = workflowMessageService;
        _webHelper = webHelper;
        _rewardPointsSettings = rewardPointsSettings;
        _showDebugInfo = newsletterSubscriptionSettings.showDebugInfo;
        _zendatraLogger = zendatraLogger;
    }

    #endregion

    #region Utilities
    private async Task LogMessageAsync(string message)
    {
        if (_showDebugInfo) await _zendatraLogger.LogMessageAsync(message);
    }

    private string GenerateCode()
    {
        int maxLength = 13;
        string code = Guid.NewGuid().ToString();
        if (code.Length > maxLength)
        {
            code = code[..maxLength];
        }
        return code;
    }

    /// <summary>
    /// Checks the page POST whether the subscription request comes from the checkout page
    /// </summary>
    /// <returns></returns>
    private bool IsCheckoutPage()
    {
        var checkoutPathPrefix = _webHelper.GetStoreLocation() + "checkout";

        return _webHelper.GetThisPageUrl(false).StartsWith(checkoutPathPrefix, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Check if subscription is not used before
    /// </summary>
    /// <returns></returns>
    private async Task<bool> IsNewsletterSubscriptionUsed(NewsLetterSubscription subscription)
    {
        var emailSubscriptions = await _newsLetterSubscriptionService.GetNewsLetterSubscriptionsByEmailAsync(subscription.Email, subscription.StoreId, 0, true);
        return emailSubscriptions.Any(s => s.Id != subscription.Id);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handle add discount coupon code, when user subscribe
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(EmailSubscribedEvent eventMessage)
    {            
        // check if the web page is the checkout page, if so then return
        if (IsCheckoutPage())
        {
            return;
        }

        // check if the subscription exists
        var subscription = eventMessage.Subscription;


        if (subscription == null)
            return;

        var email = subscription.Email;

        // check if the email is specify
        if (string.IsNullOrWhiteSpace(email))
            return;

        // check if the email is valid
        if (!CommonHelper.IsValidEmail(email))
        {
            return;
        }

        var pluginSettings = await _settingService.LoadSettingAsync<NewsletterSubscriptionSettings>(subscription.StoreId);

        // if plugin is not enabled then return
        if (!pluginSettings.Enabled)
            return;

        if (await IsNewsletterSubscriptionUsed(subscription))
        {
            return;
        }
        if (pluginSettings.BonusType == BonusTypeAdjustment.None)
        {
            //here we just use basic "generate coupon code" message template
            await _workflowMessageService.SendNewsLetterSubscriptionDiscountCodeAsync(subscription, null, true);
            return;
        }

        if (pluginSettings.BonusType == BonusTypeAdjustment.RewardPoints && !_rewardPointsSettings.Enabled)
        {
            return;
        }
        
        //received a coupon code for subscribing to the newsletter
        if (pluginSettings.BonusType == BonusTypeAdjustment.Amount || pluginSettings.BonusType == BonusTypeAdjustment.Percent)
        {
            var discountName = $"{NewsletterSubscriptionDefaults.CouponPrefix} {email}";
            var discounts = await _discountService.GetAllDiscountsAsync(DiscountType.AssignedToOrderSubTotal,
                null, discountName, false, null, null, true, 0);

            var discount = discounts.FirstOrDefault(d => d.Name.Equals(discountName, StringComparison.InvariantCultureIgnoreCase));

            if (discount == null)
            {
                //create a new coupon code if there is no use it before
                var couponCode = GenerateCode();
                if (!string.IsNullOrWhiteSpace(pluginSettings.CouponPrefix))
                {
                    couponCode = $"{pluginSettings.CouponPrefix}{couponCode}";
                }

                if (!string.IsNullOrWhiteSpace(pluginSettings.CouponSufix))
                {
                    couponCode = $"{couponCode}{pluginSettings.CouponSufix}";
                }

                DateTime? endDate = null;
                if (pluginSettings.CouponExpiryTime > 0)
                {
                    endDate = DateTime.UtcNow.AddDays(pluginSettings.CouponExpiryTime);
                }

                discount = new Discount
                {
                    DiscountType = DiscountType.AssignedToOrderSubTotal,
                    IsActive = true,
                    Name = discountName,
                    UsePercentage = pluginSettings.BonusType == BonusTypeAdjustment.Percent,
                    DiscountPercentage = pluginSettings.DiscountPercentage,
                    DiscountAmount = pluginSettings.DiscountAmount,
                    StartDateUtc = null,
                    EndDateUtc = endDate,
                    RequiresCouponCode = true,
                    CouponCode = couponCode,
                    DiscountLimitation = DiscountLimitationType.NTimesOnly,
                    LimitationTimes = 1
                };

                await _discountService.InsertDiscountAsync(discount);

            }
            else
            {
                //prevents a coupon code from resubscribing after being used
                var histories = await _discountService.GetAllDiscountUsageHistoryAsync(discount.Id, null, null, false, 0, 1);
                if (histories.TotalCount == 0 && discount.LimitationTimes == 0)
                {
                    discount.LimitationTimes = 1;
                    await _discountService.UpdateDiscountAsync(discount);
                }
            }

            //send message template with discount code attached
            await _workflowMessageService.SendNewsLetterSubscriptionDiscountCodeAsync(subscription, discount, true);
        }

        if (pluginSettings.BonusType == BonusTypeAdjustment.RewardPoints)
        {
            var customer = await _customerService.GetCustomerByEmailAsync(email);

            if (customer != null && await _customerService.IsRegisteredAsync(customer))
            {
                //reward points when user subscribe      
                await _rewardPointService.AddRewardPointsHistoryEntryAsync(customer,
                    pluginSettings.RewardPointsValue,
                    subscription.StoreId,
                    await _localizationService.GetResourceAsync("MelveVo.NewsletterSubscription.Message.SubscribeEvent"));

                //here we don't need to generate coupon code
                await _workflowMessageService.SendNewsLetterSubscriptionDiscountCodeAsync(subscription, null, true);
            }

        }
    }

    /// <summary>
    /// Handle deactivate discount coupon code, when user unsubscribe
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(EmailUnsubscribedEvent eventMessage)
    {
        //check if the web page is the checkout page,  if so then return
        if (IsCheckoutPage())
        {
            return;
        }

        //check if the subscription exists
        var subscription = eventMessage.Subscription;

        if (subscription == null)
            return;

        //check state, we only deactivate  state SUBSCRIBED
        if (!subscription.Active)
            return;

        var email = subscription.Email;

        //check if the email is specify
        if (string.IsNullOrWhiteSpace(email))
            return;

        //check if the email is valid
        if (!CommonHelper.IsValidEmail(email))
        {
            return;
        }

        var pluginSettings = await _settingService.LoadSettingAsync<NewsletterSubscriptionSettings>(subscription.StoreId);

        //if plugin is not enabled then return
        if (!pluginSettings.Enabled)
            return;

        if (await IsNewsletterSubscriptionUsed(subscription))
        {
            return;
        }

        //this plugin is not configured and will not send a discount
        if (pluginSettings.BonusType == BonusTypeAdjustment.None)
        {
            return;
        }
        
        //if reward point not enabled then return
        if (pluginSettings.BonusType == BonusTypeAdjustment.RewardPoints && !_rewardPointsSettings.Enabled)
        {
            return;
        }

        //try to get the original coupon code of subscribe and deactivate it.
        if (pluginSettings.BonusType == BonusTypeAdjustment.Amount || pluginSettings.BonusType == BonusTypeAdjustment.Percent)
        {
            var discountName = $"{NewsletterSubscriptionDefaults.CouponPrefix} {email}";
            var discounts = await _discountService.GetAllDiscountsAsync(DiscountType.AssignedToOrderSubTotal,
                null, discountName, false, null, null, true, 0);

            var discount = discounts.FirstOrDefault(d => d.Name.Equals(discountName, StringComparison.InvariantCultureIgnoreCase));

            if (discount != null)
            {
                var histories = await _discountService.GetAllDiscountUsageHistoryAsync(discount.Id, null, null, false, 0, 1);
                if (histories.TotalCount == 0)
                {
                    discount.LimitationTimes = 0;
                    await _discountService.UpdateDiscountAsync(discount);
                    //here we just use basic "generate coupon code" message template
                    await _workflowMessageService.SendNewsLetterSubscriptionDiscountCodeAsync(subscription,discount, false);
                }
            }

        }
        
        //subtract reward point when user unsubscribe
        if (pluginSettings.BonusType == BonusTypeAdjustment.RewardPoints)
        {
            var customer = await _customerService.GetCustomerByEmailAsync(email);

            if (customer != null && await _customerService.IsRegisteredAsync(customer))
            {
                await _rewardPointService.AddRewardPointsHistoryEntryAsync(customer,
                    -pluginSettings.RewardPointsValue,
                    subscription.StoreId,
                    await _localizationService.GetResourceAsync("MelveVo.NewsletterSubscription.Message.UnsubscribeEvent"));

                //here we just use basic "generate coupon code" message template
                await _workflowMessageService.SendNewsLetterSubscriptionDiscountCodeAsync(subscription,null,false);
            }
        }
    }
    
    /// <summary>
    /// Handle AdditionalTokensAddedEvent to support custom tokens in newsletter subscription email template
    /// </summary>
    /// <param name="eventMessage">AdditionalTokensAddedEvent</param>
    public Task HandleEventAsync(AdditionalTokensAddedEvent eventMessage)
    {
        //Add custom token named following to the email template %ZENDATRANewsLetterSubscription.DiscountCode%
        eventMessage.AddTokens("ZENDATRANewsLetterSubscription.DiscountCode");
        //Add custom token named following to the email template %ZENDATRANewsLetterSubscription.CreateDate%
        eventMessage.AddTokens("ZENDATRANewsLetterSubscription.CreateDate");

        return Task.CompletedTask;
    }
    #endregion
}
