// Stand-in for the store's other services (Nop.Services.*): events, plugins, customers, currencies,
// discounts, orders and reward points, GDPR log, logging, permissions and stores.
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Plugins;

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    //hands each event to every registered consumer of its type
    public class EventPublisher(IServiceProvider serviceProvider)
    {
        /// <summary>
        /// Calls the consumers one after another, so an exception from any of them ends the loop
        /// and reaches the caller. The store's event publisher instead catches and logs a
        /// consumer's exception and goes on with the next one.
        /// </summary>
        public async Task PublishAsync<TEvent>(TEvent eventMessage)
        {
            foreach (var consumer in serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(eventMessage);
        }
    }
}

namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string AssemblyFileName { get; set; }
    }

    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        PluginDescriptor PluginDescriptor { get; set; }
        Task InstallAsync();
        Task UninstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;

        public PluginDescriptor PluginDescriptor { get; set; }

        public virtual Task InstallAsync() => Task.CompletedTask;

        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : IPlugin
    {
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<bool> IsRegisteredAsync(Customer customer);
        Task<Customer> GetCustomerByEmailAsync(string email);
        Task<string> GetCustomerFullNameAsync(Customer customer);
    }

    //the customer table holds the registered customers; a guest is a customer that is not stored
    public class CustomerService(NopDataStore data) : ICustomerService
    {
        /// <summary>
        /// Treats every stored customer as registered. The store's service decides by membership in
        /// the Registered role, so a stored guest counts as registered here but not there.
        /// </summary>
        public Task<bool> IsRegisteredAsync(Customer customer) =>
            Task.FromResult(data.Query<Customer>(c => c.Id == customer.Id).Any());

        /// <summary>
        /// A null email matches a stored customer whose email is null. The store's service returns
        /// null for a null or blank email.
        /// </summary>
        public Task<Customer> GetCustomerByEmailAsync(string email) =>
            Task.FromResult(data.Query<Customer>(c => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase)).FirstOrDefault());

        public Task<string> GetCustomerFullNameAsync(Customer customer) =>
            Task.FromResult($"{customer.FirstName} {customer.LastName}".Trim());
    }
}

namespace Nop.Services.Catalog
{
    public interface IPriceFormatter
    {
        Task<string> FormatPriceAsync(decimal price);
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
        Task<Currency> GetCurrencyByIdAsync(int currencyId);
    }

    //rates are against the primary store currency, whose rate is 1
    public class CurrencyService(NopDataStore data, IWorkContext workContext) : ICurrencyService, Catalog.IPriceFormatter
    {
        public Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency) =>
            Task.FromResult(amount * targetCurrency.Rate);

        public Task<Currency> GetCurrencyByIdAsync(int currencyId) =>
            Task.FromResult(data.Query<Currency>(c => c.Id == currencyId).FirstOrDefault());

        public async Task<string> FormatPriceAsync(decimal price) =>
            price.ToString("C", new CultureInfo((await workContext.GetWorkingCurrencyAsync()).DisplayLocale));
    }
}

