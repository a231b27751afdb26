// The stand-in store's admin plugin list: Install, Uninstall and the Configure link.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Controllers;

[Area("Admin")]
public class PluginController(PluginManager pluginManager) : Controller
{
    public IActionResult List() => View(pluginManager.Plugins);

    [HttpPost]
    public async Task<IActionResult> Install(string id)
    {
        await pluginManager.InstallAsync(id);
        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall(string id)
    {
        await pluginManager.UninstallAsync(id);
        return RedirectToAction(nameof(List));
    }
}
