/*
 * Renders a newsletter subscription popup widget only when a chain of checks passes, returning
 * empty content at the first one that fails. The plugin and popup must be enabled, and the current
 * route must be Home/Index if the popup is limited to the home page. No suppression cookie may be
 * present, and reward-point bonuses are shown only to registered customers. The license status
 * call must succeed without an expired status, and a registered customer must not already hold an
 * active subscription of a ticked-by-default type. When every check passes, it builds the model
 * from localized settings and resources, adds bonus text through SetModelAsync, may write the
 * suppression cookie, and renders the configured template.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Helpers;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Logger;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework.Components;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Components
{
    /// <summary>
    /// Represents a view component
    /// </summary>
    [ViewComponent(Name = "NewsletterSubscription")]
    public class NewsletterSubscriptionViewComponent : NopViewComponent
    {
        private readonly INewsLetterSubscriptionService _newsLetterSubscriptionService;
        private readonly INewsLetterSubscriptionTypeService _newsLetterSubscriptionTypeService;
        private readonly ICustomerService _customerService;
        private readonly ICurrencyService _currencyService;
        private readonly ILocalizationService _localizationService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly NewsletterSubscriptionSettings _pluginSettings;
        private readonly TestDataPlugin _testPlugin;
        /// <summary>
        /// Copied from settings once in the constructor, so LogDebugAsync uses the value read at
        /// construction for the whole lifetime of this component.
        /// </summary>
        private readonly bool _showDebugInfo;
        private readonly ZENDATRALogger _zendatraLogger;

        public NewsletterSubscriptionViewComponent(
            INewsLetterSubscriptionService newsLetterSubscriptionService,
            INewsLetterSubscriptionTypeService newsLetterSubscriptionTypeService,
            ICustomerService customerService,
            ICurrencyService currencyService,
            ILocalizationService localizationService,
            IPriceFormatter priceFormatter,
            IStoreContext storeContext,
            IWorkContext workContext,
            IHttpContextAccessor httpContextAccessor,
            NewsletterSubscriptionSettings pluginSettings,
            TestDataPlugin testPlugin,
            ZENDATRALogger zendatraLogger)
        {
            _newsLetterSubscriptionService = newsLetterSubscriptionService;
            _newsLetterSubscriptionTypeService = newsLetterSubscriptionTypeService;
            _customerService = customerService;
            _currencyService = currencyService;
            _localizationService = localizationService;
            _priceFormatter = priceFormatter;
            _storeContext = storeContext;
            _workContext = workContext;
            _httpContextAccessor = httpContextAccessor;
            _pluginSettings = pluginSettings;
            _testPlugin = testPlugin;
            _showDebugInfo = _pluginSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
        }

        /// <summary>
        /// Writes to the logger only when debug output is enabled, so by default the license
        /// failures reported through it leave no trace.
        /// </summary>
        private async Task LogDebugAsync(string message)
        {
            if (_showDebugInfo)
                await _zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// Writes the cookie that makes later InvokeAsync calls stop at the cookie check. HttpOnly
        /// keeps it out of client script. A CookiesTimeout of zero or less gives a five-year
        /// expiry, while a value such as 30 expires it 30 days from now.
        /// </summary>
        private void SetNoShowPopup()
        {
            var cookieOptions = new CookieOptions();
            cookieOptions.HttpOnly = true;
            if (_pluginSettings.CookiesTimeout <= 0)
                cookieOptions.Expires = DateTime.Now.AddYears(5);
            else
                cookieOptions.Expires = DateTime.Now.AddDays(_pluginSettings.CookiesTimeout);

            var ctx = _httpContextAccessor.HttpContext;
            // Removes any existing value under the cookie name before appending the new one with
            // the fresh expiry.
            ctx.Response.Cookies.Delete(_pluginSettings.CookieName);
            ctx.Response.Cookies.Append(_pluginSettings.CookieName, "1", cookieOptions);
        }

        /// <summary>
        /// Prefixes the key, so "PrivacyNote" is looked up as "Plugins.Misc.PrivacyNote" in the
        /// given language, falling back to defaultValue.
        /// </summary>
        private async Task<string> GetResourceAsync(string name, int languageId, string defaultValue)
        {
            return await _localizationService.GetResourceAsync("Plugins.Misc." + name, languageId,
                defaultValue: defaultValue);
        }

        /// <summary>
        /// Fills BonusValue and BonusCaption for the configured bonus type. If the matching setting
        /// is zero or negative, or the type has no case here, both stay unset.
        /// </summary>
        private async Task SetModelAsync(NewsletterSubscriptionModel model, int languageId)
        {
            switch (_pluginSettings.BonusType)
            {
                case BonusTypeAdjustment.Amount:
                    if (_pluginSettings.DiscountAmount > decimal.Zero)
                    {
                        // The discount is held in the primary store currency and is converted to
                        // the visitor's working currency before it is formatted as a price.
                        decimal discountAmountExchange = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(
                            _pluginSettings.DiscountAmount,
                            await _workContext.GetWorkingCurrencyAsync());

                        model.BonusValue = await _priceFormatter.FormatPriceAsync(discountAmountExchange);
                        model.BonusCaption = await GetResourceAsync("BonusCaption", languageId, "Thank you for subscribing! Here is your coupon code:");
                    }
                    break;
                case BonusTypeAdjustment.Percent:
                    if (_pluginSettings.DiscountPercentage > decimal.Zero)
                    {
                        // The "0.####" format drops trailing zeros and keeps up to four decimals,
                        // so 10.50 shows as "10.5%" and 15 shows as "15%".
                        model.BonusValue = _pluginSettings.DiscountPercentage.ToString("0.####") + "%";
                        model.BonusCaption = await GetResourceAsync("BonusCaption", languageId, "Thank you for subscribing! Here is your coupon code:");
                    }
                    break;
                case BonusTypeAdjustment.RewardPoints:
                    if (_pluginSettings.RewardPointsValue > 0)
                    {
                        model.BonusValue = _pluginSettings.RewardPointsValue.ToString();
                        model.BonusCaption = await GetResourceAsync("RewardPointsCaption", languageId, "Thank you for subscribing! You earned");
                    }
                    break;
            }
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (!_pluginSettings.Enabled)
                return Content("");

            if (!_pluginSettings.EnablePopupWindow)
                return Content("");

            // With the home-page restriction, both route values must be present and be exactly
            // "Home" and "Index"; any other page renders nothing.
            if (_pluginSettings.PopupWindow == DestinationAdjustment.HomePage)
            {
                string controller = "", action = "";
                // A route value that is not a string makes the cast throw, and the catch treats
                // that the same as a missing value.
                try
                {
                    controller = (string)RouteData.Values["controller"];
                    action = (string)RouteData.Values["action"];
                }
                catch
                {
                    controller = "";
                    action = "";
                }
                if (string.IsNullOrEmpty(controller) || string.IsNullOrEmpty(action))
                    return Content("");
                if (controller != "Home" || action != "Index")
                    return Content("");
            }

            // An empty or blank cookie name falls back to "fnsplugin". The assignment writes into
            // the settings object, so the cookie read below, the model and SetNoShowPopup all use
            // the same name.
            if (string.IsNullOrWhiteSpace(_pluginSettings.CookieName))
                _pluginSettings.CookieName = "fnsplugin";

            // Any non-empty value under the cookie name hides the popup, not only the "1" that
            // SetNoShowPopup writes.
            if (!string.IsNullOrEmpty(_httpContextAccessor.HttpContext.Request.Cookies[_pluginSettings.CookieName]))
                return Content("");

            var customer = await _workContext.GetCurrentCustomerAsync();
            var registered = await _customerService.IsRegisteredAsync(customer);

            // Guests see no popup when the bonus is reward points, so reward points are offered
            // only to registered customers.
            if (_pluginSettings.BonusType == BonusTypeAdjustment.RewardPoints && !registered)
                return Content("");

            // An exception from the status call, or an Expired or TrialExpired status, hides the
            // popup. The debug log records the error message or the status.
            LicenseStatus licenseStatus;
            try
            {
                licenseStatus = await _testPlugin.GetLicenseStatusAsync();
            }
            catch (Exception ex)
            {
                await LogDebugAsync($"NewsletterSubscription LicenseCheck Error: {ex.Message}");
                return Content("");
            }

            if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
            {
                await LogDebugAsync($"NewsletterSubscription LicenseCheck Status: {licenseStatus}");
                return Content("");
            }

            var language = await _workContext.GetWorkingLanguageAsync();
            var store = await _storeContext.GetCurrentStoreAsync();
            // Only subscription types ticked by default are kept, and only subscriptions of these
            // types suppress the popup below.
            var newsLetterSubscriptionTypes = (await _newsLetterSubscriptionTypeService.GetAllNewsLetterSubscriptionTypesAsync(store.Id))
                .Where(type => type.TickedByDefault).ToList();

            if (registered && !string.IsNullOrWhiteSpace(customer.Email))
            {
                // A single active subscription of a ticked-by-default type is enough. The cookie
                // is then set so that later requests stop at the cheaper cookie check, and nothing
                // renders.
                foreach (var subscription in await _newsLetterSubscriptionService.GetNewsLetterSubscriptionsByEmailAsync(customer.Email, store.Id))
                    if (subscription.Active && newsLetterSubscriptionTypes.Any(s => s.Id == subscription.TypeId))
                    {
                        SetNoShowPopup();
                        return Content("");
                    }
            }

            // IsRegisted is true only for the Registered status, so any other status that is not
            // expired still renders the popup, with this flag false.
            var model = new NewsletterSubscriptionModel
            {
                PopupTitle = await _localizationService.GetLocalizedSettingAsync(_pluginSettings,
                    setting => setting.PopupTitle, language.Id, store.Id, true, true),
                PopupMessage = await _localizationService.GetLocalizedSettingAsync(_pluginSettings,
                    setting => setting.PopupMessage, language.Id, store.Id, true, true),
                WelcomeMessage = await _localizationService.GetLocalizedSettingAsync(_pluginSettings,
                    setting => setting.WelcomeMessage, language.Id, store.Id, true, true),
                PopupTiming = _pluginSettings.PopupTiming,
                WelcomeMessageTiming = _pluginSettings.WelcomeMessageTiming,
                CookieName = _pluginSettings.CookieName,
                CookiesTimeout = _pluginSettings.CookiesTimeout,
                PopupWindowManuallyClosed = _pluginSettings.PopupWindowManuallyClosed,
                IsRegisted = licenseStatus == LicenseStatus.Registered,
                PrivacyNote = await GetResourceAsync("PrivacyNote", language.Id, ""),
                CloseText = await GetResourceAsync("PopupClose", language.Id, "PopupClose"),
                ErrorText = await GetResourceAsync("FormError", language.Id, "Please provide valid email address")
            };

            await SetModelAsync(model, language.Id);

            // Registered customers get their email address pre-filled, while the field stays empty
            // for guests.
            if (registered)
                model.NewsletterEmail = customer.Email;

            // When PopupWindowManuallyClosed is false, the cookie is written on this first render,
            // so the popup appears once per cookie lifetime. When it is true, this method does not
            // write the cookie.
            if (!_pluginSettings.PopupWindowManuallyClosed)
                SetNoShowPopup();

            // The template name from settings becomes the last segment of the path, and the helper
            // resolves that path for View.
            string viewPath = await ResolveViewPathHelper
                .GetViewPathAsync($"NewsletterSubscription/Templates/{_pluginSettings.PopupTemplate}");

            return View(viewPath, model);
        }
    }
}
