/*
 * Handles a posted newsletter sign-up: once the plugin is enabled and the email is valid, it
 * subscribes the address to each store subscription type that is ticked by default. Existing rows
 * for the email are reused, and any missing row is inserted under one shared GUID. The plugin's
 * action type decides the outcome. In one mode subscriptions become active at once, with optional
 * GDPR consent logging. In the other they stay inactive and an activation email is sent for the
 * first inactive one. Every outcome is a JSON object with Success and a localized Result message.
 */
using MelveVo.Plugin.Promotion.NewsletterSubscription.Logger;

using Microsoft.AspNetCore.Mvc;

using Nop.Core;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Messages;
using Nop.Services.Gdpr;
using Nop.Services.Localization;
using Nop.Services.Messages;

using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Controllers;

public partial class NewsletterSubscriptionDiscountController : Nop.Web.Controllers.BasePublicController
{
    #region Fields
    private readonly ILocalizationService _localizationService;
    private readonly INewsLetterSubscriptionService _newsLetterSubscriptionService;
    private readonly INewsLetterSubscriptionTypeService _newsLetterSubscriptionTypeService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly NewsletterSubscriptionSettings _pluginSettings;
    private readonly IGdprService _gdprService;
    private readonly GdprSettings _gdprSettings;

    /// <summary>
    /// Read from the plugin settings in the constructor. Both Subscribe and LogDebugAsync check it
    /// before writing to the logger.
    /// </summary>
    private bool showDebugMessage;
    private readonly ZENDATRALogger _zendatraLogger;
    #endregion

    #region Ctor

