/*
 * Handles vault requests. The context comes from the OData URI creator and validation is
 * inherited. Execution hands the parsed OData path, the service root and the raw body to the vault
 * operations and stores the response. Post-processing returns that response unchanged.
 */
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

internal class CwsVaultRequestProcessor : CwsRequestProcessorBase<CwsVaultProcessingContext,
    CwsODataUriProcessingContextCreator<CwsVaultProcessingContext>>
{
    private readonly ICwsVaultOperations _vaultOperations;

    public CwsVaultRequestProcessor(
        ICwsRequestValidator cwsRequestValidator,
        ICwsVaultOperations vaultOperations,
        CwsODataUriProcessingContextCreator<CwsVaultProcessingContext> contextCreator,
        ILogger<CwsVaultRequestProcessor> logger) :
        base(cwsRequestValidator, contextCreator, logger)
    {
        _vaultOperations = vaultOperations;
    }

    /// <summary>
    /// The result is stored on the context so that PostProcessResult, which the base pipeline runs
    /// next, can return it.
    /// </summary>
    protected override Task ExecuteQueryAsync(CwsVaultProcessingContext processingContext)
    {
        processingContext.Response = _vaultOperations.ProcessVaultOperation(
            processingContext.ODataUri.Path,
            processingContext.Request.ServiceRoot,
            processingContext.Request.Body);

        return Task.CompletedTask;
    }

    protected override IODataResponse PostProcessResult(CwsVaultProcessingContext processingContext)
    {
        // No wrapping is done, so whatever the vault operation produced, null included, becomes
        // the response.
        return processingContext.Response;
    }
}
