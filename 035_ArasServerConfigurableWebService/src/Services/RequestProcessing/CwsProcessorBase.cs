/*
 * Base pipeline for request processors. A context comes either from the creator or from the
 * caller. It then passes through validation, execution and post-processing in that fixed order.
 * Each step runs inside its own trace activity and writes a log entry first. Subclasses supply the
 * three steps, passing data between them through the context object.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Diagnostics;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

internal abstract class CwsProcessorBase<TContext, TContextCreator> : ICwsRequestProcessor<TContext> where
    TContextCreator : CwsContextCreatorBase<TContext>
    where TContext : CwsContextBase, new()
{
    protected readonly TContextCreator _processingContextCreator;
    protected readonly ILogger _logger;

    public CwsProcessorBase(TContextCreator processingContextCreator, ILogger<CwsProcessorBase<TContext, TContextCreator>> logger)
    {
        _processingContextCreator = processingContextCreator;
        _logger = logger;
    }

    /// <summary>
    /// This base version ignores wsName and wsVersion and hands only requestData to the creator.
    /// CwsRequestProcessorBase overrides it to pass all three.
    /// </summary>
    public virtual async Task<IODataResponse> ProcessAsync(string wsName, int wsVersion, CwsRequestData requestData = null)
    {
        var processingContext = await _processingContextCreator.CreateContextAsync(requestData);

        return await ProcessRequest(processingContext);
    }

    /// <summary>
    /// Runs a context the caller has already built, so no creator is involved.
    /// </summary>
    public async Task<IODataResponse> ProcessAsync(TContext processingContext)
    {
        return await ProcessRequest(processingContext);
    }

    protected async Task<IODataResponse> ProcessRequest(TContext processingContext)
    {
        // When Source is null, no activity starts, and the using statement disposes nothing. An
        // exception in any step propagates and skips the steps after it.
        using (CwsTraceUtils.Source?.StartActivity("Validate Query", ActivityKind.Internal))
        {
            _logger.LogActionExecution("Request validation started");
            ValidateQuery(processingContext);
        }

        using (CwsTraceUtils.Source?.StartActivity("Execute Query", ActivityKind.Internal))
        {
            _logger.LogActionExecution("Request execution started");
            await ExecuteQueryAsync(processingContext);
        }

        using (CwsTraceUtils.Source?.StartActivity("Result Postprocessing", ActivityKind.Internal))
        {
            _logger.LogActionExecution("Request post processing started");
            // The post-processing activity is disposed only after PostProcessResult returns its
            // response.
            return PostProcessResult(processingContext);
        }
    }

    protected abstract void ValidateQuery(TContext processingContext);

    protected abstract Task ExecuteQueryAsync(TContext processingContext);

    protected abstract IODataResponse PostProcessResult(TContext processingContext);
}
