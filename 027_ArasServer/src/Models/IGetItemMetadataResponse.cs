/*
 * Extends the XML metadata response with the request URL, service method and OData metadata, from
 * which a request-specific URL and query options are derived.
 */
using Aras.Server.OData;
using System;

namespace Aras.Server.Models
{
    internal interface IGetItemMetadataResponse : IMetadataResponse
    {
        string ServiceMethod { get; set; }

        Uri RequestUrl { get; set; }

        IODataMetadata ODataMetadata { get; set; }

        Uri GetRequestSpecificUrl(Uri serviceRootUrl);

        string GetRequestQueryOptions();
    }
}
