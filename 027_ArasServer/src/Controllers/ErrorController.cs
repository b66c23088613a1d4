/*
 * Maps /error to a generic problem-details response that adds no detail of its own.
 */
using Microsoft.AspNetCore.Mvc;

namespace Aras.Server.Controllers;

[ApiController]
internal class ErrorController : ControllerBase
{
    [Route("/error")]
    public IActionResult Error()
    {
        return Problem();
    }
}
