/*
 * Each of the four actions returns the view named after it, with no model or data.
 */
using Microsoft.AspNetCore.Mvc;

namespace evrilix.Reporting.Web.Example.Controllers;

public class HomeController : Controller
{
    public IActionResult Index() => View();

    public IActionResult Viewer() => View();

    public IActionResult Designer() => View();

    public IActionResult Html5Viewer() => View();
}
