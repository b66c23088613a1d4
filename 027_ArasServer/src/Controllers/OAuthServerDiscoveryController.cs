using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace Aras.Server.Controllers
{
  [ApiController]
  [Sessionless]
  [Route("/OAuthServerDiscovery.aspx")]
  internal class OAuthServerDiscoveryController : ControllerBase
  {
    private readonly IServerEnvironment _serverEnvironment;
    private readonly IInnovatorServerConfig _innovatorServerConfig;

    public OAuthServerDiscoveryController(IServerEnvironment serverEnvironment, IInnovatorServerConfig innovatorServerConfig)
    {
      _serverEnvironment = serverEnvironment;
      _innovatorServerConfig = innovatorServerConfig;
    }

    [HttpGet]
    [ResponseCache(NoStore = true)]
    public JsonResult GetOAuthServers()
    {
      // Each configured sign-in server URL pattern is passed through the server environment
      // transform before it is returned; the output has the form { locations: [ { uri } ] }, as the
      // clients' OAuth server URLs provider reads it.
      var idpServers = _innovatorServerConfig
        .GetOAuthServerUrls()
        .Select(pattern => _serverEnvironment.TransformUrl(pattern.Value));
      return new JsonResult(new { locations = idpServers.Select(u => new { uri = u }) });
    }
  }
}
