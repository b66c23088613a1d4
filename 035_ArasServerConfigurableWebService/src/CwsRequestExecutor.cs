/*
 * Runs one converted CWS request against the Innovator server and returns the AML result together
 * with the OData rules that describe it. Run first lets the expand preprocessor add a default
 * select on GET. It then builds the AML from the rules, metadata and request body, and inserts
 * related item ids. A deep clone of that AML is kept, because the first execution may rewrite the
 * request in place. The AML goes through DSS when system properties require it, otherwise through
 * the context's executor. If the preprocessor asks for a follow-up, the clone is turned into a GET
 * and applied again.
 */
using System.Xml;
using Aras.Server.ConfigurableWebServices.Diagnostics;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices;

/// <summary>
/// Provides execution request using converted AML to InnovatorServer. 
/// </summary>
internal class CwsRequestExecutor : ICwsRequestExecutor
{
    private readonly IAmlPreprocessor _amlPreprocessor;
    private readonly IAmlRequestBuilder _amlRequestBuilder;
    private readonly ICwsExpandPreprocessor _cwsExpandPreprocessor;
    private readonly ICwsSysPropertiesRequestExecutor _cwsSysPropertiesRequestExecutor;
    private readonly ILogger _logger;

    /// <summary>
    /// Creates instance of <see cref="CwsRequestExecutor"/>.
    /// </summary>
    /// <param name="amlPreprocessor">Provides method for processing AML before executing it.</param>
    /// <param name="amlRequestBuilder">Converts odata request to an AML using specified odata rules and creates new XmlDocument instance with it.</param>
    /// <param name="cwsExpandPreprocessor">Provides method for  handle processing context <see cref="CwsProcessingContext.ODataRules"/> before building amlRequest.</param>
    /// <param name="cwsSysPropertiesRequestExecutor">Provides method for executing AML using DSS if system properties changed.</param>
    /// <param name="logger">Logger instance.</param>
    public CwsRequestExecutor(
        IAmlPreprocessor amlPreprocessor,
        IAmlRequestBuilder amlRequestBuilder,
        ICwsExpandPreprocessor cwsExpandPreprocessor,
        ICwsSysPropertiesRequestExecutor cwsSysPropertiesRequestExecutor,
        ILogger<CwsRequestExecutor> logger)
    {
        _amlPreprocessor = amlPreprocessor;
        _amlRequestBuilder = amlRequestBuilder;
        _cwsExpandPreprocessor = cwsExpandPreprocessor;
        _cwsSysPropertiesRequestExecutor = cwsSysPropertiesRequestExecutor;
        _logger = logger;
    }

    /// <inheritdoc/>
    public (XmlDocument XmlResult, IODataRules ODataRules) Run(CwsProcessingContext processingContext)
    {
        // Held in a local because TransformAmlFromAddToGet may replace it by ref, so the rules
        // returned can differ from the context's own rules.
        IODataRules postProcessingOdataRules = processingContext.ODataRules;
        _cwsExpandPreprocessor.AddDefaultSelectIfEmptyOnGet(postProcessingOdataRules, processingContext.RootType, processingContext.SchemaDefinition);

        var request = processingContext.Request;

        _logger.LogActionExecutionWithData("AML build started", $"{request.HttpMethod} {request.DisplayUrl}");
        XmlDocument amlRequest = _amlRequestBuilder.BuildAmlRequest(postProcessingOdataRules, processingContext.ODataMetadata, request.Body);
        _logger.LogActionExecutionWithData("AML build ended", amlRequest?.OuterXml);

        _amlPreprocessor.InsertRelatedItemsIdsInAmlRequest(amlRequest, postProcessingOdataRules);

        // Snapshot taken before execution, because ApplyDssIfNeeded rewrites item actions inside
        // amlRequest itself; the untouched copy is what post-processing converts into a GET.
        var preProcessingAmlRequestClone = amlRequest.CloneNode(deep: true) as XmlDocument;

        _logger.LogActionExecution("AML request execution started");

        XmlDocument xmlResult;

        // Returns false with a null document when no DSS call is needed, and only then is the
        // standard apply path taken, so the AML is executed exactly once at this stage.
        if (!_cwsSysPropertiesRequestExecutor.ApplyDssIfNeeded(amlRequest, processingContext, out xmlResult!))
        {
            using var useStandartEditActivity = CwsTraceUtils.Source?.StartActivity("Apply standart AML");

            xmlResult = processingContext.RequestExecutor.ApplyAML(amlRequest, postProcessingOdataRules.RequestHttpMethod);
        }

        _logger.LogActionExecutionWithData("AML request execution result", xmlResult?.OuterXml);

        _amlPreprocessor.CheckForSoapFault(xmlResult);

        // The decision uses the rules, the pre-execution clone and the first result; when it is
        // true, the first response is replaced by the response of a second request built from the
        // clone.
        if (_amlPreprocessor.IsAdditionalGetRequestProcessingNeeded(postProcessingOdataRules, preProcessingAmlRequestClone, xmlResult))
        {
            _logger.LogActionExecution("AML request post processing started");
            _amlPreprocessor.TransformAmlFromAddToGet(preProcessingAmlRequestClone, xmlResult, ref postProcessingOdataRules, processingContext.ODataMetadata);
            _amlPreprocessor.HandleCalculatedRelatedItems(preProcessingAmlRequestClone, postProcessingOdataRules);

            // Sent as a GET whatever the original HTTP method was, and its result gets the same
            // fault check as the first call.
            xmlResult = processingContext.RequestExecutor.ApplyAML(preProcessingAmlRequestClone, HttpRequestMethod.Get);
            _amlPreprocessor.CheckForSoapFault(xmlResult);
        }

        return (xmlResult, postProcessingOdataRules);
    }
}
