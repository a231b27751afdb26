// Stand-in for the store's domain model (Nop.Core.Domain.*): the entities and settings that the plugin uses.
using Nop.Core;
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int? LanguageId { get; set; }
    }

    public class RewardPointsSettings : ISettings
    {
        public bool Enabled { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Currency : BaseEntity
    {
        public string CurrencyCode { get; set; }
        public decimal Rate { get; set; }
        public string DisplayLocale { get; set; }
    }

    public class CurrencySettings : ISettings
    {
        public int PrimaryStoreCurrencyId { get; set; }
    }
}

namespace Nop.Core.Domain.Discounts
{
    /// <summary>
    /// Each of these enums has only the one member used here, with the value nopCommerce gives it;
    /// the real enums define more members.
    /// </summary>
    public enum DiscountType
    {
        AssignedToOrderSubTotal = 20
    }

    public enum DiscountLimitationType
    {
        NTimesOnly = 15
    }

    public class Discount : BaseEntity
    {
        public string Name { get; set; }
        public DiscountType DiscountType { get; set; }
        public bool IsActive { get; set; }
        public bool UsePercentage { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountAmount { get; set; }
        public DateTime? StartDateUtc { get; set; }
        public DateTime? EndDateUtc { get; set; }
        public bool RequiresCouponCode { get; set; }
        public string CouponCode { get; set; }
        public DiscountLimitationType DiscountLimitation { get; set; }
        public int LimitationTimes { get; set; }
    }

    public class DiscountUsageHistory : BaseEntity
    {
        public int DiscountId { get; set; }
        public int OrderId { get; set; }
    }
}

namespace Nop.Core.Domain.Gdpr
{
    public enum GdprRequestType
    {
        ConsentAgree = 1
    }

    public class GdprSettings : ISettings
    {
        public bool GdprEnabled { get; set; }
        public bool LogNewsletterConsent { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }
    }

    public class EmailAccountSettings : ISettings
    {
        public int DefaultEmailAccountId { get; set; }
    }

    public class MessageTemplate : BaseEntity
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsActive { get; set; }
        public int EmailAccountId { get; set; }
    }

    public class NewsLetterSubscriptionType : BaseEntity
    {
        public bool TickedByDefault { get; set; }
    }

    public class NewsLetterSubscription : BaseEntity
    {
        public Guid NewsLetterSubscriptionGuid { get; set; }
        public string Email { get; set; }
        public bool Active { get; set; }
        public int StoreId { get; set; }
        public int LanguageId { get; set; }
        public int TypeId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class EmailSubscribedEvent(NewsLetterSubscription subscription)
    {
        public NewsLetterSubscription Subscription { get; } = subscription;
    }

    public class EmailUnsubscribedEvent(NewsLetterSubscription subscription)
    {
        public NewsLetterSubscription Subscription { get; } = subscription;
    }

    public class AdditionalTokensAddedEvent
    {
        public List<string> AdditionalTokens { get; } = new();

        public void AddTokens(params string[] additionalTokens) => AdditionalTokens.AddRange(additionalTokens);
    }

    /// <summary>
    /// Unlike nopCommerce's Token, this class has no flag to keep a value from being HTML-encoded;
    /// in this stub, token values are never encoded in messages anyway.
    /// </summary>
    public class Token(string key, object value)
    {
        public string Key { get; } = key;
        public object Value { get; } = value;
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public int DefaultLanguageId { get; set; }
    }
}
