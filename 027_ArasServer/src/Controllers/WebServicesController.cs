/*
 * Exposes configurable web services under ws/{name}/v{version} and sends each kind of OData
 * request to its own request processor. Plain requests and $batch go through an exception-catching
 * wrapper and record a duration metric. Vault transaction requests use the same wrapper but record
 * no metric. $metadata and the service document catch exceptions themselves, mapping a missing
 * schema definition to 404 and anything else to a generic 500. The $entity, $crossjoin and $all
 * resources answer 501.
 */
using Aras.Mediator;
using Aras.Server.ConfigurableWebServices.Authentication;
using Aras.Server.ConfigurableWebServices.Diagnostics;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Scope;
using Aras.Server.ConfigurableWebServices.Services.RequestProcessing;
using Aras.Server.ConfigurableWebServices.Utils;
using Aras.Server.Filters;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Aras.Server.Controllers
{
  /// <summary>
  /// These filters and attributes apply to every action below, including the 501 stubs.
  /// </summary>
  [ApiController]
  [AuthorizeAttribute]
  [ValidateUserActionFilter]
  [ValidateOAuthScopeAttribute]
  [DisableDefaultOAuthScopesValidation]
  [Route("ws/{wsName:denySpaces}/v{wsVersion:digits}")]
  internal class WebServicesController : ControllerBase
  {
    private readonly ICwsRequestProcessor<CwsProcessingContext> _requestProcessor;
    private readonly ICwsRequestProcessor<CwsBatchProcessingContext> _batchRequestProcessor;
    private readonly ICwsRequestProcessor<CwsVaultProcessingContext> _vaultRequestProcessor;
    private readonly ICwsRequestProcessor<CwsMetadataProcessingContext> _metadataRequestProcessor;
    private readonly ICwsRequestProcessor<CwsServiceDocumentProcessingContext> _serviceDocumentRequestProcessor;
    private readonly ILogger<WebServicesController> _logger;
    private readonly MetricContainer _metricContainer;

    public WebServicesController(
      ICwsRequestProcessor<CwsProcessingContext> requestProcessor,
      ICwsRequestProcessor<CwsBatchProcessingContext> batchRequestProcessor,
      ICwsRequestProcessor<CwsVaultProcessingContext> vaultRequestProcessor,
      ICwsRequestProcessor<CwsMetadataProcessingContext> metadataRequestProcessor,
      ICwsRequestProcessor<CwsServiceDocumentProcessingContext> serviceDocumentRequestProcessor,
      ILogger<WebServicesController> logger,
      MetricContainer metricContainer)
    {
      _requestProcessor = requestProcessor;
      _batchRequestProcessor = batchRequestProcessor;
      _vaultRequestProcessor = vaultRequestProcessor;
      _metadataRequestProcessor = metadataRequestProcessor;
      _serviceDocumentRequestProcessor = serviceDocumentRequestProcessor;
      _logger = logger;
      _metricContainer = metricContainer;
    }

    [HttpGet]
    [HttpPost]
    [HttpDelete]
    [HttpPatch]
    [HttpPut]
    [Route("{*odataExpression}")]
    public async Task<IODataResponse> ProcessAsync(string wsName, int wsVersion, string odataExpression)
    {
      // An empty or whitespace expression is rejected with an ArgumentException; the bare service
      // root is served by GetServiceDocumentAsync instead.
      if (string.IsNullOrWhiteSpace(odataExpression))
      {
        throw new ArgumentException($"'{nameof(odataExpression)}' cannot be null or whitespace.", nameof(odataExpression));
      }

      // Buffering lets the request body be read again after the converter has consumed it.
      Request.EnableBuffering();

      var metricOperationDuration = Stopwatch.StartNew();
      IODataResponse operationResult = null;
      try
      {
        // Conversion runs inside the lambda given to the wrapper, so it happens within the same
        // wrapped call as the processing itself.
        operationResult = await CwsExceptionExtensions.ProcessRequestWithCatchingExceptions(
          async () => await _requestProcessor.ProcessAsync(
            wsName,
            wsVersion,
            await CwsRequestDataConverter.ConvertHttpRequestAsync(Request, odataExpression, true)),
          _logger);
        return operationResult;
      }
      finally
      {
        metricOperationDuration.Stop();
        // The elapsed time in seconds is recorded together with the HTTP method and the response
        // status code once the call completes.
        MetricBuilder.CreateRequestDurationMeasurement(_metricContainer, metricOperationDuration.Elapsed.TotalSeconds, HttpContext.Request.Method, operationResult.StatusCode);
      }
    }

    /// <summary>
    /// Requests that name a vault transaction reach this action rather than the catch-all in
    /// ProcessAsync, because attribute routing ranks a constrained single segment above a
    /// catch-all. With no verb attribute, this action accepts any HTTP method.
    /// </summary>
    [Route("{odataExpression:regex(^VaultCommitTransaction|VaultBeginTransaction|VaultRollbackTransaction$)}")]
    public async Task<IODataResponse> ProcessVaultAsync(string wsName, int wsVersion, string odataExpression)
    {
      Request.EnableBuffering();
      IODataResponse result = await CwsExceptionExtensions.ProcessRequestWithCatchingExceptions(
        async () => await _vaultRequestProcessor.ProcessAsync(
          wsName,
          wsVersion,
         await CwsRequestDataConverter.ConvertHttpRequestAsync(Request, odataExpression, true)),
        _logger);
      return result;
    }

    [Route("$metadata")]
    public async Task<IODataResponse> GetMetadataAsync(string wsName, int wsVersion)
    {
      try
      {
        // Metadata needs no request data, so null is passed instead of a converted request.
        IODataResponse result = await _metadataRequestProcessor.ProcessAsync(wsName, wsVersion, null);
        return result;
      }
      catch (SchemaDefinitionNotFoundException exception)
      {
        _logger.LogWarning(exception, exception.Message);
        // A missing schema definition is reported as 404 with its own exception. Other failures
        // are logged and replaced by a generic 500 message, so their details stay in the log.
        return new JSONResponse(exception, StatusCodes.Status404NotFound, false);
      }
      catch (Exception exception)
      {
        _logger.LogWarning(exception, exception.Message);
        return new JSONResponse(new InvalidOperationException("Internal Server Error."), StatusCodes.Status500InternalServerError, false);
      }
    }

    [HttpGet]
    [Route("")]
    public async Task<IODataResponse> GetServiceDocumentAsync(string wsName, int wsVersion)
    {
      try
      {
        // The service root is processed with an empty expression; unlike the other processing
        // actions, this one does not enable buffering.
        IODataResponse result = await _serviceDocumentRequestProcessor.ProcessAsync(
          wsName,
          wsVersion,
          await CwsRequestDataConverter.ConvertHttpRequestAsync(Request, string.Empty, false));
        return result;
      }
      catch (SchemaDefinitionNotFoundException exception)
      {
        _logger.LogWarning(exception, exception.Message);
        return new JSONResponse(exception, StatusCodes.Status404NotFound, false);
      }
      catch (Exception exception)
      {
        _logger.LogWarning(exception, exception.Message);
        return new JSONResponse(new InvalidOperationException("Internal Server Error."), StatusCodes.Status500InternalServerError, false);
      }
    }

    [Route("$batch")]
    public async Task<IODataResponse> ProcessBatchAsync(string wsName, int wsVersion)
    {
      // Batch mirrors ProcessAsync but always passes "$batch" as the expression and records its
      // metric without the HTTP method.
      Request.EnableBuffering();

      var metricOperationDuration = Stopwatch.StartNew();
      IODataResponse operationResult = null;
      try
      {
        operationResult = await CwsExceptionExtensions.ProcessRequestWithCatchingExceptions(
          async () => await _batchRequestProcessor.ProcessAsync(
            wsName,
            wsVersion,
            await CwsRequestDataConverter.ConvertHttpRequestAsync(Request, "$batch", true)),
          _logger);
        return operationResult;
      }
      finally
      {
        metricOperationDuration.Stop();
        MetricBuilder.CreateBatchRequestDurationMeasurement(_metricContainer, metricOperationDuration.Elapsed.TotalSeconds, operationResult.StatusCode);
      }
    }

    [Route("$entity/{*expression}")]
    public IODataResponse Entity(string wsName, int wsVersion)
    {
      // $entity, $crossjoin and $all are routed to their own actions only to answer 501 Not
      // Implemented instead of falling into the catch-all.
      return new JSONResponse(new NotImplementedException("Resource $entity is not implemented."), StatusCodes.Status501NotImplemented, false);
    }

    /// <summary>
    /// The constraint matches a segment such as $crossjoin(Parts,Docs) and anything after it.
    /// </summary>
    [Route("{crossjoin:regex(\\$crossjoin(\\(.*\\)))}/{*expression}")]
    public IODataResponse CrossJoin(string wsName, int wsVersion)
    {
      return new JSONResponse(new NotImplementedException("$crossjoin operator is not implemented."), StatusCodes.Status501NotImplemented, false);
    }

    [Route("$all/{*expression}")]
    public IODataResponse All(string wsName, int wsVersion)
    {
      return new JSONResponse(new NotImplementedException("Resource $all is not implemented."), StatusCodes.Status501NotImplemented, false);
    }
  }
}
