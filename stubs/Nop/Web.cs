// Stand-in for the store's web framework (Nop.Web.Framework) and the Nop.Web types that the plugin uses:
// work and store context, base controllers and models, attributes, routing, themes, settings mapping, system warnings.
using System.ComponentModel;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Themes;

namespace Nop.Web.Framework
{
    //the visitor is the customer whose id the sign-in cookie holds, else a guest; the admin's store scope is a cookie too
    public class WebWorkContext(IHttpContextAccessor httpContextAccessor, NopDataStore data, ISettingService settingService)
        : IWebHelper, IStoreContext, IWorkContext, IThemeContext
    {
        public const string CustomerCookieName = ".Nop.Customer";
        public const string StoreScopeCookieName = ".Nop.StoreScope";

        private HttpRequest Request => httpContextAccessor.HttpContext.Request;

        public string GetStoreLocation() => $"{Request.Scheme}://{Request.Host}{Request.PathBase}/";

        public string GetThisPageUrl(bool includeQueryString) =>
            $"{Request.Scheme}://{Request.Host}{Request.PathBase}{Request.Path}{(includeQueryString ? Request.QueryString : "")}";

        /// <summary>
        /// Gives the first stored store for every request. The store's context picks the store
        /// whose host matches the request.
        /// </summary>
        public Task<Store> GetCurrentStoreAsync() => Task.FromResult(data.Query<Store>().First());

        public Task<int> GetActiveStoreScopeConfigurationAsync()
        {
            int.TryParse(Request.Cookies[StoreScopeCookieName], out var storeId);
            return Task.FromResult(data.Query<Store>(s => s.Id == storeId).Any() ? storeId : 0);
        }

        public Task<Customer> GetCurrentCustomerAsync()
        {
            int.TryParse(Request.Cookies[CustomerCookieName], out var customerId);
            // A missing or unknown cookie gives a new Customer with id 0. The store's context
            // saves a guest record for such a visitor.
            return Task.FromResult(data.Query<Customer>(c => c.Id == customerId).FirstOrDefault() ?? new Customer());
        }

        public Task<Language> GetWorkingLanguageAsync() => Task.FromResult(data.Query<Language>().First());

        /// <summary>
        /// Always gives the primary store currency and never reads the customer's chosen currency,
        /// which the store's context honours. Single throws when that id matches no currency.
        /// </summary>
        public async Task<Currency> GetWorkingCurrencyAsync()
        {
            var primaryCurrencyId = (await settingService.LoadSettingAsync<CurrencySettings>()).PrimaryStoreCurrencyId;
            return data.Query<Currency>(c => c.Id == primaryCurrencyId).Single();
        }

        /// <summary>
        /// A fixed theme name, where the store's context reads the theme from settings or the
        /// customer's choice.
        /// </summary>
        public Task<string> GetWorkingThemeNameAsync() => Task.FromResult("DefaultClean");
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        protected virtual async Task AddLocalesAsync<TLocalizedModelLocal>(ILanguageService languageService,
            IList<TLocalizedModelLocal> locales, Func<TLocalizedModelLocal, int, Task> configure)
            where TLocalizedModelLocal : ILocalizedLocaleModel, new()
        {
            foreach (var language in await languageService.GetAllLanguagesAsync(true))
            {
                var locale = new TLocalizedModelLocal { LanguageId = language.Id };
                await configure(locale, language.Id);
                locales.Add(locale);
            }
        }
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class PublicWidgetZones
    {
        public static string HeaderHtmlTag => "head_html_tag";
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public interface ISettingsModel
    {
    }

    public interface ILocalizedModel<TLocalizedModel>
    {
    }

    public interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    //permissions belong to the sign-in stand-in: every visitor may manage the stand-in store
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class CheckPermissionAttribute : Attribute
    {
        public CheckPermissionAttribute(string permissionSystemName)
        {
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute
    {
        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(resourceKey).GetAwaiter().GetResult();
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}

namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext
    {
        Task<string> GetWorkingThemeNameAsync();
    }
}

namespace Nop.Web.Infrastructure
{
    public abstract class BaseRouteProvider
    {
        //the stand-in store has no language part in its URLs
        protected string GetLanguageRoutePattern() => string.Empty;
    }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area("Admin")]
    public abstract class BaseAdminController : Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    //maps with the profiles that the store gathered from the plugins
    public static class MappingExtensions
    {
        private static IMapper Mapper => EngineContext.Current.Resolve<IMapper>();

        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : ISettingsModel =>
            Mapper.Map<TModel>(settings);

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings)
            where TSettings : ISettings where TModel : ISettingsModel =>
            Mapper.Map(model, settings);
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        CopyrightRemovalKey = 2
    }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}
