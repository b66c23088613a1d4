/*
 * Creates the context for a file upload token request. The base creator sets the request, then the
 * body is required and is deserialized from JSON into RequestTokenData.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Aras.ConfigurableWebServices.Models;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices.Services.ContextCreators;

internal class CwsFileUploadTokenContexCreator : CwsContextCreatorBase<CwsFileUploadTokenContext>
{
    internal override async Task<CwsFileUploadTokenContext> CreateContextAsync(CwsRequestData requestData)
    {
        var contextData = await base.CreateContextAsync(requestData);
        // Both a null body and an empty body are rejected here, before JsonSerializer sees them.
        if (string.IsNullOrEmpty(contextData.Request.Body))
        {
            throw new BadRequestException("Request does not contain body.");
        }
        // Malformed JSON makes JsonSerializer throw, and that exception propagates unchanged.
        contextData.RequestTokenData = JsonSerializer.Deserialize<CwsFileUploadTokenRequestData>(contextData.Request.Body);

        return contextData;
    }
}
