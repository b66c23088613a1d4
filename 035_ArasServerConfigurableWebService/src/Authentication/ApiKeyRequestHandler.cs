using Aras.ConfigurableWebServices.Authentication;
using Aras.Mediator;
using Microsoft.AspNetCore.Routing;

namespace Aras.Server.ConfigurableWebServices.Authentication;

/// <summary>
/// Reads what an API key request carries: the key, as the headers scanner finds it, and the web
/// service it calls, the name in the web service routes (ws/{wsName}/v{wsVersion}); null when the
/// route names none.
/// </summary>
internal sealed class ApiKeyRequestHandler :
    IActionHandler<GetApiKeySourceFromHeaders, string>,
    IActionHandler<GetWebServiceName, string>
{
    private readonly IApiKeySourceHeadersScanner _apiKeySourceHeadersScanner;

    public ApiKeyRequestHandler(IApiKeySourceHeadersScanner apiKeySourceHeadersScanner)
    {
        _apiKeySourceHeadersScanner = apiKeySourceHeadersScanner;
    }

    public string Invoke(GetApiKeySourceFromHeaders action) => _apiKeySourceHeadersScanner.GetApiKeySource(action.Headers);

    public string Invoke(GetWebServiceName action) => action.HttpContext.GetRouteValue("wsName") as string;
}
