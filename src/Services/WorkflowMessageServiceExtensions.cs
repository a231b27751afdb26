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
        public static async Task SendNewsLetterSubscriptionDiscountCodeAsync(this IWorkflowMessageService workflowMessageService,
            NewsLetterSubscription subscription, Discount discount, bool subscribe)
        {
            var _messageTokenProvider = EngineContext.Current.Resolve<IMessageTokenProvider>();
            var _messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            var _emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
            var _emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
            var _storeService = EngineContext.Current.Resolve<IStoreService>();
            var _customerService = EngineContext.Current.Resolve<ICustomerService>();
            var _localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var _workContext = EngineContext.Current.Resolve<IWorkContext>();

            var store = await _storeService.GetStoreByIdAsync(subscription.StoreId);
            if (store is null)
                return;

            var messageTemplateName = subscribe ? NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionCouponMessage : MessageTemplatesNewsletterSubscription.UnsubscribeMessage;
            var messageTemplate = (await _messageTemplateService.GetMessageTemplatesByNameAsync(messageTemplateName, subscription.StoreId)).FirstOrDefault();
            if (messageTemplate is null || !messageTemplate.IsActive)
                return;

            //email account
            var languageId = store.DefaultLanguageId;
            var customer = await _customerService.GetCustomerByEmailAsync(subscription.Email);
            if (customer is not null)
                languageId = customer.LanguageId ?? store.DefaultLanguageId;
            else
            {
                customer = await _workContext.GetCurrentCustomerAsync();
                languageId = (await _workContext.GetWorkingLanguageAsync()).Id;
            }


            var emailAccountId = await _localizationService.GetLocalizedAsync(messageTemplate, mt => mt.EmailAccountId, languageId);
            var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(emailAccountId)
                               ?? await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId)
                               ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

            //tokens
            var tokens = new List<Token>();
            await _messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount, languageId);
            await _messageTokenProvider.AddNewsLetterSubscriptionTokensAsync(tokens, subscription);

            if (customer is not null)
                await _messageTokenProvider.AddCustomerTokensAsync(tokens, customer);

            await MessageTokenProviderExtensions.AddNewsletterSubscriptionTokensAsync(_messageTokenProvider, tokens, subscription, discount);


            var toEmail = subscription.Email;
            var toName = string.Empty;

            if (customer != null && await _customerService.IsRegisteredAsync(customer))
            {
                toName = await _customerService.GetCustomerFullNameAsync(customer);
            }

            await workflowMessageService.SendNotificationAsync(messageTemplate, emailAccount,
                languageId, tokens, toEmail, toName);
        }
    }
}
