/*
 * Renders the view named by the view query parameter, with the whole query collection as its
 * model.
 */
using Microsoft.AspNetCore.Mvc;

namespace Aras.Client
{
    public class ModulesController : Controller
    {
        public IActionResult Index(string view)
        {
            return View(view, Request.Query);
        }
    }
}
