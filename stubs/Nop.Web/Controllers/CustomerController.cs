// The stand-in store's sign-in stand-in: /login?email= signs in a registered customer, /logout signs out.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Web.Framework;

namespace Nop.Web.Controllers;

public class CustomerController(NopDataStore data) : Controller
{
    [HttpGet("login")]
    public IActionResult Login(string email)
    {
        // Signs in by email alone, unlike nopCommerce, whose login also checks the password.
        var customer = data.Query<Customer>(c => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        if (customer == null)
            return NotFound("No registered customer has this email.");

        Response.Cookies.Append(WebWorkContext.CustomerCookieName, customer.Id.ToString());
        return Redirect("/");
    }

    [HttpGet("logout")]
    public IActionResult Logout()
    {
        Response.Cookies.Delete(WebWorkContext.CustomerCookieName);
        return Redirect("/");
    }
}
