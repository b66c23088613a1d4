using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

namespace Aras.Client
{
    /// <summary>
    /// Provides the URL for the Innovator server.
    /// </summary>
    internal class InnovatorServerUrlProvider : IInnovatorServerUrlProvider
    {
        /// <summary>
        /// Instance of <see cref="IHttpContextAccessor"/>
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// Instance of <see cref="IClientConfig"/>
        /// </summary>
        private readonly IClientConfig _clientConfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="InnovatorServerUrlProvider"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">An instance of <see cref="IHttpContextAccessor"/></param>
        /// <param name="clientConfig">An instace of <see cref="IClientConfig"/></param>
        public InnovatorServerUrlProvider(IHttpContextAccessor httpContextAccessor, IClientConfig clientConfig)
        {
            _httpContextAccessor = httpContextAccessor;
            _clientConfig = clientConfig;
        }

        /// <summary>
        /// Gets base URL for web server.
        /// </summary>
        /// <returns>String with setting value.</returns>
        public string GetInnovatorServerBaseUrl()
        {
            var fullUrl = _httpContextAccessor.HttpContext.Request.GetDisplayUrl();
            var uri = new Uri(fullUrl);

            var baseAddress = (string)_clientConfig.GetOperatingParameter("innovator_server_loopback_url");

            if (!string.IsNullOrEmpty(baseAddress))
            {
                // Removing the entry page name leaves the folder address. The whole value is
                // upper-cased first, so the result is returned in upper case.
                baseAddress = baseAddress.ToUpperInvariant().Replace("INNOVATORSERVER.ASPX", string.Empty, StringComparison.InvariantCulture);
            }
            else
            {
                baseAddress = uri.Scheme + "://" + uri.Host + ":" + uri.Port.ToString();

                var i = 0;
                // The loop requires a "Client/" segment in the request URL; without one the index
                // runs past the end of the segments and throws.
                while (!string.Equals(uri.Segments[i], "Client/", StringComparison.OrdinalIgnoreCase))
                {
                    baseAddress += uri.Segments[i];
                    i++;
                }

                baseAddress += "Server/";
            }

            return baseAddress;
        }
    }
}
