/*
 * Builds a processing context for one request. The first CreateContextAsync loads the schema
 * definition, builds the EDM model from it, and passes both to the second, which fills a new
 * TContext. The OData URI comes from GetODataUri, which returns null here, so only a derived
 * creator that overrides it yields a parsed URI.
 */
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.OData;
using Microsoft.OData.Edm;

namespace Aras.Server.ConfigurableWebServices.Services.ContextCreators;

/// <summary>
/// Creates a context for a web service: its schema definition, its EDM model and, where the
/// creator parses one, the OData URI of the request.
/// </summary>
internal class CwsProcessingContextCreatorBase<TContext> : CwsContextCreatorBase<TContext>
    where TContext : CwsProcessingContextBase, new()
{
    private readonly ISchemaDefinitionLoader _schemaDefinitionLoader;
    private readonly IEdmModelBuilder _edmModelBuilder;

    public CwsProcessingContextCreatorBase(ISchemaDefinitionLoader schemaDefinitionLoader, IEdmModelBuilder edmModelBuilder)
    {
        _schemaDefinitionLoader = schemaDefinitionLoader;
        _edmModelBuilder = edmModelBuilder;
    }

    /// <summary>
    /// The schema is loaded first because the EDM model is built from it; if the load throws, no
    /// context is made.
    /// </summary>
    internal virtual Task<TContext> CreateContextAsync(string wsName, int wsVersion, CwsRequestData requestData)
    {
        SchemaDefinition schemaDefinition = _schemaDefinitionLoader.LoadSchemaDefinition(wsName, wsVersion);
        IEdmModel edmModel = _edmModelBuilder.BuildEdmModel(schemaDefinition, wsName);

        return CreateContextAsync(wsName, wsVersion, schemaDefinition, edmModel, requestData);
    }

    /// <summary>
    /// Lets a caller that already holds a schema and model skip loading and building. The result is
    /// an already completed task. Null request data leaves ODataUri null without calling
    /// GetODataUri.
    /// </summary>
    internal virtual Task<TContext> CreateContextAsync(string wsName, int wsVersion, SchemaDefinition schemaDefinition, IEdmModel edmModel, CwsRequestData requestData)
    {
        return Task.FromResult(new TContext
        {
            Request = requestData,
            WebServiceName = wsName,
            WebServiceVersion = wsVersion,
            SchemaDefinition = schemaDefinition,
            EdmModel = edmModel,
            ODataUri = requestData == null ? null : GetODataUri(requestData.ODataPath, edmModel, requestData),
        });
    }

    /// <summary>
    /// Receives the request's ODataPath as requestQuery, and is called only when request data is
    /// present.
    /// </summary>
    protected virtual ODataUri GetODataUri(string requestQuery, IEdmModel edmModel, CwsRequestData requestData)
    {
        return null;
    }
}
