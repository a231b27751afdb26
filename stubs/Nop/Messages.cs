// Stand-in for the store's newsletter, message and notification services (Nop.Services.Messages).
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Stores;

namespace Nop.Services.Messages
{
    public interface INewsLetterSubscriptionTypeService
    {
        Task<IList<NewsLetterSubscriptionType>> GetAllNewsLetterSubscriptionTypesAsync(int storeId = 0);
    }

    public interface INewsLetterSubscriptionService
    {
        Task<IList<NewsLetterSubscription>> GetNewsLetterSubscriptionsByEmailAsync(string email, int storeId = 0, int typeId = 0, bool? isActive = null);
        Task InsertNewsLetterSubscriptionAsync(NewsLetterSubscription subscription);
        Task UpdateNewsLetterSubscriptionAsync(NewsLetterSubscription subscription);
    }

    public class NewsLetterSubscriptionService(NopDataStore data, EventPublisher eventPublisher) : INewsLetterSubscriptionService, INewsLetterSubscriptionTypeService
    {
        public Task<IList<NewsLetterSubscriptionType>> GetAllNewsLetterSubscriptionTypesAsync(int storeId = 0) =>
            Task.FromResult<IList<NewsLetterSubscriptionType>>(data.Query<NewsLetterSubscriptionType>());

        public Task<IList<NewsLetterSubscription>> GetNewsLetterSubscriptionsByEmailAsync(string email, int storeId = 0, int typeId = 0, bool? isActive = null) =>
            Task.FromResult<IList<NewsLetterSubscription>>(data.Query<NewsLetterSubscription>(s =>
                s.Email.Equals(email?.Trim(), StringComparison.OrdinalIgnoreCase) && (storeId == 0 || s.StoreId == storeId) &&
                (typeId == 0 || s.TypeId == typeId) && (isActive == null || s.Active == isActive)));

        /// <summary>
        /// The address is stored as given, whereas nopCommerce trims it and throws on an address
        /// that is not valid.
        /// </summary>
        public async Task InsertNewsLetterSubscriptionAsync(NewsLetterSubscription subscription)
        {
            data.Insert(subscription);
            if (subscription.Active)
                await eventPublisher.PublishAsync(new EmailSubscribedEvent(subscription));
        }

        public async Task UpdateNewsLetterSubscriptionAsync(NewsLetterSubscription subscription)
        {
            var original = data.Query<NewsLetterSubscription>(s => s.Id == subscription.Id).Single();
            data.Update(subscription);
            if (!original.Active && subscription.Active)
                await eventPublisher.PublishAsync(new EmailSubscribedEvent(subscription));
            if (original.Active && !subscription.Active)
                await eventPublisher.PublishAsync(new EmailUnsubscribedEvent(original));
        }
    }

