/*
 * Handles regular CWS data requests. Execution first maps the context to an Innovator OData query.
 * It then rewrites relationship aliases in the body for non-action requests and builds metadata
 * and OData rules. Finally it runs the executor, which returns the AML response together with
 * possibly updated rules. Post-processing returns a vault redirect if one applies. Otherwise it
 * applies count post-processing, builds a JSON response and adjusts the types in it. Validation is
 * inherited from the base class.
 */
using System;
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.Core;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

internal class CwsRequestProcessor :
    CwsRequestProcessorBase<CwsProcessingContext, CwsProcessingContextCreator>
{
    private readonly ICwsRequestExecutor _requestExecutor;
    private readonly IJsonResponseBuilder _jsonResponseBuilder;
    private readonly IOdataResponsePostprocessor _odataResponsePostprocessor;
    private readonly INotImplementedFunctionsHandler _notImplementedFunctionsHandler;
    private readonly ICwsQueryMapper _cwsQueryMapper;
    private readonly ICacheItemType _cacheItemType;
    private readonly ICwsODataRulesProvider _odataRulesProvider;
    private readonly IJsonRequestPreprocessor _jsonRequestPreprocessor;
    private readonly ICwsVaultOperations _vaultOperations;

    public CwsRequestProcessor(
        ICwsQueryMapper cwsQueryMapper,
        ICwsRequestValidator cwsRequestValidator,
        ICwsODataRulesProvider odataRulesProvider,
        ICwsRequestExecutor requestExecutor,
        ICacheItemType cacheItemType,
        IJsonResponseBuilder jsonResponseBuilder,
        IOdataResponsePostprocessor odataResponsePostprocessor,
        INotImplementedFunctionsHandler notImplementedFunctionsHandler,
        IJsonRequestPreprocessor jsonRequestPreprocessor,
        ICwsVaultOperations vaultOperations,
        CwsProcessingContextCreator processingContextCreator,
        ILogger<CwsRequestProcessor> logger) : base(cwsRequestValidator, processingContextCreator, logger)
    {
        _cwsQueryMapper = cwsQueryMapper;
        _odataRulesProvider = odataRulesProvider;
        _requestExecutor = requestExecutor;
        _cacheItemType = cacheItemType;
        _jsonResponseBuilder = jsonResponseBuilder;
        _odataResponsePostprocessor = odataResponsePostprocessor;
        _notImplementedFunctionsHandler = notImplementedFunctionsHandler;
        _jsonRequestPreprocessor = jsonRequestPreprocessor;
        _vaultOperations = vaultOperations;
    }

    protected override Task ExecuteQueryAsync(CwsProcessingContext processingContext)
    {
        // The mapped query is used only to build the OData rules below.
        var mainInnovatorODataQuery = _cwsQueryMapper.ToInnovatorODataQuery(processingContext);
        // This runs before the executor receives the context, so the executor gets the rewritten
        // body.
        ReplaceRelationshipsAliasesInBody(processingContext);
        processingContext.ODataMetadata = GetODataMetadata(processingContext);
        processingContext.ODataRules = GetOdataRules(processingContext, mainInnovatorODataQuery);
        // The count-with-paging check runs against the fresh rules before the executor is called.
        _notImplementedFunctionsHandler.CheckForCountWithPaging(processingContext.ODataRules);
        (processingContext.AmlResponse, processingContext.ODataRules) = _requestExecutor.Run(processingContext);

        return Task.CompletedTask;
    }

    protected override IODataResponse PostProcessResult(CwsProcessingContext processingContext)
    {
        // A non-null redirect is returned as it is, and all remaining post-processing is skipped.
        var redirectToVaultIfNeededResponse =
            _vaultOperations.RedirectToVaultIfNeeded(processingContext.ODataRules, processingContext.AmlResponse);
        if (redirectToVaultIfNeededResponse != null)
        {
            return redirectToVaultIfNeededResponse;
        }

        // Only InnovatorServerException is turned into a response here; any other exception
        // propagates.
        try
        {
            var responseEntityCollection = processingContext.AmlResponse;
            // Passed by ref through a local copy, which is then stored back as the context's
            // AmlResponse.
            ODataRequestController.PostProcessCountQueryOptionIfNeeded(ref responseEntityCollection,
                processingContext.ODataRules, processingContext.ODataMetadata, processingContext.RequestExecutor);
            processingContext.AmlResponse = responseEntityCollection;
        }
        catch (InnovatorServerException e)
        {
            return ODataRequestController.ProcessException(e, _logger);
        }

        // The response is built after count post-processing, so it is based on the updated
        // AmlResponse.
        var builtJsonResponse = _jsonResponseBuilder.BuildJsonResponse(processingContext);

        // The built response is adjusted in place, and that same object is then returned.
        _odataResponsePostprocessor.AdjustInnovatorTypesInResponseWithSchemaTypesIfNeeded(processingContext,
            builtJsonResponse);

        return builtJsonResponse;
    }

    private void ReplaceRelationshipsAliasesInBody(CwsProcessingContext processingContext)
    {
        // Action requests keep their body untouched.
        if (!processingContext.ODataUri.Path.IsActionRequest())
        {
            processingContext.Request.Body = _jsonRequestPreprocessor.ReplaceRelationshipsAliasesInBody(processingContext);
        }
    }
    
    private CwsODataMetadata GetODataMetadata(CwsProcessingContext processingContext)
    {
        // The identifier of the first path segment is passed along with the schema definition and
        // the cached item type.
        return new CwsODataMetadata(processingContext.SchemaDefinition,
            processingContext.ODataUri.Path.FirstSegment.Identifier, _cacheItemType);
    }

    /// <summary>
    /// Converts an ArgumentException from the rules provider into a BadRequestException with the
    /// same message. Other exceptions pass through unchanged.
    /// </summary>
    private IODataRules GetOdataRules(CwsProcessingContext processingContext, string innovatorODataQuery)
    {
        try
        {
            return _odataRulesProvider.GetODataRules(processingContext, innovatorODataQuery);
        }
        catch (ArgumentException e)
        {
            throw new BadRequestException(e.Message);
        }
    }
}
