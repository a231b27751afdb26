// The stand-in store's admin message template page: the template and its allowed tokens, to which plugins add theirs.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Events;

namespace Nop.Web.Controllers;

[Area("Admin")]
public class MessageTemplateController(NopDataStore data, EventPublisher eventPublisher) : Controller
{
    //the tokens that the store's own token provider fills
    private static readonly string[] StoreTokens =
    [
        "Store.Name", "Store.URL", "Store.Email", "NewsLetterSubscription.Email", "NewsLetterSubscription.ActivationUrl",
        "NewsLetterSubscription.DeactivationUrl", "Customer.Email", "Customer.FullName"
    ];

    public async Task<IActionResult> Edit(int id)
    {
        var template = data.Query<MessageTemplate>(t => t.Id == id).FirstOrDefault();
        if (template == null)
            return NotFound();

        var tokensEvent = new AdditionalTokensAddedEvent();
        tokensEvent.AddTokens(StoreTokens);
        await eventPublisher.PublishAsync(tokensEvent);
        ViewBag.AllowedTokens = tokensEvent.AdditionalTokens.Select(token => $"%{token}%");
        return View(template);
    }
}
