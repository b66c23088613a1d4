/*
 * Processing context creator that hands the OData URI step to an injected IODataQueryParser,
 * giving it the query, the EDM model and the request data.
 */
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.OData;
using Microsoft.OData.Edm;

namespace Aras.Server.ConfigurableWebServices.Services.ContextCreators;

internal class CwsODataUriProcessingContextCreator<TContext> : CwsProcessingContextCreatorBase<TContext>
    where TContext : CwsProcessingContextBase, new()
{
    /// <summary>
    /// Protected, so derived creators can reach the same parser.
    /// </summary>
    protected readonly IODataQueryParser _odataQueryParser;

    public CwsODataUriProcessingContextCreator(
        ISchemaDefinitionLoader schemaDefinitionLoader,
        IEdmModelBuilder edmModelBuilder, IODataQueryParser odataQueryParser) : base(schemaDefinitionLoader, edmModelBuilder)
    {
        _odataQueryParser = odataQueryParser;
    }

    /// <summary>
    /// Passes all three arguments straight through to the parser and adds no checks of its own.
    /// </summary>
    protected override ODataUri GetODataUri(string requestQuery, IEdmModel edmModel, CwsRequestData requestData)
    {
        return _odataQueryParser.ParseODataQuery(requestQuery, edmModel, requestData);
    }
}
