/*
 * Declares building the JSON OData response for a request from what its processing context holds.
 */
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.Core;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices;

internal interface IJsonResponseBuilder
{
    IODataResponse BuildJsonResponse(CwsProcessingContext processingContext);
}
