/*
 * Registers one route that maps the plugin's subscribe URL to the Subscribe action of the
 * NewsletterSubscriptionDiscount controller, with the language segment from the base class in
 * front.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription
{
    public class RouteProvider : BaseRouteProvider, IRouteProvider
    {
        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            var pattern = GetLanguageRoutePattern();

            // The slash separates the language segment from the plugin path.
            pattern += "/";


            // The route name must stay unique among the registered routes.
            endpointRouteBuilder.MapControllerRoute("MelveVo.NewsletterSubscription.Subscribe",
                 pattern + "plugins/newslettersubscriptiondiscount/subscribe",
                new { controller = "NewsletterSubscriptionDiscount", action = "Subscribe" });
        }

        /// <summary>
        /// Gets a priority of route provider
        /// </summary>
        public int Priority => -100;
    }
}
