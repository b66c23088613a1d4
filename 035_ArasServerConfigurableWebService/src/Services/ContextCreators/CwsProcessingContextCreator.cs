/*
 * Creates contexts for regular CWS requests. It builds on the OData URI creator and attaches a
 * request executor to every context it returns. Before the URI is parsed, it replaces the last
 * path segment with the full name of a matching bound action from the EDM model. Two overloads
 * override the base and attach the injected executor. A third overload lets the caller supply a
 * different executor, which replaces the injected one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices.Services.ContextCreators;

internal class CwsProcessingContextCreator : CwsODataUriProcessingContextCreator<CwsProcessingContext>
{
    private readonly IInnovatorRequestsExecutor _innovatorRequestsExecutor;

    public CwsProcessingContextCreator(
        ISchemaDefinitionLoader schemaDefinitionLoader,
        IEdmModelBuilder edmModelBuilder,
        IODataQueryParser odataQueryParser,
        IInnovatorRequestsExecutor innovatorRequestsExecutor) : base(schemaDefinitionLoader, edmModelBuilder, odataQueryParser)
    {
        _innovatorRequestsExecutor = innovatorRequestsExecutor;
    }

    internal override async Task<CwsProcessingContext> CreateContextAsync(string wsName, int wsVersion, CwsRequestData requestData)
    {
        var processingContext = await base.CreateContextAsync(wsName, wsVersion, requestData);
        processingContext.RequestExecutor = _innovatorRequestsExecutor;

        return processingContext;
    }

    internal override async Task<CwsProcessingContext> CreateContextAsync(string wsName, int wsVersion, SchemaDefinition schemaDefinition, IEdmModel edmModel, CwsRequestData requestData)
    {
        var processingContext = await base.CreateContextAsync(wsName, wsVersion, schemaDefinition, edmModel, requestData);
        processingContext.RequestExecutor = _innovatorRequestsExecutor;

        return processingContext;
    }

    /// <summary>
    /// This overload first calls the five-argument overload, which sets the injected executor, and
    /// then overwrites it. The caller's executor therefore wins, even when it is null.
    /// </summary>
    internal async Task<CwsProcessingContext> CreateContextAsync(string wsName, int wsVersion, SchemaDefinition schemaDefinition, IEdmModel edmModel, CwsRequestData requestData, IInnovatorRequestsExecutor requestExecutor)
    {
        var processingContext = await CreateContextAsync(wsName, wsVersion, schemaDefinition, edmModel, requestData);
        processingContext.RequestExecutor = requestExecutor;

        return processingContext;
    }

    /// <summary>
    /// The rewrite runs before the base parser, so the parser receives namespace-qualified action
    /// names.
    /// </summary>
    protected override ODataUri GetODataUri(string requestQuery, IEdmModel edmModel, CwsRequestData requestData)
    {
        var updatedRequestQuery = AddNamespaceToBoundedAction(requestQuery, edmModel, requestData);
        return base.GetODataUri(updatedRequestQuery, edmModel, requestData);
    }

    private static string AddNamespaceToBoundedAction(string requestQuery, IEdmModel edmModel, CwsRequestData requestData)
    {
        // The query is treated as a relative URI and split into segment strings using the shared
        // default parser settings.
        var pathSegments = new UriPathParser(_odataUriParserSettings).ParsePathIntoSegments(new Uri(requestQuery, UriKind.Relative), null);

        var methodName = pathSegments.Last();

        // Only bound actions qualify, and names are compared case-insensitively, so a last segment
        // "Approve" matches an action named "approve".
        var actionElement = edmModel.SchemaElements.FirstOrDefault(element =>
            element.SchemaElementKind == EdmSchemaElementKind.Action && ((IEdmAction)element).IsBound &&
            string.Equals(element.Name, methodName, StringComparison.OrdinalIgnoreCase));

        if (actionElement is not null)
        {
            var updates = pathSegments.ToArray();
            // For example, segments "Parts('1')" and "approve" with a bound action whose full name
            // is "Ns.approve" join to "Parts('1')/Ns.approve", followed by
            // requestData.QueryString.
            updates[^1] = actionElement.FullName();

            return string.Join("/", updates) + requestData.QueryString;
        }
        
        // When no bound action matches, the query is returned unchanged, including its original
        // query string.
        return requestQuery;
    }

    /// <summary>
    /// A single settings instance is shared by every call to AddNamespaceToBoundedAction.
    /// </summary>
    private static ODataUriParserSettings _odataUriParserSettings = new();
}
