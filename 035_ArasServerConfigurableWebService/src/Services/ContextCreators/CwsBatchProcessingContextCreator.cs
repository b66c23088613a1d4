/*
 * Builds the processing context for an OData batch request. The base creator produces the context
 * first. The batch body is then replaced by the result of FixUrlsInBatchRequest against the
 * service root and parsed into a BatchRequest. Last, the Prefer header decides whether the batch
 * continues after a failed part. Parsing failures are logged and rethrown as request-level
 * exceptions, so callers see either a bad-request error or a batch parsing error.
 */
using System;
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices.Services.ContextCreators;

internal class CwsBatchProcessingContextCreator : CwsProcessingContextCreatorBase<CwsBatchProcessingContext>
{
    private readonly ILogger<CwsBatchProcessingContextCreator> _logger;

    public CwsBatchProcessingContextCreator(
        ISchemaDefinitionLoader schemaDefinitionLoader,
        IEdmModelBuilder edmModelBuilder, ILogger<CwsBatchProcessingContextCreator> logger) :
        base(schemaDefinitionLoader, edmModelBuilder)
    {
        _logger = logger;
    }

    internal override async Task<CwsBatchProcessingContext> CreateContextAsync(string wsName, int wsVersion,
        CwsRequestData requestData)
    {
        var processingContext = await base.CreateContextAsync(wsName, wsVersion, requestData);

        // The body is rewritten before parsing, so ParseBatchRequestAsync below reads the
        // rewritten body and not the client's original text.
        processingContext.Request.Body = ODataRequestController.FixUrlsInBatchRequest(processingContext.Request.Body,
            new Uri(processingContext.Request.ServiceRoot));

        processingContext.BatchRequest = await ParseBatchRequestAsync(processingContext);

        // A missing Prefer header gives null, which falls back to false. The match is a
        // case-insensitive substring test, so a header such as "ODATA.Continue-On-Error,
        // return=minimal" also yields true.
        processingContext.ContinueOnError =
            processingContext.Request.Headers["Prefer"]?.Contains("odata.continue-on-error",
                StringComparison.OrdinalIgnoreCase) ?? false;

        return processingContext;
    }

    private async Task<BatchRequest> ParseBatchRequestAsync(CwsBatchProcessingContext batchProcessingContext)
    {
        try
        {
            return await BatchRequest.ParseAsync(batchProcessingContext.Request.Body,
                batchProcessingContext.Request.Headers["Content-Type"]);
        }
        catch (Exception e)
        {
            _logger.WarnBatchRequestParsingException(e);
            // Both the Content-Type header and the whole body are written to the log next to the
            // warning.
            _logger.InformMessage(
                $"{nameof(BatchRequest)} header: {batchProcessingContext.Request.Headers["Content-Type"]} {Environment.NewLine} body:{batchProcessingContext.Request.Body}", e);

            // FormatException and ArgumentException become BadRequestException; any other
            // exception becomes BatchRequestParsingException. Both keep the original as the inner
            // exception. The cast gives the two branches of the conditional a common type.
            throw e is FormatException or ArgumentException
                ? new BadRequestException(e.Message, e)
                : (Exception)new BatchRequestParsingException(e.Message, e);
        }
    }
}
