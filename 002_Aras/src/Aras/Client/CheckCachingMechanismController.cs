/*
 * Returns a newly generated GUID as plain text with an Expires header one year ahead, so receiving
 * the same value twice shows that a cached response was served.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace Aras.Client
{
    [ApiController]
    [Route("scripts/CheckCachingMechanism.aspx")]
    public class CheckCachingMechanismController : Controller
    {
        [HttpGet]
        public IActionResult Index()
        {
            this.Response.GetTypedHeaders().Expires = new DateTimeOffset(DateTime.Now.AddYears(1));
            return this.Content(Guid.NewGuid().ToString(), "text/plain");
        }
    }
}
