/*
 * Forwards every request under /odata/ to the OData service. It passes the raw UTF-8 body, the
 * full encoded URL, the HTTP method, the headers and a service root URL built here.
 */
using Aras.Server.Filters;
using Aras.Server.Services;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Aras.Server.Utils;
using Microsoft.Net.Http.Headers;

namespace Aras.Server.Controllers
{
  [ApiController]
  [Route("/odata/")]
  [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
  [DatabaseResourceFilter]
  [AuthenticationFilter]
  [AuthorizationFilter]
  internal class ODataController : ControllerBase
  {
    private readonly IODataService _ODataService;

    public ODataController(IODataService ODataService)
    {
      _ODataService = ODataService;
    }

    [HttpPost]
    [HttpGet]
    [HttpPatch]
    [HttpDelete]
    [HttpPut]
    [Route("{*catchall}")]
    public async Task<OData.IODataResponse> ProcessOdataRequest()
    {
      string body = await RequestHandlingUtils.ReadBodyAsUtf8String(HttpContext.Request);
      Uri uri = new Uri(UriHelper.GetEncodedUrl(HttpContext.Request));
      string URLPath = uri.GetLeftPart(UriPartial.Authority);
      // Headers with several values are joined with ";".
      NameValueCollection reqHeaders = RequestHandlingUtils.ToNameValueCollection(HttpContext.Request.Headers, ";");
      string reqMethod = HttpContext.Request.Method;
      foreach (string segment in uri.Segments)
      {
        URLPath += segment;
        if (segment.Equals("odata/", StringComparison.OrdinalIgnoreCase)) break;
      }
      return _ODataService.ProcessODataRequest(body, uri, reqMethod, reqHeaders, URLPath);
    }
  }
}
