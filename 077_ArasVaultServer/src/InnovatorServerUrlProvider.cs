/*
 * Resolves the Innovator server URL for the current request by filling the configured URL pattern
 * with values taken from that request. GetInnovatorServerUrl reads the live HttpContext through
 * the accessor and builds server-variable style entries in GetTemplateVariables. It hands both to
 * CoreCommonUtilities.TransformUrlPatternToUrl, so the result can differ by host, port, scheme and
 * path.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Aras.Server.Core;
using Aras.Vault.Server.Plugins.Abstractions;

namespace Aras.Vault.Server;

internal sealed class InnovatorServerUrlProvider : IInnovatorServerUrlProvider
{
    
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly VaultServerOptions _vaultServerOptions;

    public InnovatorServerUrlProvider(IHttpContextAccessor httpContextAccessor, IOptions<VaultServerOptions> vaultServerOptions)
    {
        _httpContextAccessor = httpContextAccessor;
        _vaultServerOptions = vaultServerOptions.Value;
    }

    public Uri GetInnovatorServerUrl() {
        // Outside a request there is no HttpContext to fill the pattern from, so the call throws
        // instead.
        if (_httpContextAccessor.HttpContext is not { } httpContext)
        {
            throw new InvalidOperationException("Innovator Server URL can be resolved only during HTTP request handling.");
        }

        string? innovatorServerUrl = CoreCommonUtilities.TransformUrlPatternToUrl(
            urlPattern: _vaultServerOptions.InnovatorServerUrl, 
            patternValueCollection: GetTemplateVariables(httpContext.Request),
            patternValueProvider: null);
            
        // The Uri constructor throws if the transformed string is null or not an absolute URI.
        return new Uri(innovatorServerUrl);
    }

    private static NameValueCollection GetTemplateVariables(HttpRequest httpRequest) 
        => new(capacity: 7)
        {
            { "SCRIPT_NAME", httpRequest.PathBase + httpRequest.Path },
            { "SERVER_NAME", httpRequest.Host.Host },
            { "SERVER_PORT", (httpRequest.Host.Port ?? 80).ToString(CultureInfo.InvariantCulture) },
            { "SERVER_PORT_SECURE", "0" },
            { "HTTP_HOST", httpRequest.Host.Host },
            { "HTTPS", httpRequest.IsHttps ? "on" : "off" },
            { "URL", httpRequest.PathBase + httpRequest.Path }
        };
}
