/*
 * Declares parsing an OData query string against a web service's EDM model into an OData URI,
 * using the request's data.
 */
using System.Web;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices;

internal interface IODataQueryParser
{
    ODataUri ParseODataQuery(string odataQuery, IEdmModel edmModel, CwsRequestData requestData);
}
