// Stand-in for the store's core library (Nop.Core): helpers, caching, engine context and file provider.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
        string GetThisPageUrl(bool includeQueryString);
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task<Language> GetWorkingLanguageAsync();
        Task<Currency> GetWorkingCurrencyAsync();
    }

    public interface IPagedList<T> : IList<T>
    {
        int TotalCount { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        /// <summary>
        /// Keeps only the total count and the page items, whereas nopCommerce's PagedList also
        /// exposes page index, page size, page count and next or previous flags.
        /// </summary>
        public PagedList(IList<T> source, int pageIndex, int pageSize)
        {
            TotalCount = source.Count;
            AddRange(source.Skip(pageIndex * pageSize).Take(pageSize));
        }

        public int TotalCount { get; }
    }

    public static class CommonHelper
    {
        public static bool IsValidEmail(string email) =>
            !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
    }

    public static class MimeTypes
    {
        public const string ApplicationXDownload = "application/x-download";
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey(string key)
    {
        public string Key { get; } = key;
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<T> acquire);
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
    }

    public class StaticCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _cache = new();

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(string.Format(cacheKey.Key, cacheKeyParameters));

        /// <summary>
        /// Entries never expire here, whereas nopCommerce's cache keys expire after a set cache
        /// time.
        /// </summary>
        public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) =>
            Task.FromResult((T)_cache.GetOrAdd(key.Key, _ => acquire()));

        /// <summary>
        /// Removes every key that starts with the prepared key, whereas nopCommerce's RemoveAsync
        /// removes only that one key.
        /// </summary>
        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            RemoveByPrefixAsync(PrepareKeyForDefaultCache(cacheKey, cacheKeyParameters).Key);

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = string.Format(prefix, prefixParameters);
            foreach (var key in _cache.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                _cache.TryRemove(key, out _);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public class EngineContext
    {
        private readonly IServiceProvider _root;

        private EngineContext(IServiceProvider root) => _root = root;

        public static EngineContext Current { get; private set; }

        public static void Create(IServiceProvider root) => Current = new EngineContext(root);

        //services of the current request, like the store's engine
        public T Resolve<T>() where T : class =>
            (_root.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? _root).GetService<T>();
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
    }

    public class NopFileProvider(string root) : INopFileProvider
    {
        public string MapPath(string path) =>
            Path.Combine(root, path.Replace("~/", "").Replace('\\', '/').TrimStart('/'));

        public bool FileExists(string filePath) => File.Exists(filePath);
    }

    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }
}
