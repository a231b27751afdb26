/*
 * Sends the email for a newsletter subscription change: the coupon message on subscribe and the
 * unsubscribe message otherwise. The extension method resolves its services from the engine
 * container, looks up the store and an active template, picks a language and an email account,
 * gathers tokens including the discount, and hands everything to SendNotificationAsync. It returns
 * without sending when the store or an active template is missing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using System.Linq;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Services
{
    /// <summary>
    /// Represents workflow message service extensions
    /// </summary>
    public static class WorkflowMessageServiceExtensions
    {
        /// <summary>
        /// Extends IWorkflowMessageService so callers pass only the subscription, the discount and
        /// the direction; a static class cannot take injected dependencies, so each service is
        /// resolved from EngineContext on every call.
        /// </summary>
        public static async Task SendNewsLetterSubscriptionDiscountCodeAsync(this IWorkflowMessageService workflowMessageService,
            NewsLetterSubscription subscription, Discount discount, bool subscribe)
        {
            var messageTokenProvider = EngineContext.Current.Resolve<IMessageTokenProvider>();
            var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            var emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
            var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
            var storeService = EngineContext.Current.Resolve<IStoreService>();
            var customerService = EngineContext.Current.Resolve<ICustomerService>();
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var workContext = EngineContext.Current.Resolve<IWorkContext>();

            var store = await storeService.GetStoreByIdAsync(subscription.StoreId);
            if (store is null)
                return;

            // The two template names come from different constant classes; only the first template
            // with that name for the subscription's store is used.
            var messageTemplateName = subscribe ? NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionCouponMessage : MessageTemplatesNewsletterSubscription.UnsubscribeMessage;
            var messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(messageTemplateName, subscription.StoreId)).FirstOrDefault();
            if (messageTemplate is null || !messageTemplate.IsActive)
                return;

            //email account
            var languageId = store.DefaultLanguageId;
            // A matching customer's own language wins, falling back to the store default when it
            // is unset, so with store default 1 and LanguageId null the result is 1. With no
            // match, the current work-context customer and working language are used instead.
            var customer = await customerService.GetCustomerByEmailAsync(subscription.Email);
            if (customer is not null)
                languageId = customer.LanguageId ?? store.DefaultLanguageId;
            else
            {
                customer = await workContext.GetCurrentCustomerAsync();
                languageId = (await workContext.GetWorkingLanguageAsync()).Id;
            }


            // The template's localized account id is tried first, then the configured default
            // account, then the first account in the list; emailAccount is still null if no
            // account exists.
            var emailAccountId = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.EmailAccountId, languageId);
            var emailAccount = await emailAccountService.GetEmailAccountByIdAsync(emailAccountId)
                               ?? await emailAccountService.GetEmailAccountByIdAsync(emailAccountSettings.DefaultEmailAccountId)
                               ?? (await emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

            //tokens
            var tokens = new List<Token>();
            await messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount, languageId);
            await messageTokenProvider.AddNewsLetterSubscriptionTokensAsync(tokens, subscription);

            // The customer here may be the current visitor rather than the subscriber, so customer
            // tokens then describe the session's customer.
            if (customer is not null)
                await messageTokenProvider.AddCustomerTokensAsync(tokens, customer);

            await messageTokenProvider.AddNewsletterSubscriptionTokensAsync(tokens, subscription, discount);


            var toEmail = subscription.Email;
            var toName = string.Empty;

            // Only registered customers get a display name; everyone else gets an empty name, and
            // the message always goes to the subscription's email address.
            if (customer != null && await customerService.IsRegisteredAsync(customer))
            {
                toName = await customerService.GetCustomerFullNameAsync(customer);
            }

            await workflowMessageService.SendNotificationAsync(messageTemplate, emailAccount,
                languageId, tokens, toEmail, toName);
        }
    }
}
