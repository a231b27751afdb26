// Stand-in for the store's setting and localization services (Nop.Services.Configuration, Nop.Services.Localization).
using System.Linq.Expressions;
using System.Text.Json;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.");
    }

    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task SetSettingAsync<T>(string key, T value, int storeId = 0);
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0);
        Task ClearCacheAsync();
    }

    //settings are kept per store as "{type}.{property}" keys with JSON values; store 0 is shared by all stores
    public class SettingService(NopDataStore data) : ISettingService
    {
        private static string Key(Type type, string property) => $"{type.Name}.{property}".ToLowerInvariant();

        private static string Key<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            Key(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);

        private Setting Find(string key, int storeId) =>
            data.Query<Setting>(s => s.Name == key && s.StoreId == storeId).FirstOrDefault();

        private void Set(string key, string value, int storeId)
        {
            var setting = Find(key, storeId);
            if (setting == null)
                data.Insert(new Setting { Name = key, Value = value, StoreId = storeId });
            else
            {
                setting.Value = value;
                data.Update(setting);
            }
        }

        public object LoadSetting(Type type, int storeId)
        {
            var settings = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var setting = Find(Key(type, property.Name), storeId) ?? Find(Key(type, property.Name), 0);
                if (setting != null)
                    property.SetValue(settings, JsonSerializer.Deserialize(setting.Value, property.PropertyType));
            }
            return settings;
        }

        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() =>
            Task.FromResult((T)LoadSetting(typeof(T), storeId));

        /// <summary>
        /// Values are serialized as JSON, so a List&lt;string&gt; is saved as a JSON array, whereas
        /// nopCommerce writes invariant strings through type converters and joins list items with
        /// commas.
        /// </summary>
        public Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                Set(Key(typeof(T), property.Name), JsonSerializer.Serialize(property.GetValue(settings), property.PropertyType), storeId);
            return Task.CompletedTask;
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            Set(Key(keySelector), JsonSerializer.Serialize(keySelector.Compile()(settings)), storeId);
            return Task.CompletedTask;
        }

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId, clearCache);
            else
                data.Delete<Setting>(s => s.Name == Key(keySelector) && s.StoreId == storeId);
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            Task.FromResult(Find(Key(keySelector), storeId) != null);

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = Key(typeof(T), "");
            data.Delete<Setting>(s => s.Name.StartsWith(prefix));
            return Task.CompletedTask;
        }

        public Task SetSettingAsync<T>(string key, T value, int storeId = 0)
        {
            Set(key.ToLowerInvariant(), JsonSerializer.Serialize(value), storeId);
            return Task.CompletedTask;
        }

        public Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0)
        {
            var setting = Find(key.ToLowerInvariant(), storeId);
            return Task.FromResult(setting == null ? defaultValue : JsonSerializer.Deserialize<T>(setting.Value));
        }

        //no cache is kept: every load reads the tables
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetResourceAsync(string resourceKey, int languageId, string defaultValue = "");
        Task<LocaleStringResource> GetLocaleStringResourceByNameAsync(string resourceName, int languageId, bool logIfNotFound = true);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct;
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null) where TEntity : BaseEntity;
        Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguagesIsExist = true) where TSettings : ISettings, new();
        Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value) where TSettings : ISettings, new();
    }

    public class LocalizationService(NopDataStore data, IWorkContext workContext) : ILocalizationService, ILanguageService
    {
        /// <summary>
        /// Returns every language and ignores showHidden and storeId, whereas nopCommerce leaves
        /// out unpublished languages unless showHidden is set and filters by store.
        /// </summary>
        public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Language>>(data.Query<Language>());

        public async Task<string> GetResourceAsync(string resourceKey) =>
            await GetResourceAsync(resourceKey, (await workContext.GetWorkingLanguageAsync()).Id);

        //a missing resource shows its default value, else its key
        public async Task<string> GetResourceAsync(string resourceKey, int languageId, string defaultValue = "") =>
            (await GetLocaleStringResourceByNameAsync(resourceKey, languageId))?.ResourceValue
            ?? (string.IsNullOrEmpty(defaultValue) ? resourceKey : defaultValue);

        /// <summary>
        /// logIfNotFound is ignored; nopCommerce writes a warning to its log when the resource is
        /// missing.
        /// </summary>
        public Task<LocaleStringResource> GetLocaleStringResourceByNameAsync(string resourceName, int languageId, bool logIfNotFound = true) =>
            Task.FromResult(data.Query<LocaleStringResource>(r => r.LanguageId == languageId &&
                r.ResourceName.Equals(resourceName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault());

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            await DeleteLocaleResourcesAsync(resources.Keys.ToList(), languageId);
            foreach (var language in data.Query<Language>(l => languageId == null || l.Id == languageId))
                foreach (var resource in resources)
                    data.Insert(new LocaleStringResource { LanguageId = language.Id, ResourceName = resource.Key, ResourceValue = resource.Value });
        }

        public Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null)
        {
            data.Delete<LocaleStringResource>(r => (languageId == null || r.LanguageId == languageId) &&
                resourceNames.Contains(r.ResourceName, StringComparer.OrdinalIgnoreCase));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A missing resource gives the bare enum name, so ConsentAgree stays ConsentAgree, whereas
        /// nopCommerce splits the name into words, giving Consent Agree.
        /// </summary>
        public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct =>
            await GetResourceAsync($"Enums.{typeof(TEnum)}.{enumValue}",
                languageId ?? (await workContext.GetWorkingLanguageAsync()).Id, enumValue.ToString());

        private LocalizedProperty FindLocalized(string group, string key, int entityId, int languageId) =>
            data.Query<LocalizedProperty>(p => p.LocaleKeyGroup == group && p.LocaleKey == key &&
                p.EntityId == entityId && p.LanguageId == languageId).FirstOrDefault();

        /// <summary>
        /// Any stored row wins, even one with an empty value, and there is no check for two
        /// published languages; nopCommerce falls back to the entity's own value when the localized
        /// value is empty.
        /// </summary>
        public async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null) where TEntity : BaseEntity
        {
            var localized = FindLocalized(typeof(TEntity).Name, ((MemberExpression)keySelector.Body).Member.Name, entity.Id,
                languageId ?? (await workContext.GetWorkingLanguageAsync()).Id);
            return localized == null
                ? keySelector.Compile()(entity)
                : (TPropType)Convert.ChangeType(localized.LocaleValue, typeof(TPropType));
        }

        /// <summary>
        /// storeId is not used: the value is found by the settings type name, the property name and
        /// entity 0, whereas nopCommerce localizes the stored setting row for that store and falls
        /// back to the shared one.
        /// </summary>
        public Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguagesIsExist = true) where TSettings : ISettings, new()
        {
            var defaultValue = returnDefaultValue ? keySelector.Compile()(settings) : null;
            if (ensureTwoPublishedLanguagesIsExist && data.Query<Language>().Count < 2)
                return Task.FromResult(defaultValue);

            var value = FindLocalized(typeof(TSettings).Name, ((MemberExpression)keySelector.Body).Member.Name, 0, languageId)?.LocaleValue;
            return Task.FromResult(string.IsNullOrEmpty(value) ? defaultValue : value);
        }

        /// <summary>
        /// Saves even when no setting row exists for the key, unlike nopCommerce, which then does
        /// nothing.
        /// </summary>
        public Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value) where TSettings : ISettings, new()
        {
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            data.Delete<LocalizedProperty>(p => p.LocaleKeyGroup == typeof(TSettings).Name && p.LocaleKey == key && p.LanguageId == languageId);
            if (!string.IsNullOrEmpty(value))
                data.Insert(new LocalizedProperty { LocaleKeyGroup = typeof(TSettings).Name, LocaleKey = key, LanguageId = languageId, LocaleValue = value });
            return Task.CompletedTask;
        }
    }
}
