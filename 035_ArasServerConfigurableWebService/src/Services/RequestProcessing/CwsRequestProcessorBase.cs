/*
 * Extends the processor pipeline so that contexts are created from the web service name, version
 * and request data, and validation goes through an ICwsRequestValidator.
 */
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

internal abstract class CwsRequestProcessorBase<TContext, TContextCreator> : CwsProcessorBase<TContext, TContextCreator>
    where TContext : CwsProcessingContextBase, new()
    where TContextCreator : CwsProcessingContextCreatorBase<TContext>
{
    private readonly ICwsRequestValidator _cwsRequestValidator;


    public CwsRequestProcessorBase(ICwsRequestValidator cwsRequestValidator, TContextCreator processingContextCreator, ILogger<CwsRequestProcessorBase<TContext, TContextCreator>> logger) : base(processingContextCreator, logger)
    {
        _cwsRequestValidator = cwsRequestValidator;
    }

    /// <summary>
    /// Overrides the base entry point so the creator receives wsName and wsVersion, not only the
    /// request data.
    /// </summary>
    public override async Task<IODataResponse> ProcessAsync(string wsName, int wsVersion, CwsRequestData requestData = null)
    {
        var processingContext = await _processingContextCreator.CreateContextAsync(wsName, wsVersion, requestData);

        return await ProcessRequest(processingContext);
    }

    /// <summary>
    /// Validate works on the strategy set by the previous call, so SetValidationStrategy must run
    /// first for each context. Subclasses that override with an empty body skip both calls.
    /// </summary>
    protected override void ValidateQuery(TContext processingContext)
    {
        _cwsRequestValidator.SetValidationStrategy(processingContext);
        _cwsRequestValidator.Validate();
    }
}
