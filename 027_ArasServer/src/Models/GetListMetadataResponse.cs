/*
 * Metadata response for the GetList service method that targets the List entity set. It builds an
 * OData query that selects the id and name of the lists named in ListIds and expands either their
 * Value rows or their Filter Value rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Aras.Server.OData;

namespace Aras.Server.Models
{
    class GetListMetadataResponse : GetItemMetadataResponse
    {
        public GetListMetadataResponse(System.Xml.XmlDocument response, IODataMetadata oDataMetadata, Uri requestUri) : base(response, oDataMetadata, requestUri)
        {
            ServiceMethod = "GetList";
        }
        public string ListIds { get; set; }
        public string ValueType { get; set; }

        public override Uri GetRequestSpecificUrl(Uri serviceRootUrl)
        {
            // The Uri constructor resolves "List" relative to the root. The root therefore needs a
            // trailing slash, or its last path segment is replaced by List.
            return new Uri(serviceRootUrl, "List");
        }
        public override string GetRequestQueryOptions()
        {
            var listIds = ListIds ?? string.Empty;
            // Example: ListIds "A,B" gives "id eq 'A' or id eq 'B'". Ids are neither trimmed nor
            // quoted-escaped, so "A, B" yields "id eq ' B'", and a null or empty ListIds yields
            // "id eq ''".
            var idsQuery = string.Join(" or ",
                listIds.Split(',').Select(id =>
                    string.Format(CultureInfo.InvariantCulture, "id eq '{0}'", id)
                )
            );

            // Only "value", compared case-insensitively, selects Value. Null or any other text
            // selects Filter Value, which also selects the filter column.
            var optionsQuery = string.Equals(ValueType, "value", StringComparison.OrdinalIgnoreCase)
                ? "Value($select=value,label,sort_order,inactive)"
                : "Filter Value($select=value,label,sort_order,filter,inactive)";
            return string.Format(
                CultureInfo.InvariantCulture, "$select=id,name&$filter={0}&$expand={1}",
                idsQuery, optionsQuery
            );
        }
    }
}
