/*
 * Serves the admin configuration page of the newsletter subscription plugin in nopCommerce. The
 * GET Configure action loads the settings for the active store scope, maps them to a
 * ConfigureModel, and fills in per-language texts, per-store override flags and dropdown lists
 * before rendering the view. The POST Configure action maps the submitted model onto the loaded
 * settings, clamps and defaults several values, and saves each value globally or per store. It
 * then clears the setting caches, saves the localized texts and runs the GET action again to
 * redisplay the page. The other actions clear or download the plugin log file, delete expired
 * coupon discounts, and ask the injected TestDataPlugin to renew its trial period, with debug
 * logging gated by a flag read in the constructor.
 */
using MelveVo.Plugin.Promotion.NewsletterSubscription.Logger;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Xml;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework.Controllers;
using Nop.Core.Domain.Customers;
using Nop.Core;
using Nop.Services.Directory;
using Nop.Core.Domain.Directory;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Services;
using Nop.Services.Orders;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services.Discounts;
using Nop.Services.Security;
using Nop.Core.Domain.Discounts;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Messages;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Core.Caching;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Controllers
{
    /// <summary>
    /// Admin controller whose actions all require the MANAGE_SETTINGS configuration permission
    /// through the CheckPermission attribute.
    /// </summary>
    public class NewsletterSubscriptionSettingsController : BaseAdminController
    {
        #region Objects

        /// <summary>
        /// Age limit in days used by DeleteOldCoupons, both for how long ago a coupon's end date
        /// must lie and for how recent an order must be to keep a used coupon.
        /// </summary>
        private const int OldCouponDays = 30;
        private const string CachePrefix = "melvevo.newslettersubscription.";

        private readonly ISettingService _settingService;
        private readonly IOrderService _orderService;
        private readonly ILanguageService _languageService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly ICurrencyService _currencyService;
        private readonly CurrencySettings _currencySettings;
        private readonly IStoreContext _storeContext;
        private readonly IStaticCacheManager _cacheManager;
        private readonly TestDataPlugin _testDataPlugin;
        /// <summary>
        /// Read once from the injected settings in the constructor; it gates SendDebugInfo and the
        /// debug messages written by DeleteOldCoupons.
        /// </summary>
        private bool _showDebugInfo;
        /// <summary>
        /// Plugin logger used for debug messages and to clear, read and locate the log file.
        /// </summary>
        private readonly ZENDATRALogger _zendatraLogger;

        #endregion Objects

        #region Constuctors

        /// <summary>
        /// The injected NewsletterSubscriptionSettings is not stored; only its showDebugInfo value
        /// is kept, and the trialPlugin argument becomes _testDataPlugin.
        /// </summary>
        public NewsletterSubscriptionSettingsController(ISettingService settingService, IOrderService orderService, ILanguageService languageService, ILocalizationService localizationService,
            INotificationService notificationService, IMessageTemplateService messageTemplateService, ICurrencyService currencyService, CurrencySettings currencySettings, IStoreContext storeContext,
            IStaticCacheManager cacheManager, NewsletterSubscriptionSettings pluginSettings, TestDataPlugin trialPlugin, ZENDATRALogger zendatraLogger)
        {
            _settingService = settingService;
            _orderService = orderService;
            _languageService = languageService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _messageTemplateService = messageTemplateService;
            _currencyService = currencyService;
            _currencySettings = currencySettings;
            _storeContext = storeContext;
            _testDataPlugin = trialPlugin;
            _cacheManager = cacheManager;
            _showDebugInfo = pluginSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
        }

        #endregion Constuctors

        #region Methods

        /// <summary>
        /// Writes the message to the plugin log only when debug info is enabled; otherwise it
        /// returns at once and nothing is logged.
        /// </summary>
        private async Task SendDebugInfo(string message)
        {
            if (!_showDebugInfo)
                return;

            await _zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// Thin wrappers over the notification service; encode is passed on unchanged, so a caller
        /// can turn off encoding of the message text.
        /// </summary>
        private void ShowNotifyError(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }

        private void ShowNotifySuccess(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// Builds a resource key by prepending the plugin's fixed key prefix to resourceName, with
        /// no separator added beyond the trailing dot in the prefix.
        /// </summary>
        private string GetLocalResource(string resourceName)
        {
            return "Plugins.ZENDATRA.NewsletterSubscription." + resourceName;
        }

        /// <summary>
        /// Shows the licence message from TestDataPlugin as an error notification; a null or empty
        /// message adds no notification.
        /// </summary>
        private async Task ShowAnnounce()
        {
            string mesage = await _testDataPlugin.GetMessageAboutLicenceAsync();

            if(!string.IsNullOrEmpty(mesage))
                ShowNotifyError(mesage);
        }

        /// <summary>
        /// Reads the popup templates XML file, whose path is mapped through INopFileProvider, and
        /// returns the value of every text node in document order, so each text node becomes one
        /// template name while element names and attributes are skipped. Any exception, such as a
        /// missing file or malformed XML, is logged and swallowed. The names read before the
        /// failure are still returned, so the list can be empty or partial but is never null.
        /// </summary>
        private async Task<IList<string>> GetPopupTemplates()
        {
            IList<string> listOfTemplates = new List<string>();
            try
            {
                // создаем объект XmlTextReader для чтения xml-документа
                using (XmlTextReader reader = new XmlTextReader(EngineContext.Current.Resolve<INopFileProvider>().MapPath(NewsletterSubscriptionDefaults.PopupTemplatesPath)))
                {
                    // A DOCTYPE in the file is skipped rather than processed.
                    reader.DtdProcessing = DtdProcessing.Ignore;

                    // последовательно обрабатываем каждый узел документа
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            // Only Text nodes are collected; whitespace between elements arrives
                            // as a Whitespace node type and CDATA as its own type, so neither one
                            // is added.
                            case XmlNodeType.Text:
                                listOfTemplates.Add(reader.Value);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The logger is resolved from the engine container only when reading fails.
                var logger = EngineContext.Current.Resolve<Nop.Services.Logging.ILogger>();
                if (logger != null)
                    await logger.ErrorAsync(ex.Message, ex, null);
            }

            return listOfTemplates;
        }

        #endregion Methods

        #region Actions

        /// <summary>
        /// Builds a fresh page model from stored settings. The POST action also calls it after
        /// saving and when model state is invalid.
        /// </summary>
        [HttpGet]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure()
        {            
            // Runs on every page load, before the settings are read.
            await _testDataPlugin.AutoInstallLocalesAsync();

            // Scope 0 means all stores; a positive value is a store id and enables the override
            // lookups below.
            int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            var pluginSettings = await _settingService.LoadSettingAsync<NewsletterSubscriptionSettings>(storeScope);

            // The admin mapper extension copies the matching setting properties into a new
            // ConfigureModel.
            var model = pluginSettings.ToSettingsModel<ConfigureModel>();

            model.ActiveStoreScopeConfiguration = storeScope;

            // When the stored name is empty or whitespace, the default cookie name is shown
            // instead, so the field is never blank.
            if (string.IsNullOrWhiteSpace(model.CookieName))
            {
                model.CookieName = NewsletterSubscriptionDefaults.NewsletterCookieName;
            }

            model.LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
            model.StoreUrl = await _testDataPlugin.GetStoreUrlAsync();

            model.TrialPeriodEnd = _testDataPlugin.GetTrialPeriodEnd();
            model.PopupTemplate = pluginSettings.PopupTemplate;

            // Loads the title, message and welcome texts for each language at store id 0. With
            // both trailing flags false, a language with no saved text gets an empty value instead
            // of the default text.
            await AddLocalesAsync(_languageService, model.Locales, async (locale, languageId) =>
            {
                locale.PopupTitle = await _localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.PopupTitle, languageId, 0, false, false);
                locale.PopupMessage = await _localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.PopupMessage, languageId, 0, false, false);
                locale.WelcomeMessage = await _localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.WelcomeMessage, languageId, 0, false, false);
            });

            // Looked up only for a specific store. Each flag is true when a value stored for that
            // store exists for the setting, which is what marks the field as overridden.
            if (storeScope > 0)
            {
                model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.Enabled, storeScope);
                model.EnablePopupWindow_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.EnablePopupWindow, storeScope);
                model.PopupWindow_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.PopupWindow, storeScope);
                model.PopupTitle_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.PopupTitle, storeScope);
                model.PopupMessage_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.PopupMessage, storeScope);
                model.WelcomeMessage_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.WelcomeMessage, storeScope);
                model.PopupTiming_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.PopupTiming, storeScope);
                model.PopupTemplate_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.PopupTemplate, storeScope);
                model.RewardPointsValue_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.RewardPointsValue, storeScope);
                model.DiscountPercentage_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.DiscountPercentage, storeScope);
                model.DiscountAmount_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.DiscountAmount, storeScope);
                model.CouponExpiryTime_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.CouponExpiryTime, storeScope);
                model.CouponPrefix_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.CouponPrefix, storeScope);
                model.CouponSufix_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.CouponSufix, storeScope);
                model.BonusType_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.BonusType, storeScope);
                model.ActionType_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.ActionType, storeScope);
                model.CookiesTimeout_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.CookiesTimeout, storeScope);
                model.CookieName_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.CookieName, storeScope);
                model.WelcomeMessageTiming_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.WelcomeMessageTiming, storeScope);
                model.PopupWindowManuallyClosed_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.PopupWindowManuallyClosed, storeScope);
            }

            // Lists every enum member with its localized name as text and its member name as
            // value, so the POST action can Enum.Parse the value back; the stored type is
            // preselected.
            foreach (BonusTypeAdjustment bonusType in Enum.GetValues(typeof(BonusTypeAdjustment)))
            {
                var bonusTypeItem = new SelectListItem();
                model.BonusTypeValues.Add(bonusTypeItem);

                bonusTypeItem.Text = await _localizationService.GetLocalizedEnumAsync(bonusType);
                bonusTypeItem.Value = bonusType.ToString();
                bonusTypeItem.Selected = bonusType == pluginSettings.BonusType;
            }

            // Same pattern as the bonus types, preselecting the stored action type.
            foreach (ActionTypeAdjustment actionType in Enum.GetValues(typeof(ActionTypeAdjustment)))
            {
                var actionTypeItem = new SelectListItem();
                model.ActionTypeValues.Add(actionTypeItem);

                actionTypeItem.Text = await _localizationService.GetLocalizedEnumAsync(actionType);
                actionTypeItem.Value = actionType.ToString();
                actionTypeItem.Selected = actionType == pluginSettings.ActionType;
            }

            // Destination choices are matched against the stored PopupWindow value for
            // preselection.
            foreach(DestinationAdjustment destination in Enum.GetValues(typeof(DestinationAdjustment)))
            {
                var destinationItem = new SelectListItem();
                model.AvailableDestinationValues.Add(destinationItem);

                destinationItem.Text = await _localizationService.GetLocalizedEnumAsync(destination);
                destinationItem.Value = destination.ToString();
                destinationItem.Selected = destination == pluginSettings.PopupWindow;
            }

            // If the template file cannot be read, the list is empty and the dropdown has no
            // options.
            var popupTemplates = await GetPopupTemplates();
            
            foreach (string template in popupTemplates)
            {
                // Template names serve as both text and value; a stored template that is not in
                // the file leaves no item selected.
                model.PopupTemplateValues.Add(new SelectListItem()
                {
                    Text = template,
                    Value = template,
                    Selected = template == pluginSettings.PopupTemplate
                });
            }

            // Requires the primary store currency to exist, because CurrencyCode is read straight
            // from the lookup result.
            model.PrimaryStoreCurrencyCode = (await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId)).CurrencyCode;

            // Uses the first template found under each system name; if none is found, the id keeps
            // its model default.
            var messageTemplate = (await _messageTemplateService.GetMessageTemplatesByNameAsync(NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionStoreOwnerNotificationMessage)).FirstOrDefault();
            if (messageTemplate != null)
            {
                model.StoreOwnerNotificationMessageTemplateId = messageTemplate.Id;
            }

            messageTemplate = (await _messageTemplateService.GetMessageTemplatesByNameAsync(NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionCouponMessage)).FirstOrDefault();
            if (messageTemplate != null)
            {
                model.CouponMessageTemplateId = messageTemplate.Id;
            }

            // Queued last, so it is shown together with any success notification added by the POST
            // action before it calls this method.
            await ShowAnnounce();

            return View(NewsletterSubscriptionDefaults.ConfigurationViewPath, model);
        }

        /// <summary>
        /// Saves the submitted configuration and then renders the page through the GET action.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure(ConfigureModel model)
        {
            // Invalid input saves nothing and rebuilds the page from stored settings.
            if (!ModelState.IsValid)
            {
                return await Configure();
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            var pluginSettings = await _settingService.LoadSettingAsync<NewsletterSubscriptionSettings>(storeScope);

            // Copies the model onto the loaded settings object; the steps below correct values
            // before anything is written.
            pluginSettings = model.ToSettings(pluginSettings);

            // Negative amounts, percentages and point values are clamped to zero; for example, a
            // DiscountPercentage of -5 is saved as 0.
            if (pluginSettings.DiscountAmount < decimal.Zero)
                pluginSettings.DiscountAmount = decimal.Zero;
            if (pluginSettings.DiscountPercentage < decimal.Zero)
                pluginSettings.DiscountPercentage = decimal.Zero;
            if (pluginSettings.RewardPointsValue < 0)
                pluginSettings.RewardPointsValue = 0;

            // A zero or negative timeout becomes 365 * 5 = 1825.
            if (pluginSettings.CookiesTimeout <= 0)
                pluginSettings.CookiesTimeout = 365 * 5;

            // A negative WelcomeMessageTiming is raised to 0.
            if (pluginSettings.WelcomeMessageTiming < 0)
                pluginSettings.WelcomeMessageTiming = 0;

            #region Validation

            // Trims the serial number and cookie name; an empty cookie name falls back to the
            // default, and "  promo " is stored as "promo".
            pluginSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
            pluginSettings.CookieName = string.IsNullOrEmpty(model.CookieName) ? NewsletterSubscriptionDefaults.NewsletterCookieName : model.CookieName.Trim();
            // These strings are the enum member names set as dropdown values in the GET action. An
            // empty string keeps the value set by ToSettings, while a name that matches no member
            // makes Enum.Parse throw before anything is saved.
            if (!string.IsNullOrEmpty(model.PopupWindow))
                pluginSettings.PopupWindow = (DestinationAdjustment)Enum.Parse(typeof(DestinationAdjustment), model.PopupWindow);
            if (!string.IsNullOrEmpty(model.BonusType))
                pluginSettings.BonusType = (BonusTypeAdjustment)Enum.Parse(typeof(BonusTypeAdjustment), model.BonusType);
            if (!string.IsNullOrEmpty(model.ActionType))
                pluginSettings.ActionType = (ActionTypeAdjustment)Enum.Parse(typeof(ActionTypeAdjustment), model.ActionType);
            // An empty template falls back to the default template name; any other value is
            // trimmed.
            pluginSettings.PopupTemplate = string.IsNullOrEmpty(model.PopupTemplate) ? NewsletterSubscriptionDefaults.PopupTemplateName : model.PopupTemplate.Trim();

            #endregion Validation

            // Both values are saved for store 0, so they are shared by all stores whatever scope
            // is active.
            await _settingService.SaveSettingAsync(pluginSettings, x => x.showDebugInfo, 0);
            await _settingService.SaveSettingAsync(pluginSettings, x => x.SerialNumber, 0);

            // For each remaining setting, the value is stored for storeScope when the scope is 0
            // or the override flag is set; otherwise the store-specific value is removed so the
            // store inherits the shared one. The trailing false skips clearing the cache on each
            // call.
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);

            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.EnablePopupWindow, model.EnablePopupWindow_OverrideForStore, storeScope, false);

            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.PopupWindow, model.PopupWindow_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.PopupTitle, model.PopupTitle_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.PopupMessage, model.PopupMessage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.WelcomeMessage, model.WelcomeMessage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.PopupTiming, model.PopupTiming_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.PopupTemplate, model.PopupTemplate_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.RewardPointsValue, model.RewardPointsValue_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.RewardPointsValue, model.RewardPointsValue_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.DiscountPercentage, model.DiscountPercentage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.DiscountAmount, model.DiscountAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.CouponExpiryTime, model.CouponExpiryTime_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.CouponPrefix, model.CouponPrefix_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.CouponSufix, model.CouponSufix_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.BonusType, model.BonusType_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.ActionType, model.ActionType_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.CookiesTimeout, model.CookiesTimeout_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.CookieName, model.CookieName_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.WelcomeMessageTiming, model.WelcomeMessageTiming_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.PopupWindowManuallyClosed, model.PopupWindowManuallyClosed_OverrideForStore, storeScope, false);

            // Clears the setting cache once, after all saves made with clearCache false, and also
            // removes the cached dictionary of all settings.
            await _settingService.ClearCacheAsync();
            await _cacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

            // Localized texts are saved per language with no store id, matching the GET action,
            // which reads them back for store 0.
            foreach (var locale in model.Locales)
            {
                await _localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.PopupTitle, locale.LanguageId, locale.PopupTitle);
                await _localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.PopupMessage, locale.LanguageId, locale.PopupMessage);
                await _localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.WelcomeMessage, locale.LanguageId, locale.WelcomeMessage);
            }

            // Removes cached entries whose keys start with this prefix, so they are built again on
            // next use.
            await _cacheManager.RemoveByPrefixAsync("NewsletterSubscriptionRecordModel");

            // Called only after the serial number has been stored above.
            await _testDataPlugin.RefreshRegisterAsync();

            var message = await _localizationService.GetResourceAsync("Admin.Plugins.Saved");
            ShowNotifySuccess(message);

            // Renders the page directly instead of redirecting, so the success notice appears in
            // this response along with the reloaded settings.
            return await Configure();
        }

        /// <summary>
        /// Clears the log file and redirects to Configure, passing the Message text as a route
        /// value.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public IActionResult ClearLogFile()
        {
            _zendatraLogger.ClearLogFile();

            return RedirectToAction("Configure", "NewsletterSubscriptionSettings", new { Message = "Log file was successfully erased!" });
        }

        /// <summary>
        /// Streams the log file as a download named after the file part of its path.
        /// </summary>
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> GetLogFile()
        {
            // A null result means no log file could be read, and the action redirects to Configure
            // instead of sending a download.
            byte[] file = await _zendatraLogger.ReadAllBytesAsync();
            if (file != null)
            {
                string pathToFile = _zendatraLogger.GetLogFilePath();
                return File(file, MimeTypes.ApplicationXDownload, Path.GetFileName(pathToFile));
            }
            else
            {
                return RedirectToAction("Configure", "NewsletterSubscriptionSettings", new { Message = "Log file not found!" });
            }
        }

        /// <summary>
        /// Deletes coupon discounts on order subtotals whose names start with the plugin's coupon
        /// prefix, compared without regard to case. A coupon is removed when its end date is more
        /// than OldCouponDays in the past. An N-times-only coupon is also removed when it has usage
        /// history and the usage records checked point to no order created within that period.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> DeleteOldCoupons()
        {   
            // The discount service is resolved from the engine container instead of being
            // injected.
            IDiscountService discountService = EngineContext.Current.Resolve<IDiscountService>();
            // Where runs in memory over the returned list, so Count() below and the foreach each
            // apply the name filter again.
            var coupons = (await discountService.GetAllDiscountsAsync(DiscountType.AssignedToOrderSubTotal, null, null, true, null, null, true)).Where(d => d.Name.StartsWith(NewsletterSubscriptionDefaults.CouponPrefix, StringComparison.InvariantCultureIgnoreCase));
            
            if(_showDebugInfo)
                await SendDebugInfo($"Coupons count: {coupons.Count()}");
            
            foreach (var coupon in coupons)
            {
                // For example, a coupon that ended 60 days ago is deleted, since its end date is
                // earlier than now minus 30 days; a coupon with no end date never takes this
                // branch.
                if (coupon.EndDateUtc.HasValue && coupon.EndDateUtc < DateTime.UtcNow.AddDays(-OldCouponDays))
                {
                    if (_showDebugInfo)
                        await SendDebugInfo($"Coupon #{coupon.Id} deleting now.");

                    await discountService.DeleteDiscountAsync(coupon);
                    // Skips the usage check for a coupon that has just been deleted.
                    continue;
                }
                
                // Coupons with other limitation types are kept unless the end-date rule above has
                // already removed them.
                if(coupon.DiscountLimitation == DiscountLimitationType.NTimesOnly)
                {
                    // Asks for page 0 with page size 1, so TotalCount counts all usages while the
                    // loop below walks only the records on that page.
                    var discountUsageHistories = await discountService.GetAllDiscountUsageHistoryAsync(coupon.Id, null, null, false, 0, 1);
                    if (discountUsageHistories.TotalCount > 0)
                    {
                        bool canDelete = true;

                        foreach(var discount in discountUsageHistories)
                        {
                            var order = await _orderService.GetOrderByIdAsync(discount.OrderId);
                            // An order that cannot be found does not block deletion; only an
                            // existing order created within the last 30 days keeps the coupon, for
                            // example an order placed 10 days ago.
                            if(order != null && order.CreatedOnUtc > DateTime.UtcNow.AddDays(-OldCouponDays))
                            {
                                canDelete = false;
                                break;
                            }
                        }

                        // Reached only when TotalCount is positive, so a coupon that was never
                        // used is kept.
                        if(canDelete)
                        {
                            await discountService.DeleteDiscountAsync(coupon);
                        }
                    }
                }
            }

            // Redirects to Configure whether or not any coupon was deleted.
            return RedirectToAction("Configure", "NewsletterSubscriptionSettings", new { Message = "Old coupons were successfully erased!" });
        }

        /// <summary>
        /// Asks TestDataPlugin to renew the trial. On failure its debug text goes to the log when
        /// debugging is on, and each error it reports becomes an error notification; on success a
        /// success notice is queued.
        /// </summary>
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> ExtendTrial()
        {
            if (!await _testDataPlugin.RenewTrialPeriodAsync())
            {
                await SendDebugInfo(_testDataPlugin.GetDebug());

                // A failed renewal that reports no errors adds no notification.
                if (_testDataPlugin.HasErrors())
                {
                    foreach (string error in _testDataPlugin.GetErrors())
                    {
                        ShowNotifyError(error);
                    }
                }
            }
            else
                ShowNotifySuccess("Trial period has been extended!");

            // Always redirects to Configure, where the queued notifications are displayed.
            return RedirectToAction("Configure", "NewsletterSubscriptionSettings");
        }

        #endregion Actions
    }
}
