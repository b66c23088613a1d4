/*
 * Parses the relative OData query of a request against the EDM model and turns away unsupported
 * features. ParseODataQuery lets ODataUriParser build the ODataUri, then runs the query-option
 * checks and the handler's checks on the parsed result. When the parser itself fails, the error
 * message is offered to the handler's message-based checks before the original exception is
 * rethrown.
 */
using System.Web;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    internal class ODataQueryParser : IODataQueryParser
    {
        private readonly INotImplementedFunctionsHandler _notImplementedFunctionsHandler;

        public ODataQueryParser(INotImplementedFunctionsHandler notImplementedFunctionsHandler)
        {
            _notImplementedFunctionsHandler = notImplementedFunctionsHandler;
        }

        public ODataUri ParseODataQuery(string odataQuery, IEdmModel edmModel, CwsRequestData requestData)
        {
            // Identifiers are matched case-insensitively, and keys are expected in parentheses,
            // e.g. Part('1') rather than Part/1.
            var parser = new ODataUriParser(edmModel, new Uri(odataQuery, UriKind.Relative))
            {
                Resolver = new ODataUriResolver { EnableCaseInsensitive = true},
                UrlKeyDelimiter = ODataUrlKeyDelimiter.Parentheses
            };

            try
            {
                var parsedUri = parser.ParseUri();

                CheckQueryOptionsForNotImplementedOperations(parsedUri.Path, requestData);

                _notImplementedFunctionsHandler.CheckForParameterAliases(parsedUri);
                _notImplementedFunctionsHandler.CheckForDeletePrimitiveProperty(parsedUri.Path, requestData.HttpMethod!);
                _notImplementedFunctionsHandler.CheckForRequestWithRefLastSegment(parsedUri, requestData.HttpMethod!);
                _notImplementedFunctionsHandler.CheckForOrderByWithFilters(parsedUri);

                return parsedUri;
            }
            catch (ODataException ex)
            {
                _notImplementedFunctionsHandler.CheckForNotImplementedBinaryFilterOperations(ex.Message);
                _notImplementedFunctionsHandler.CheckForRootLiteral(ex.Message);
                // A bare throw keeps the original ODataException and its stack whenever neither
                // check throws its own exception.
                throw;
            }
        }

        private void CheckQueryOptionsForNotImplementedOperations(ODataPath oDataPath, CwsRequestData requestData)
        {
            try
            {
                // The options are parsed again from the full encoded URL, so EncodedUrl must be an
                // absolute URI.
                var queryOptions = (QueryOptions)QueryOptions.Parse(HttpUtility.ParseQueryString(new Uri(requestData.EncodedUrl).Query));
                _notImplementedFunctionsHandler.CheckExpandFunctionWithCountAndRefOptions(queryOptions);
                _notImplementedFunctionsHandler.CheckForExpandQueryOptionInDataModificationRequest(queryOptions, requestData.HttpMethod!);
                _notImplementedFunctionsHandler.CheckForExpandWithPagingOptionsForCollection(oDataPath, queryOptions, requestData.Headers);
                if (oDataPath.IsActionRequest())
                {
                    _notImplementedFunctionsHandler.CheckIfAnyQueryOptionIsPresentedInMethodRequest(queryOptions);
                }
            }
            catch (ArgumentException ex)
            {
                // The ArgumentException is passed on by its message only and not rethrown here, so
                // parsing goes on if the handler does not throw.
                _notImplementedFunctionsHandler.CheckForFilterFunctionWithItLiteral(ex.Message);
            }
        }
    }
}
