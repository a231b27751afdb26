// Stand-in for the store's database (Nop.Data): in-memory tables, saved to one JSON file on every change.
using System.Text.Json;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;

namespace Nop.Data
{
    public interface IRepository<T> where T : BaseEntity
    {
        Task InsertAsync(IList<T> entities);
    }

    public class Repository<T>(NopDataStore data) : IRepository<T> where T : BaseEntity
    {
        /// <summary>
        /// Rows are stored one at a time, and each write saves the whole file. No inserted-entity
        /// event is published, whereas nopCommerce's repository inserts the list in one database
        /// transaction and publishes an event for each entity by default.
        /// </summary>
        public Task InsertAsync(IList<T> entities)
        {
            foreach (var entity in entities)
                data.Insert(entity);
            return Task.CompletedTask;
        }
    }

    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleValue { get; set; }
    }

    public class QueuedEmail : BaseEntity
    {
        public string From { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class RewardPointsHistory : BaseEntity
    {
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public int Points { get; set; }
        public int PointsBalance { get; set; }
        public string Message { get; set; }
    }

    public class GdprLog : BaseEntity
    {
        public int CustomerId { get; set; }
        public int ConsentId { get; set; }
        public GdprRequestType RequestType { get; set; }
        public string RequestDetails { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class InstalledPlugin : BaseEntity
    {
        public string SystemName { get; set; }
    }

    public class NopDataStore
    {
        private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };
        private readonly object _lock = new();
        private string _path;

        public List<Setting> Settings { get; set; } = new();
        public List<LocaleStringResource> LocaleStringResources { get; set; } = new();
        public List<LocalizedProperty> LocalizedProperties { get; set; } = new();
        public List<Language> Languages { get; set; } = new();
        public List<Store> Stores { get; set; } = new();
        public List<Currency> Currencies { get; set; } = new();
        public List<EmailAccount> EmailAccounts { get; set; } = new();
        public List<Customer> Customers { get; set; } = new();
        public List<NewsLetterSubscriptionType> NewsLetterSubscriptionTypes { get; set; } = new();
        public List<NewsLetterSubscription> NewsLetterSubscriptions { get; set; } = new();
        public List<MessageTemplate> MessageTemplates { get; set; } = new();
        public List<QueuedEmail> QueuedEmails { get; set; } = new();
        public List<Discount> Discounts { get; set; } = new();
        public List<DiscountUsageHistory> DiscountUsageHistory { get; set; } = new();
        public List<Order> Orders { get; set; } = new();
        public List<RewardPointsHistory> RewardPointsHistory { get; set; } = new();
        public List<GdprLog> GdprLog { get; set; } = new();
        public List<InstalledPlugin> InstalledPlugins { get; set; } = new();

        public static NopDataStore Open(string path, Action<NopDataStore> seed)
        {
            var exists = File.Exists(path);
            var data = exists ? JsonSerializer.Deserialize<NopDataStore>(File.ReadAllText(path)) : new NopDataStore();
            data._path = path;
            if (!exists)
            {
                seed(data);
                data.Save();
            }
            return data;
        }

        private List<T> Table<T>() =>
            (List<T>)GetType().GetProperties().Single(p => p.PropertyType == typeof(List<T>)).GetValue(this);

        //rows are copied in and out, as a database does
        private static T Copy<T>(T row) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(row));

        public List<T> Query<T>(Func<T, bool> predicate = null)
        {
            lock (_lock)
                return Table<T>().Where(predicate ?? (_ => true)).Select(Copy).ToList();
        }

        public void Insert<T>(T entity) where T : BaseEntity
        {
            lock (_lock)
            {
                var table = Table<T>();
                entity.Id = table.Count == 0 ? 1 : table.Max(e => e.Id) + 1;
                table.Add(Copy(entity));
                Save();
            }
        }

        public void Update<T>(T entity) where T : BaseEntity
        {
            lock (_lock)
            {
                var table = Table<T>();
                table[table.FindIndex(e => e.Id == entity.Id)] = Copy(entity);
                Save();
            }
        }

        public void Delete<T>(Func<T, bool> predicate)
        {
            lock (_lock)
            {
                Table<T>().RemoveAll(e => predicate(e));
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, JsonSerializer.Serialize(this, Indented));
        }
    }
}
