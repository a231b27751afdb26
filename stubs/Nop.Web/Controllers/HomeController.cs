// The stand-in store's public pages: the home page and one other page, both with the head_html_tag widget zone.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Controllers;

public class HomeController : Controller
{
    public IActionResult Index() => View();

    public IActionResult About() => View("Index");
}