namespace Nop.Services.Discounts
{
    public interface IDiscountService
    {
        Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null, string couponCode = null, string discountName = null,
            bool showHidden = false, DateTime? startDateUtc = null, DateTime? endDateUtc = null, bool? isActive = true, int storeId = 0);
        Task InsertDiscountAsync(Discount discount);
        Task UpdateDiscountAsync(Discount discount);
        Task DeleteDiscountAsync(Discount discount);
        Task<IPagedList<DiscountUsageHistory>> GetAllDiscountUsageHistoryAsync(int? discountId = null, int? customerId = null, int? orderId = null,
            bool includeCancelledOrders = true, int pageIndex = 0, int pageSize = int.MaxValue);
    }

    //discounts are not mapped to stores, and usage is not kept per customer or order status here
    public class DiscountService(NopDataStore data) : IDiscountService
    {
        public Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null, string couponCode = null, string discountName = null,
            bool showHidden = false, DateTime? startDateUtc = null, DateTime? endDateUtc = null, bool? isActive = true, int storeId = 0)
        {
            var now = DateTime.UtcNow;
            return Task.FromResult<IList<Discount>>(data.Query<Discount>(d =>
                (discountType == null || d.DiscountType == discountType) &&
                (string.IsNullOrEmpty(couponCode) || d.CouponCode == couponCode) &&
                (string.IsNullOrEmpty(discountName) || d.Name.Contains(discountName, StringComparison.OrdinalIgnoreCase)) &&
                //hidden: not started yet or already ended
                (showHidden || ((d.StartDateUtc == null || d.StartDateUtc <= now) && (d.EndDateUtc == null || d.EndDateUtc >= now))) &&
                (startDateUtc == null || d.StartDateUtc >= startDateUtc) &&
                (endDateUtc == null || d.EndDateUtc <= endDateUtc) &&
                (isActive == null || d.IsActive == isActive)));
        }

        public Task InsertDiscountAsync(Discount discount)
        {
            data.Insert(discount);
            return Task.CompletedTask;
        }

        public Task UpdateDiscountAsync(Discount discount)
        {
            data.Update(discount);
            return Task.CompletedTask;
        }

        public Task DeleteDiscountAsync(Discount discount)
        {
            data.Delete<Discount>(d => d.Id == discount.Id);
            return Task.CompletedTask;
        }

        public Task<IPagedList<DiscountUsageHistory>> GetAllDiscountUsageHistoryAsync(int? discountId = null, int? customerId = null, int? orderId = null,
            bool includeCancelledOrders = true, int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<DiscountUsageHistory>>(new PagedList<DiscountUsageHistory>(data.Query<DiscountUsageHistory>(h =>
                (discountId == null || h.DiscountId == discountId) && (orderId == null || h.OrderId == orderId)), pageIndex, pageSize));
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
    }

    public interface IRewardPointService
    {
        Task<int> AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "");
    }

    public class OrderService(NopDataStore data) : IOrderService, IRewardPointService
    {
        public Task<Order> GetOrderByIdAsync(int orderId) =>
            Task.FromResult(data.Query<Order>(o => o.Id == orderId).FirstOrDefault());

        public Task<int> AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "")
        {
            var balance = data.Query<RewardPointsHistory>(h => h.CustomerId == customer.Id && h.StoreId == storeId).LastOrDefault()?.PointsBalance ?? 0;
            var entry = new RewardPointsHistory { CustomerId = customer.Id, StoreId = storeId, Points = points, PointsBalance = balance + points, Message = message };
            data.Insert(entry);
            return Task.FromResult(entry.Id);
        }
    }
}

namespace Nop.Services.Gdpr
{
    public interface IGdprService
    {
        Task InsertLogAsync(Customer customer, int consentId, GdprRequestType requestType, string requestDetails);
    }

    public class GdprService(NopDataStore data) : IGdprService
    {
        public Task InsertLogAsync(Customer customer, int consentId, GdprRequestType requestType, string requestDetails)
        {
            data.Insert(new GdprLog { CustomerId = customer.Id, ConsentId = consentId, RequestType = requestType, RequestDetails = requestDetails, CreatedOnUtc = DateTime.UtcNow });
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
    }

    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Writes to standard error and ignores the customer argument. The store's logger saves a
        /// log record tied to that customer instead.
        /// </summary>
        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
        {
            Console.Error.WriteLine($"Error: {message} {exception}");
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermission
    {
        public static class Configuration
        {
            public const string MANAGE_SETTINGS = "Configuration.ManageSettings";
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<Store> GetStoreByIdAsync(int storeId);
    }

    public class StoreService(NopDataStore data) : IStoreService
    {
        public Task<Store> GetStoreByIdAsync(int storeId) =>
            Task.FromResult(data.Query<Store>(s => s.Id == storeId).FirstOrDefault());
    }
}
