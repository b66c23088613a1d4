/*
 * Produces the OData service document as JSON. Validation is skipped. Execution generates a
 * service document from the EDM model and flattens its entity sets, singletons and function
 * imports into name, kind and URL items. It also sets the context URL to $metadata under the
 * service root. Post-processing serializes the result with System.Text.Json.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;
using Microsoft.OData;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

internal class CwsServiceDocumentRequestProcessor :
    CwsRequestProcessorBase<CwsServiceDocumentProcessingContext, CwsProcessingContextCreatorBase<CwsServiceDocumentProcessingContext>>
{
    public CwsServiceDocumentRequestProcessor(
        ICwsRequestValidator cwsRequestValidator,
        CwsProcessingContextCreatorBase<CwsServiceDocumentProcessingContext> contextCreator,
        ILogger<CwsServiceDocumentRequestProcessor> logger) :
        base(cwsRequestValidator, contextCreator, logger)
    {
    }

    /// <summary>
    /// The empty override means service document requests are never validated.
    /// </summary>
    protected override void ValidateQuery(CwsServiceDocumentProcessingContext processingContext)
    {
    }

    protected override Task ExecuteQueryAsync(CwsServiceDocumentProcessingContext processingContext)
    {
        processingContext.ServiceDocument = GetServiceDocument(processingContext);

        return Task.CompletedTask;
    }

    protected override IODataResponse PostProcessResult(CwsServiceDocumentProcessingContext processingContext)
    {
        return new JSONResponse(JsonSerializer.Serialize(processingContext.ServiceDocument));
    }

    private static ServiceDocument GetServiceDocument(CwsServiceDocumentProcessingContext processingContext)
    {
        var odataServiceDocument = ODataUtils.GenerateServiceDocument(processingContext.EdmModel);
        IList<ODataServiceDocumentValueItem> odataServiceDocumentValueItems = new List<ODataServiceDocumentValueItem>();
        // Items are added in a fixed order: all entity sets first, then singletons, then function
        // imports. Each item is tagged with the matching kind string.
        MapODataServiceDocumentValues(odataServiceDocumentValueItems, odataServiceDocument.EntitySets,
            "EntitySet");
        MapODataServiceDocumentValues(odataServiceDocumentValueItems, odataServiceDocument.Singletons,
            "Singleton");
        MapODataServiceDocumentValues(odataServiceDocumentValueItems, odataServiceDocument.FunctionImports,
            "FunctionImport");
        // "$metadata" is resolved relative to the root. A root path ending ".../svc/" gives
        // ".../svc/$metadata", but ".../svc" without a trailing slash gives ".../$metadata",
        // because resolution replaces the last segment.
        var context = new Uri(new Uri(processingContext.Request.ServiceRoot), "$metadata").ToString();
        
        return new ServiceDocument
        {
            Context = context,
            ODataServiceDocumentValuesItems = odataServiceDocumentValueItems
        };
    }

    /// <summary>
    /// Appends one item per element to the shared list, copying the element's name and URL. An
    /// empty sequence adds nothing.
    /// </summary>
    private static void MapODataServiceDocumentValues(IList<ODataServiceDocumentValueItem> odataServiceDocumentValueItems,
        IEnumerable<ODataServiceDocumentElement> elements, string kind)
    {
        foreach (var element in elements)
        {
            odataServiceDocumentValueItems.Add(new ODataServiceDocumentValueItem
            {
                Name = element.Name,
                Kind = kind,
                Url = element.Url
            });
        }
    }
}
