/*
 * Returns the configured database list as text/xml without a session, answering GET and POST
 * alike, with response caching forbidden.
 */
using Aras.Server.Core;
using Microsoft.AspNetCore.Mvc;

namespace Aras.Server.Controllers;

[ApiController]
[Sessionless]
[Route("/DBList.aspx")]
internal class DBListController : ControllerBase
{
    private readonly IInnovatorServerConfig _innovatorServerConfig;

    public DBListController(IInnovatorServerConfig innovatorServerConfig)
    {
        _innovatorServerConfig = innovatorServerConfig;
    }

    [HttpGet]
    [HttpPost]
    [ResponseCache(NoStore = true)]
    public IActionResult GetDBList()
    {
        var databaseList = _innovatorServerConfig.GetDBListAsXml();

        return Content(databaseList, "text/xml");
    }
}