    public NewsletterSubscriptionDiscountController(INewsLetterSubscriptionService newsLetterSubscriptionService,
        INewsLetterSubscriptionTypeService newsLetterSubscriptionTypeService,
        ILocalizationService localizationService,
        IStoreContext storeContext,
        IWorkContext workContext,
        IWorkflowMessageService workflowMessageService,
        NewsletterSubscriptionSettings pluginSettings
        , IGdprService gdprService
        , GdprSettings gdprSettings
        , ZENDATRALogger zendatraLogger
        )
    {
        _newsLetterSubscriptionService = newsLetterSubscriptionService;
        _newsLetterSubscriptionTypeService = newsLetterSubscriptionTypeService;
        _localizationService = localizationService;
        _storeContext = storeContext;
        _workContext = workContext;
        _workflowMessageService = workflowMessageService;
        _pluginSettings = pluginSettings;

        _gdprService = gdprService;
        _gdprSettings = gdprSettings;

        this.showDebugMessage = _pluginSettings.showDebugInfo;
        this._zendatraLogger = zendatraLogger;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns Success false with a localized message in four cases: the plugin is off, the email
    /// is invalid, no type is ticked by default, or every default type is already active. Otherwise
    /// it returns Success true with an empty Result.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Subscribe(string email)
    {
        if (showDebugMessage)
        {
            await LogDebugAsync(string.Format("Subscribe | email {0} : ", email));
        }
        if (!_pluginSettings.Enabled)
        {
            var message = await _localizationService.GetResourceAsync("Plugins.ZENDATRA.NewsletterSubscription.Disabled");
            return Json(new { Success = false, Result = message });
        }

        if (!Nop.Core.CommonHelper.IsValidEmail(email))
        {
            var message = await _localizationService.GetResourceAsync("Newsletter.Email.Wrong");
            return Json(new { Success = false, Result = message });
        }

        // Trimming happens after validation, so the lookup and any inserted row use the address
        // without surrounding whitespace.
        email = email.Trim(); // take clean email

        var store = await _storeContext.GetCurrentStoreAsync();
        var language = await _workContext.GetWorkingLanguageAsync();

        var allSubsriptionTypes = await _newsLetterSubscriptionTypeService.GetAllNewsLetterSubscriptionTypesAsync(store.Id);

        //get only types which have been ticked by default on the plugin settings page
        var subscriptionTypes = allSubsriptionTypes.Where(type => type.TickedByDefault).ToList();
        // When no type is ticked by default, the user gets the same disabled message as when the
        // plugin is switched off.
        if (!subscriptionTypes.Any())
        {
            //there is no type to subscribe to
            var message = await _localizationService.GetResourceAsync("Plugins.ZENDATRA.NewsletterSubscription.Disabled");
            return Json(new { Success = false, Result = message });
        }

        var currentSubscriptions = await _newsLetterSubscriptionService
            .GetNewsLetterSubscriptionsByEmailAsync(email, store.Id);

        // Reusing the first existing row's GUID keeps every row for this email under one GUID. A
        // new GUID is generated only when the email has no rows in this store.
        var subscriptionGuid = currentSubscriptions.FirstOrDefault()?.NewsLetterSubscriptionGuid ?? Guid.NewGuid();

        // True means subscriptions are activated immediately. False means new rows are stored
        // inactive and the user must confirm through the activation message.
        var createSubscription = _pluginSettings.ActionType == ActionTypeAdjustment.CreateSubscription;

        NewsLetterSubscription existingSubscription;

        // Holds the first default-type row found not active, whether inserted or pre-existing. The
        // activation message is sent for this row.
        NewsLetterSubscription inactiveSubscription = null;

        //subscribe to the store subscription types
        var haveBeenSubscribed = true;

        // Example with createSubscription false: type A has an active row and type B has none. B
        // is inserted inactive, haveBeenSubscribed becomes false, inactiveSubscription is B, and
        // the activation message is sent. An existing inactive row is left unchanged in this mode.
        foreach (var subscriptionType in subscriptionTypes)
        {
            existingSubscription = currentSubscriptions
                .FirstOrDefault(subscription => subscription.TypeId == subscriptionType.Id);

            // The pattern matches both a missing row (null) and an existing inactive row.
            if (existingSubscription is not { Active: true })
            {
                haveBeenSubscribed = false;

                if (existingSubscription == null)
                {
                    existingSubscription = new NewsLetterSubscription
                    {
                        NewsLetterSubscriptionGuid = subscriptionGuid,
                        LanguageId = language.Id,
                        TypeId = subscriptionType.Id,
                        Email = email,
                        Active = createSubscription,
                        StoreId = store.Id,
                        CreatedOnUtc = DateTime.UtcNow
                    };

                    await _newsLetterSubscriptionService.InsertNewsLetterSubscriptionAsync(existingSubscription);
                }
                else if (createSubscription)
                {
                    existingSubscription.Active = true;

                    await _newsLetterSubscriptionService.UpdateNewsLetterSubscriptionAsync(existingSubscription);
                }

                if (inactiveSubscription == null)
                {
                    inactiveSubscription = existingSubscription;
                }
            }
        }

        // Still true only if every default type already had an active row. In that case nothing
        // was written, and the Subscribed message goes back with Success false.
        if (haveBeenSubscribed)
        {
            //already subscribed
            var messageSubscribed = await _localizationService.GetResourceAsync("Plugins.ZENDATRA.NewsletterSubscription.Subscribed");
            return Json(new { Success = false, Result = messageSubscribed });
        }

        if (createSubscription)
        {
            if (_gdprSettings.GdprEnabled && _gdprSettings.LogNewsletterConsent)
            {
                await LogGdprConsent(email);
            }
        }
        else
        {
            // inactiveSubscription is set here, because reaching this branch means at least one
            // loop pass assigned it.
            await _workflowMessageService.SendNewsLetterSubscriptionActivationMessageAsync(inactiveSubscription);
        }

        return Json(new { Success = true, Result = "" });
    }

    /// <summary>
    /// Writes a ConsentAgree GDPR log entry for the current customer, using the localized
    /// newsletter consent text.
    /// </summary>
    private async Task LogGdprConsent(string customerInfo)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        await _gdprService.InsertLogAsync(customer,
            0,
            GdprRequestType.ConsentAgree,
            await _localizationService.GetResourceAsync("Gdpr.Consent.Newsletter"));
    }

    #endregion

    /// <summary>
    /// Forwards the message to the injected logger only when showDebugMessage is set.
    /// </summary>
    private async Task LogDebugAsync(string message)
    {
        if (showDebugMessage)
        {
            await _zendatraLogger.LogMessageAsync(message);
        }
        return;
    }

}
