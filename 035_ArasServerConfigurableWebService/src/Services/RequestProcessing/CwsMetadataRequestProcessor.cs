/*
 * Serves the metadata document. It skips validation, serializes the context's EDM model into
 * Metadata during execution, and wraps that text in an XMLResponse during post-processing.
 */
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

internal class CwsMetadataRequestProcessor
    : CwsRequestProcessorBase<CwsMetadataProcessingContext, CwsProcessingContextCreatorBase<CwsMetadataProcessingContext>>
{
    private readonly IEdmModelSerializer _edmModelSerializer;

    public CwsMetadataRequestProcessor(
        ICwsRequestValidator cwsRequestValidator,
        CwsProcessingContextCreatorBase<CwsMetadataProcessingContext> contextCreator,
        IEdmModelSerializer edmModelSerializer,
        ILogger<CwsMetadataRequestProcessor> logger) : base(cwsRequestValidator, contextCreator, logger)
    {
        _edmModelSerializer = edmModelSerializer;
    }

    /// <summary>
    /// This empty override replaces the base validator call, so metadata requests are never
    /// validated.
    /// </summary>
    protected override void ValidateQuery(CwsMetadataProcessingContext processingContext)
    {
    }

    /// <summary>
    /// Runs synchronously, and its result reaches PostProcessResult through the context's Metadata
    /// property.
    /// </summary>
    protected override Task ExecuteQueryAsync(CwsMetadataProcessingContext processingContext)
    {
        processingContext.Metadata = _edmModelSerializer.Serialize(processingContext.EdmModel);

        return Task.CompletedTask;
    }

    protected override IODataResponse PostProcessResult(CwsMetadataProcessingContext processingContext)
    {
        return new XMLResponse(processingContext.Metadata);
    }
}
