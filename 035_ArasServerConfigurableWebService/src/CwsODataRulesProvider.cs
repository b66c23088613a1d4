/*
 * Builds ODataRules for a request: the query is parsed as a URI relative to the service root, its
 * query string is converted to a name-value collection, and the result is combined with the
 * request's method, headers and the context's OData metadata.
 */
using System;
using System.Web;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Utils;

namespace Aras.Server.ConfigurableWebServices
{
    internal class CwsODataRulesProvider : ICwsODataRulesProvider
    {
        public IODataRules GetODataRules(CwsProcessingContext processingContext, string innovatorOdataQuery)
        {
            // The root and the query are joined by plain string concatenation, so the query has to
            // continue the root directly, for example root ".../odata/" plus "Part?$top=1".
            var odataUri = new Uri(processingContext.Request.ServiceRoot + innovatorOdataQuery);
            var queryParameters = CwsRequestDataConverter.ToNameValueCollection(QueryHelpers.ParseQuery(odataUri.Query));
            return new ODataRules(
                odataUri,
                new Uri(processingContext.Request.ServiceRoot),
                processingContext.Request.HttpMethod,
                processingContext.Request.Headers,
                queryParameters,
                processingContext.ODataMetadata);
        }
    }
}
