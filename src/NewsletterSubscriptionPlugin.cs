/*
 * Installs, configures and removes the newsletter subscription plugin and exposes it as a widget.
 * Installation saves default settings, adds the plugin's system name to the active widget list and
 * inserts three message templates. Uninstallation reverses each step: it deletes the settings,
 * takes the name out of the list and deletes the templates it finds by name. The injected settings
 * decide whether any widget zone is returned, and the same view component serves every zone. The
 * base class install and uninstall run last, after the plugin's own data has been written or
 * removed.
 */
using MelveVo.Plugin.Promotion.NewsletterSubscription.Components;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Logger;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription
{
    /// <summary>
    /// Represents the NewsletterSubscription plugin
    /// </summary>
    public class NewsletterSubscriptionPlugin : BasePlugin, IMiscPlugin, Nop.Services.Cms.IWidgetPlugin
    {
        #region Fields

        private readonly ISettingService _settingService;
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// Settings instance supplied by dependency injection; GetWidgetZonesAsync reads its
        /// Enabled and EnablePopupWindow flags.
        /// </summary>
        private readonly NewsletterSubscriptionSettings _newsletterSubscriptionSettings;

        #endregion

        #region Ctor

        public NewsletterSubscriptionPlugin(
            ISettingService settingService,
            IWebHelper webHelper,
            NewsletterSubscriptionSettings newsletterSubscriptionSettings)
        {
            _settingService = settingService;
            _webHelper = webHelper;
            _newsletterSubscriptionSettings = newsletterSubscriptionSettings;
        }

        #endregion

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // No slash is inserted between the store location and "Admin", so this relies on the
            // location returned by the web helper ending with one.
            return $"{_webHelper.GetStoreLocation()}Admin/NewsletterSubscriptionSettings/Configure";
        }

        /// <summary>
        /// Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>Widget zones</returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // Stays empty unless both the plugin and the popup are enabled; with Enabled true but
            // EnablePopupWindow false, no zone is returned and the widget is rendered nowhere.
            IList<string> widgetZones = new List<string>();
            if (_newsletterSubscriptionSettings.Enabled && _newsletterSubscriptionSettings.EnablePopupWindow)
            {
                // The header HTML tag zone is the only zone the popup is placed in.
                widgetZones.Add(PublicWidgetZones.HeaderHtmlTag);
            }
            return Task.FromResult(widgetZones);
        }

        /// <summary>
        /// Gets a type of a view component for displaying widget
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component type</returns>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            // The zone argument is ignored, so every zone gets the same view component.
            return typeof(NewsletterSubscriptionViewComponent);
        }
        /// <summary>
        /// False keeps the plugin listed among the widgets in the admin area.
        /// </summary>
        public bool HideInWidgetList => false;

        public override async Task InstallAsync()
        {
            //locales
            await InstallLocaleResources.InstallAsync();

            // Default settings written on install: the plugin and popup start enabled, the bonus
            // is a percentage of 10, and the discount amount and reward points start at 0.
            await _settingService.SaveSettingAsync(new NewsletterSubscriptionSettings()
            {
                Enabled = true,
                EnablePopupWindow = true,
                PopupWindow = DestinationAdjustment.HomePage,

                PopupTitle = "Special Offer",
                PopupMessage = "Get <strong>$ 10 discount</strong> on your first order after subscribing to the Newsletter. Haggle other articles on our page.",

                WelcomeMessage = "You are welcome!",
                WelcomeMessageTiming = 2,
                PopupTiming = 4,

                PopupTemplate = NewsletterSubscriptionDefaults.PopupTemplateName,
                SerialNumber = "",
                showDebugInfo = false,
                BonusType = BonusTypeAdjustment.Percent,
                ActionType = ActionTypeAdjustment.CreateSubscription,
                RewardPointsValue = 0,
                DiscountPercentage = 10,
                DiscountAmount = 0,
                CouponExpiryTime = 14,
                CouponPrefix = "",
                CouponSufix = "",
                CookieName = NewsletterSubscriptionDefaults.NewsletterCookieName,
                CookiesTimeout = 60
            });
            
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The check stops a repeated install from adding the system name twice, and the widget
            // settings are saved only when the list changed.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(widgetSettings);
            }

            // Its default email account id is assigned to each of the three templates below.
            var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();

            var emailTemplateRepository = EngineContext.Current.Resolve<IRepository<MessageTemplate>>();

            // The Name values identify the templates and are used again by UninstallAsync to find
            // and delete them. The %...% placeholders are filled from message tokens, including
            // the coupon code and reward points tokens added by
            // AddNewsletterSubscriptionTokensAsync.
            var messageTemplates = new List<MessageTemplate>
            {
                new MessageTemplate
                {
                    Name = NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionStoreOwnerNotificationMessage,
                    Subject = "%Store.Name% - New Newletter Subscription",
                    Body = string.Format($"<p><a href=\"%Store.URL%\"> %Store.Name%</a> <br /> <br />" +
                           $"A new Newsletter Sunscription! <br /> <br />" +
                           $"Email: %NewsletterSubscription.Email%<br />" +
                           $"</p>", Environment.NewLine),
                    IsActive = true,
                    EmailAccountId = emailAccountSettings.DefaultEmailAccountId
                },
                new MessageTemplate
                {
                    Name = NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionCouponMessage,
                    Subject = "Your promo coes for new subscription",
                    Body = string.Format($"<p>Welcome to our store,<br />" +
                           $"Thank you for joining our store.<br />"+
                           $"Now that you have joined our store, we are happy to give you a promo coupon<br />" +
                           $"Copen Code: %NewsletterSubscriptionDiscount.CouponCode%<br />"+
                           $"Sincerely,<br />" +
                           $"it's Store!</p>", Environment.NewLine),
                    IsActive = true,
                    EmailAccountId = emailAccountSettings.DefaultEmailAccountId
                },
                new MessageTemplate
                {
                    Name = Services.MessageTemplatesNewsletterSubscription.UnsubscribeMessage,
                    Subject = "%Store.Name% - Your newsletter reward is withdrawn",
                    Body = "<p>You have unsubscribed from our newsletter, so the reward for subscribing is withdrawn.<br />" +
                           "Coupon code: %NewsletterSubscriptionDiscount.CouponCode%<br />" +
                           "Reward points: %NewsletterSubscriptionDiscount.RewardPointsValue%</p>",
                    IsActive = true,
                    EmailAccountId = emailAccountSettings.DefaultEmailAccountId
                },
            };

            // All three templates go in with a single repository call before the base install
            // runs.
            await emailTemplateRepository.InsertAsync(messageTemplates);
            await base.InstallAsync();
        }

        public override async Task UninstallAsync()
        {
            //locales
            await InstallLocaleResources.UnInstallAsync("Newsletter.Subscription.Plugin");
            // Removes the stored values of the whole settings class, so a later install starts
            // again from the defaults written in InstallAsync.
            await _settingService.DeleteSettingAsync<NewsletterSubscriptionSettings>();

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Mirrors the install check: the widget settings are saved only when the name was
            // actually present.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(widgetSettings);
            }

            var messageTemplateService = EngineContext.Current.Resolve<Nop.Services.Messages.IMessageTemplateService>();
            // These are the same three names given to the templates at install.
            var messageTemplatesNames = new List<string>();
            messageTemplatesNames.Add(NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionStoreOwnerNotificationMessage);
            messageTemplatesNames.Add(NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionCouponMessage);
            messageTemplatesNames.Add(Services.MessageTemplatesNewsletterSubscription.UnsubscribeMessage);

            foreach (var messageTemplatesName in messageTemplatesNames)
            {
                // Looks each name up with store id 0 and takes only the first match; a name with
                // no template is skipped.
                var messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(messageTemplatesName, 0)).FirstOrDefault();
                if (messageTemplate is not null)
                    await messageTemplateService.DeleteMessageTemplateAsync(messageTemplate);
            }
            await base.UninstallAsync();
        }
    }
}
