using System;
using System.Collections.Specialized;
using System.IO;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace Aras.Server.Configuration
{
    /// <summary>
    /// The server host: paths under its content root (the folder it is started in) and its own
    /// URL, the operating parameter innovator_server_loopback_url.
    /// </summary>
    internal class ServerEnvironment : IServerEnvironment
    {
        private readonly IHostEnvironment _hostEnvironment;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public ServerEnvironment(IInnovatorServerConfig serverConfig, IHostEnvironment hostEnvironment, IHttpContextAccessor httpContextAccessor)
        {
            ServerConfig = serverConfig;
            _hostEnvironment = hostEnvironment;
            _httpContextAccessor = httpContextAccessor;
        }

        public IInnovatorServerConfig ServerConfig { get; }

        public Uri LoopbackUrl => new Uri((string)ServerConfig.GetOperatingParameter("innovator_server_loopback_url", null));

        public string ServerMapPath(string path) => Path.GetFullPath(Path.Combine(_hostEnvironment.ContentRootPath, path));

        public string GetTempFolderPath() => Path.GetTempPath();

        /// <summary>
        /// The $[...] placeholders of the pattern take the current request's values, or the
        /// loopback URL's outside a request.
        /// </summary>
        public string TransformUrl(string urlPattern)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            var url = request == null ? LoopbackUrl : new Uri(request.Scheme + "://" + request.Host + request.PathBase + request.Path);
            var variables = new NameValueCollection
            {
                ["SERVER_NAME"] = url.Host,
                ["HTTP_HOST"] = url.Host,
                ["SERVER_PORT"] = url.Port.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["SERVER_PORT_SECURE"] = "0",
                ["HTTPS"] = url.Scheme == Uri.UriSchemeHttps ? "on" : "off",
                ["SCRIPT_NAME"] = url.AbsolutePath,
                ["URL"] = url.AbsolutePath,
            };
            return CoreCommonUtilities.TransformUrlPatternToUrl(urlPattern, variables, null);
        }
    }
}
