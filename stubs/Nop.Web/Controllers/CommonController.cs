// The stand-in store's admin warnings page, where plugins add their warnings, and the admin's store scope.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework;

namespace Nop.Web.Controllers;

[Area("Admin")]
public class CommonController(EventPublisher eventPublisher) : Controller
{
    public async Task<IActionResult> Warnings()
    {
        var warnings = new SystemWarningCreatedEvent();
        await eventPublisher.PublishAsync(warnings);
        return View(warnings.SystemWarnings);
    }

    public IActionResult StoreScope(int storeId)
    {
        Response.Cookies.Append(WebWorkContext.StoreScopeCookieName, storeId.ToString());
        return Redirect(Request.Headers.Referer.FirstOrDefault() ?? "/Admin/Plugin/List");
    }
}
