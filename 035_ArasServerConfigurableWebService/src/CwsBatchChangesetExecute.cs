/*
 * Runs each changeset part of an OData batch against one configurable web service. The
 * GetInDomWithoutWhitespaces override reads ws_name, ws_version and service_root from the batch's
 * root Item. It then loads that service's schema definition and builds its EDM model, keeping all
 * of these in instance fields. ProcessChangesetRequest reads those fields for every part, so it
 * needs the override to have run first, or it works with null fields. Each part's method, URL,
 * query, body and headers are rebuilt from XML, converted to CWS request data, wrapped in a
 * processing context and processed synchronously.
 */
using System.Globalization;
using Aras.IOM;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

namespace Aras.Server.ConfigurableWebServices;

using Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;
using Server.Core;
using System.Collections.Specialized;
using System.Xml;
using Server.OData;

internal class CwsBatchChangesetExecute : ODataBatchChangesetExecute
{
    private readonly ICwsRequestProcessor<Models.ProcessingContexts.CwsProcessingContext> _cwsRequestProcessor;
    private readonly CwsProcessingContextCreator _cwsRequestContextCreator;
    private readonly ISchemaDefinitionLoader _schemaDefinitionLoader;
    private readonly IEdmModelBuilder _edmModelBuilder;

    /// <summary>
    /// These fields are filled by GetInDomWithoutWhitespaces and read for every part, so one
    /// instance serves one batch's service.
    /// </summary>
    private string WebServiceName;
    private int WebServiceVersion;
    private string ServiceRoot;
    private SchemaDefinition SchemaDefinition;
    private IEdmModel EdmModel;

    public CwsBatchChangesetExecute(IApplyItem applyItem,
        IGetItem getItem,
        IGuidModule guid,
        IODataMetadata metadata,
        IServerConnection serverConnection,
        ICwsRequestProcessor<Models.ProcessingContexts.CwsProcessingContext> cwsRequestProcessor,
        ISchemaDefinitionLoader schemaDefinitionLoader,
        IEdmModelBuilder edmModelBuilder,
        CwsProcessingContextCreator cwsRequestContextCreator,
        ILogger<CwsBatchChangesetExecute> logger) : base(applyItem, getItem, guid, metadata, serverConnection, logger)
    {
        _cwsRequestProcessor = cwsRequestProcessor;
        _schemaDefinitionLoader = schemaDefinitionLoader;
        _edmModelBuilder = edmModelBuilder;
        _cwsRequestContextCreator = cwsRequestContextCreator;
    }

    protected override XmlDocument? GetInDomWithoutWhitespaces(XmlDocument? inDom)
    {
        var result = base.GetInDomWithoutWhitespaces(inDom);
        // The XPath "Item" is evaluated against the document node, so it only matches a root
        // element named Item.
        var itemNode = result.SelectSingleNode("Item");
        WebServiceName = itemNode!.GetItemProperty("ws_name");
        // The version is parsed with the invariant culture, so "3" becomes 3 on any server locale.
        // A non-integer value throws FormatException.
        WebServiceVersion = int.Parse(itemNode.GetItemProperty("ws_version"), CultureInfo.InvariantCulture);
        ServiceRoot = itemNode.GetItemProperty("service_root");
        // The schema is loaded and the model built once per batch, not once per part.
        SchemaDefinition = _schemaDefinitionLoader.LoadSchemaDefinition(WebServiceName, WebServiceVersion);
        EdmModel = _edmModelBuilder.BuildEdmModel(SchemaDefinition, WebServiceName);
        return result;
    }

    protected override IODataResponse ProcessChangesetRequest(XmlNode changesetPart,
        IInnovatorRequestsExecutor requestExecutor)
    {
        var requestMethod = changesetPart.GetItemProperty("request_method");
        // Uri(string) needs an absolute URL here. A relative request_url throws
        // UriFormatException.
        var requestUrl = new Uri(changesetPart.GetItemProperty("request_url"));
        var requestQuery = changesetPart.GetItemProperty("request_query");
        var requestBody = changesetPart.GetItemProperty("request_body");
        var headers = new NameValueCollection();

        foreach (XmlElement header in changesetPart.SelectNodes("./headers/header")!)
        {
            // NameValueCollection.Add keeps repeated header names by appending the values, so a
            // duplicate header is merged rather than lost.
            headers.Add(header.GetAttribute("name"), header.GetAttribute("value"));
        }

        // The base override is synchronous, so the async conversion is blocked on, and
        // GetAwaiter().GetResult() rethrows the original exception.
        var cwsRequestData = Utils.CwsRequestDataConverter
            .ConvertHttpRequestAsync(requestUrl, ServiceRoot, requestBody, headers, requestMethod, requestQuery)
            .GetAwaiter().GetResult();

        var context = this._cwsRequestContextCreator.CreateContextAsync(WebServiceName, WebServiceVersion, SchemaDefinition, EdmModel, cwsRequestData, requestExecutor)
            .GetAwaiter().GetResult();
        
        // Unlike GetResult above, .Result wraps a failure in AggregateException.
        return _cwsRequestProcessor.ProcessAsync(context).Result;
    }
}
