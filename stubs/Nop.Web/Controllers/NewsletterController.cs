// The stand-in store's newsletter activation link, which activates or deactivates the subscriptions of its guid.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Messages;

namespace Nop.Web.Controllers;

public class NewsletterController(NopDataStore data, INewsLetterSubscriptionService newsLetterSubscriptionService) : Controller
{
    [HttpGet("newsletter/subscriptionactivation/{token:guid}/{active:bool}")]
    public async Task<IActionResult> SubscriptionActivation(Guid token, bool active)
    {
        var subscriptions = data.Query<NewsLetterSubscription>(s => s.NewsLetterSubscriptionGuid == token);
        if (subscriptions.Count == 0)
            return NotFound();

        foreach (var subscription in subscriptions)
        {
            // A false link sets Active to false here, whereas nopCommerce deletes the
            // subscription.
            subscription.Active = active;
            await newsLetterSubscriptionService.UpdateNewsLetterSubscriptionAsync(subscription);
        }
        return Content(active ? "Your subscription has been activated." : "Your subscription has been deactivated.");
    }
}
