/*
 * Serves POST ws/$token for authorized callers who pass the user-action check. The raw HTTP
 * request is converted into configurable web service request data, and a processor typed for file
 * upload token contexts handles it. Exceptions from conversion or processing are caught by a
 * helper that logs through this controller's logger. Either way, the action returns the helper's
 * OData response.
 */
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Authentication;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.RequestProcessing;
using Aras.Server.ConfigurableWebServices.Utils;
using Aras.Server.Filters;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Controllers;

[ApiController]
[Authorize]
[ValidateUserActionFilter]
[Route("ws")]
internal class CwsAccessTokenController : ControllerBase
{
    private readonly ILogger<CwsAccessTokenController> _logger;
    private readonly ICwsRequestProcessor<CwsFileUploadTokenContext> _tokenProcessor;

    public CwsAccessTokenController(
        ICwsRequestProcessor<CwsFileUploadTokenContext> tokenProcessor,
        ILogger<CwsAccessTokenController> logger)
    {
        _tokenProcessor = tokenProcessor;
        _logger = logger;
    }

    [Route("$token")]
    [HttpPost]
    public async Task<IODataResponse> GetAccessToken()
    {
        HttpRequest request = HttpContext.Request;

        // Buffering lets the request body be rewound and read more than once, which the converter
        // below may need after earlier middleware has touched the stream.
        request.EnableBuffering();

        IODataResponse odataResponse = await CwsExceptionExtensions.ProcessRequestWithCatchingExceptions(async () =>
        {
            // An empty id pairs with the NotRequiredId rule, since $token addresses no single
            // item.
            return await _tokenProcessor.ProcessAsync(
                string.Empty,
                CwsDataIdRequestRule.NotRequiredId,
                await CwsRequestDataConverter.ConvertHttpRequestAsync(Request, "$token", true));
        }, _logger);

        return odataResponse;
    }
}