    public interface IMessageTemplateService
    {
        Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null);
        Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate);
    }

    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
        Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
    }

    public interface IMessageTokenProvider
    {
        Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount, int languageId);
        Task AddNewsLetterSubscriptionTokensAsync(IList<Token> tokens, NewsLetterSubscription subscription);
        Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer);
    }

    public interface IWorkflowMessageService
    {
        Task SendNewsLetterSubscriptionActivationMessageAsync(NewsLetterSubscription subscription);
        Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens, string toEmailAddress, string toName);
    }

    public class MessageService(NopDataStore data, IStoreService storeService, ICustomerService customerService)
        : IMessageTemplateService, IEmailAccountService, IMessageTokenProvider, IWorkflowMessageService
    {
        public const string ActivationMessageTemplateName = "NewsLetterSubscription.ActivationMessage";

        /// <summary>
        /// storeId is ignored, so templates of all stores are returned; nopCommerce filters them by
        /// store mapping.
        /// </summary>
        public Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null) =>
            Task.FromResult<IList<MessageTemplate>>(data.Query<MessageTemplate>(t => t.Name == messageTemplateName));

        public Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate)
        {
            data.Delete<MessageTemplate>(t => t.Id == messageTemplate.Id);
            return Task.CompletedTask;
        }

        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) =>
            Task.FromResult(data.Query<EmailAccount>(a => a.Id == emailAccountId).FirstOrDefault());

        public Task<IList<EmailAccount>> GetAllEmailAccountsAsync() =>
            Task.FromResult<IList<EmailAccount>>(data.Query<EmailAccount>());

        /// <summary>
        /// Adds only three tokens; nopCommerce adds more store tokens, such as the company name,
        /// and also more customer tokens in AddCustomerTokensAsync.
        /// </summary>
        public Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount, int languageId)
        {
            tokens.Add(new Token("Store.Name", store.Name));
            tokens.Add(new Token("Store.URL", store.Url));
            tokens.Add(new Token("Store.Email", emailAccount.Email));
            return Task.CompletedTask;
        }

        public async Task AddNewsLetterSubscriptionTokensAsync(IList<Token> tokens, NewsLetterSubscription subscription)
        {
            var link = $"{(await storeService.GetStoreByIdAsync(subscription.StoreId)).Url}newsletter/subscriptionactivation/{subscription.NewsLetterSubscriptionGuid}/";
            tokens.Add(new Token("NewsLetterSubscription.Email", subscription.Email));
            tokens.Add(new Token("NewsLetterSubscription.ActivationUrl", link + "true"));
            tokens.Add(new Token("NewsLetterSubscription.DeactivationUrl", link + "false"));
        }

        public async Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer)
        {
            tokens.Add(new Token("Customer.Email", customer.Email));
            tokens.Add(new Token("Customer.FullName", await customerService.GetCustomerFullNameAsync(customer)));
        }

        /// <summary>
        /// Unlike nopCommerce, this publishes no event for the tokens, does not localize the
        /// template's subject and body for the subscriber's language, and returns no queued email
        /// ids.
        /// </summary>
        public async Task SendNewsLetterSubscriptionActivationMessageAsync(NewsLetterSubscription subscription)
        {
            var template = (await GetMessageTemplatesByNameAsync(ActivationMessageTemplateName)).FirstOrDefault();
            if (template is not { IsActive: true })
                return;

            var emailAccount = await GetEmailAccountByIdAsync(template.EmailAccountId);
            var tokens = new List<Token>();
            await AddStoreTokensAsync(tokens, await storeService.GetStoreByIdAsync(subscription.StoreId), emailAccount, subscription.LanguageId);
            await AddNewsLetterSubscriptionTokensAsync(tokens, subscription);
            await SendNotificationAsync(template, emailAccount, subscription.LanguageId, tokens, subscription.Email, null);
        }

        //replaces the %Token%s and queues the email, which the console shows as well
        public Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens, string toEmailAddress, string toName)
        {
            // Token values are inserted without HTML encoding, whereas nopCommerce encodes them in
            // the body unless a token is marked never to be encoded.
            string Replace(string text) => tokens.Aggregate(text ?? "", (result, token) => result.Replace($"%{token.Key}%", token.Value?.ToString()));

            var email = new QueuedEmail
            {
                From = emailAccount.Email,
                To = toEmailAddress,
                ToName = toName,
                Subject = Replace(messageTemplate.Subject),
                Body = Replace(messageTemplate.Body),
                CreatedOnUtc = DateTime.UtcNow
            };
            data.Insert(email);
            Console.WriteLine($"Email queued to {email.To}: {email.Subject}{Environment.NewLine}{email.Body}");
            return Task.FromResult(email.Id);
        }
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    //notifications wait in TempData, so that they show after a redirect as well
    public class NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataFactory) : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        private void Add(string type, string message, bool encode)
        {
            var tempData = tempDataFactory.GetTempData(httpContextAccessor.HttpContext);
            var notifications = tempData.Peek(TempDataKey) is string json
                ? JsonSerializer.Deserialize<List<KeyValuePair<string, string>>>(json)
                : new List<KeyValuePair<string, string>>();
            notifications.Add(new(type, encode ? HtmlEncoder.Default.Encode(message) : message));
            tempData[TempDataKey] = JsonSerializer.Serialize(notifications);
        }

        public void SuccessNotification(string message, bool encode = true) => Add("success", message, encode);

        public void ErrorNotification(string message, bool encode = true) => Add("error", message, encode);
    }
}
