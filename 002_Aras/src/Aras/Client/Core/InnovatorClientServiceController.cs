/*
 * Serves the image browser's POST actions under the scripts/InnovatorClient.asmx route, where the
 * action segment is the method name. Both actions resolve the requested path against the host's
 * content root and return the viewers' XML documents.
 */
using Aras.Client.Core.ImageBrowser;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;

namespace Aras.Client.Core
{
    [ApiController]
    [Route("scripts/InnovatorClient.asmx/{action}")]
    public class InnovatorClientServiceController : ControllerBase
    {
        private readonly IHostEnvironment _env;

        public InnovatorClientServiceController(IHostEnvironment env)
        {
            _env = env;
        }

        [HttpPost]
        [Produces("application/xml")]
        public IActionResult GetXmlForImageBrowserDirectoryViewer(string path)
        {
            var viewer = new DirectoryViewer(_env.ContentRootPath, path);

            return Ok(viewer.GetView());
        }

        [HttpPost]
        [Produces("application/xml")]
        public IActionResult GetDataForImageViewer(string path)
        {
            // The same path goes to both viewers, so both fall back to "images" in the same cases.
            var viewer = new DirectoryFilesViewer(_env.ContentRootPath, path, ViewMode.Icons);
            var detailsViewer = new DirectoryFilesViewer(_env.ContentRootPath, path, ViewMode.Details);

            // Each viewer reads the folder on its own; the icons view is passed only as the inner
            // markup of its root element.
            var data = new ImageBrowserViewData(detailsViewer.GetView(), viewer.GetView().DocumentElement.InnerXml);
            return Ok(data);
        }
    }
}
