/*
 * Serves bundled JavaScript for the classes, files and svg query values, built by JSManager from
 * the content root and the caller's user agent. JSManager also reports the dependency files it
 * used. The response may be cached for a year. It carries an ETag taken from an xxHash64 of the
 * content and a Last-Modified taken from the newest dependency file.
 */
using System;
using System.Linq;
using System.IO.Abstractions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Aras.Cryptography;
using Microsoft.Net.Http.Headers;

namespace Aras.Client
{
    [ApiController]
    [Route("javascript/include.aspx")]
    public class IncludeController : ControllerBase
    {
        private readonly IHostEnvironment _env;
        private readonly IFileSystem _filesystem;

        public IncludeController(IHostEnvironment env, IFileSystem filesystem)
        {
            _env = env;
            _filesystem = filesystem;
        }

        [ResponseCache(NoStore = false, Duration = 31536000 /* seconds in one year */)]
        public IActionResult Index([FromQuery]string classes, [FromQuery]string files, [FromQuery]string svg)
        {
            var js = new JSManager(_filesystem, _env.ContentRootPath + System.IO.Path.DirectorySeparatorChar, Request.Headers[HeaderNames.UserAgent]);
            var content = js.GetContentWithDependencies(classes, files, svg, out var deps);

            IHashAlgorithmProvider hashAlgorithmProvider = new HashAlgorithmProvider();
            IHashAlgorithm hashAlgorithm = hashAlgorithmProvider.CreateXxHash64Algorithm();
            var responseHash = Convert.ToBase64String(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(content)));

            Response.Headers[HeaderNames.ETag] = responseHash;
            // The output depends on the user agent passed to JSManager, so caches must key on that
            // header.
            Response.Headers[HeaderNames.Vary] = new[] { HeaderNames.UserAgent };
            // Takes the latest write time among the dependency paths; when there are no
            // dependencies, the header is set to DateTimeOffset.MinValue.
            Response.GetTypedHeaders().LastModified = deps.Select((x) => (DateTimeOffset)_filesystem.File.GetLastWriteTime(x)).DefaultIfEmpty(DateTimeOffset.MinValue).Max();

            return Content(content, js.LoadedContentType);
        }
    }
}
