/*
 * Rewrites the OData control properties of one JSON object so that URLs and type names refer to
 * schema types instead of backend item types. ReplaceTypesInPropertiesToSchemaTypes reduces a
 * property name to its annotation and dispatches to a handler for context, id, editLink, nextLink
 * or type; each handler writes the new value straight into the object. Next links carry the most
 * work: their $select and $expand options are translated recursively through
 * GetCollectionAliasByInnovatorType. The new nextLink property name is handed back to the caller,
 * which applies it after its own enumeration.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Newtonsoft.Json.Linq;

namespace Aras.Server.ConfigurableWebServices
{
    internal class MetadataPostProcessor : IMetadataPostProcessor
    {
        // Pattern for parsing stuff between brackets in context fragment (example (Id='09D212A1AB9C48A8B041E7F95EE3CD8C', Type='Part', AMLLevel=2))
        private const string BracketsPattern = @"\(.*?\)";

        public void ReplaceTypesInPropertiesToSchemaTypes(JObject jsonObject, SchemaDefinition schemaDefinition,
            string jsonPropertyName, string schemaType, string serviceRootUrl, XmlNode resultNode,
            ODataPath odataPath, CwsRequestData requestData, out string propertyValueToRename)
        {
            propertyValueToRename = null;

            // Extract just metadata name from PropertyName, because custom backend for sdk...
            // ...might add something like "Item@CustomNamespace.odata.id" as PropertyName
            var jsonPropertyNameWithoutAlias = $"@{jsonPropertyName.Split("@").Last()}";

            switch (jsonPropertyNameWithoutAlias)
            {
                case "@odata.context":
                    ProcessOdataContext(jsonObject, schemaType, odataPath);
                    break;
                case "@odata.id":
                    ProcessOdataId(jsonObject, schemaType, serviceRootUrl, resultNode, odataPath);
                    break;
                case "@odata.editLink":
                    ProcessOdataEditLink(jsonObject, schemaType);
                    break;
                case "@odata.nextLink":
                    ProcessOdataNextLink(jsonPropertyName, schemaType, serviceRootUrl, schemaDefinition, jsonObject, requestData, out var newPropertyName);
                    propertyValueToRename = newPropertyName;
                    break;
                case "@odata.type":
                    ProcessOdataType(jsonObject, schemaType);
                    break;
            }
        }

        private static void ProcessOdataContext(JObject jsonToken, string schemaType, ODataPath odataPath) // context is url to remote resource
        {
            var odataContext = jsonToken["@odata.context"]?.ToString();
            if (string.IsNullOrEmpty(odataContext)) return;

            // Precondition: a non-empty context must be an absolute URI, otherwise the Uri
            // constructor throws.
            var oDataContextUri = new Uri(odataContext); // context uri in old innovator format
            var contextFragment = oDataContextUri.GetComponents(UriComponents.Fragment, UriFormat.SafeUnescaped); // find fragment in URL (example: "Services/CWSService/$metadata#Part('"09D212A1AB9C48A8B041E7F95EE3CD8C'")")

            // url looks like CWSService/$metadata#Collection($ref) then do nothing
            if (contextFragment.EndsWith("$ref", StringComparison.Ordinal) ||
                contextFragment.EndsWith("Collection($ref)", StringComparison.Ordinal)) return;

            // The "/$entity" suffix is cut off before rewriting, so the bracket handling sees the
            // key as the last group, and it is appended again afterwards.
            var isEntityRequest = false;
            if(contextFragment.EndsWith("/$entity", StringComparison.Ordinal))
            {
                isEntityRequest = true;
                contextFragment = contextFragment.Substring(0, contextFragment.Length - "/$entity".Length);
            }

            // Example: "Part(id,name)" becomes "Part", which the next step can then replace by the
            // schema type.
            contextFragment = RemoveSelectProperties(contextFragment);
            contextFragment = ReplaceInnovatorTypesInContextUri(contextFragment, schemaType, odataPath); // replace aliased parts in fragment

            if(isEntityRequest)
            {
                contextFragment = contextFragment + "/$entity";
            }

            // Everything up to and including "#", such as ".../$metadata#", is kept in front of
            // the new fragment.
            var serviceUrlPart = odataContext[..(odataContext.IndexOf("#", StringComparison.Ordinal) + 1)];
            jsonToken["@odata.context"] = $"{serviceUrlPart}{contextFragment}"; // insert new fragment into full URL
        }

        /// <summary>
        /// Cuts the fragment at the last parenthesised group when that group's content, stripped of
        /// brackets and quotes, is not a GUID. A key such as ('&lt;guid&gt;') is kept, and a
        /// fragment without brackets is returned unchanged.
        /// </summary>
        private static string RemoveSelectProperties(string fragment)
        {
            Match partBetweenBrackets = Regex.Match(fragment, BracketsPattern, RegexOptions.RightToLeft);
            if (!partBetweenBrackets.Success) return fragment;

            var match = fragment[..partBetweenBrackets.Index];
            if(!Guid.TryParse(partBetweenBrackets.Value.Replace("(", string.Empty, StringComparison.Ordinal)
                .Replace(")", string.Empty, StringComparison.Ordinal)
                .Replace("'", string.Empty, StringComparison.Ordinal)
                .Replace("\"", string.Empty, StringComparison.Ordinal), out _))
            {
                return match;
            }

            return fragment;
        }

        /// <summary>
        /// When the path does not end in a property, the whole fragment becomes the schema type
        /// name. Otherwise the fragment is rebuilt from the identifiers of the parsed request path,
        /// and the n-th key segment takes the n-th bracket group of the fragment. Example: segments
        /// gen_Part, key, gen_NestedPart, Name with fragment "Part('&lt;guid&gt;')/NestedPart/Name"
        /// give "gen_Part('&lt;guid&gt;')/gen_NestedPart/Name". The fragment must hold a group for
        /// every key segment.
        /// </summary>
        private static string ReplaceInnovatorTypesInContextUri(string fragment, string schemaType, ODataPath odataPath)
        {
            // This happens when query ends with path segment, but not navigation link
            // Example: /odata/Part('09D212A1AB9C48A8B041E7F95EE3CD8D')/gen_NestedPart/Name - Name is proprty path of segment 
            if (odataPath.LastSegment is not PropertySegment) return schemaType;

            var partsBetweenBrackets = Regex.Matches(fragment, BracketsPattern);
            var bracketsCounter = 0;

            var sb = new StringBuilder();
            foreach (var odataPathSegment in odataPath)
            {
                if (odataPathSegment is KeySegment)
                {
                    sb.Append(partsBetweenBrackets[bracketsCounter].Value);
                    bracketsCounter++;
                    continue;
                }

                sb.Append(CultureInfo.InvariantCulture, $"/{odataPathSegment.Identifier}");
            }

            // The loop puts a slash before every segment identifier, so the leading one is
            // trimmed; key groups are appended without a slash.
            return sb.ToString().TrimStart('/');
        }

        private static void ProcessOdataId(JObject jsonToken, string schemaType, string serviceRootUrl, XmlNode resultNode, ODataPath odataPath)
        {
            // Both branches below start from the service root URL plus the schema type and differ
            // only in where the bracketed key comes from.
            var odataId = new StringBuilder(serviceRootUrl + schemaType);

            // Example 1: http://server/{"@odata.id":"http://server/Services/CWSService/gen_SomeEntity ('1')"}
            // Example 2 http://server/{"@odata.id":"http://server/Services/CWSService/gen_SomeEntity ('1')/gen_SomeNavigationLink ('2')"}
            // In second case first id is taken from old context and second is taken from xml document
            // This is done because id from context is current entity id and contain actual information
            // But for nested segments id points to previous entity id because path doesnt contain end segment
            // So it should be loaded from node
            if (odataPath.LastSegment is NavigationPropertyLinkSegment &&
                odataPath.LastSegment.EdmType is EdmEntityType)
            {
                // If last segment is navigation property (example ~/Parts?$filter=gen_SomeType/$id eq {guid}) then look for result node
                var nodeId = resultNode.SelectSingleNode("./Item")!.Attributes!["id"].Value;
                odataId.Append(CultureInfo.InvariantCulture, $"('{nodeId}')");
            }
            else
            {
                // Example: ".../Part('1')" contributes only its last group "('1')", giving service
                // root + schema type + "('1')".
                var jsonPropertyValueWithBrackets = GetPartWithBrackets(jsonToken["@odata.id"]!.ToString());
                odataId.Append(jsonPropertyValueWithBrackets);
            }

            jsonToken["@odata.id"] = odataId.ToString(); // insert new fragment into full URL
        }

        private static void ProcessOdataEditLink(JToken jsonToken, string schemaType) // edit link is url for editing entity
        {
            var odataEditLink = jsonToken["@odata.editLink"]!.ToString();

            // Substitute Aras queryModelType property with schemaType
            jsonToken["@odata.editLink"] = schemaType + GetPartWithBrackets(odataEditLink);
        }

        private static void ProcessOdataNextLink(string nextLinkPropertyName, string schemaType, string serviceRootUrl, SchemaDefinition schemaDefinition,
            JObject jsonToken, CwsRequestData requestData, out string propertyToRename)
        {
            // Change alias property in json metadata from "NextLinkAlias@odata.nextLink" to "NextLinkSchemaAlias@odata.nextLink"
            // x@odata.nextLink should be ordered in accordance to json object structure before and after postprocessing
            propertyToRename = GetNewOdataNextLinkPropertyName(schemaDefinition, nextLinkPropertyName, schemaType);

            var oDataNextLinkWithInnovatorTypes = jsonToken[nextLinkPropertyName]!.ToString();
            var nestedCollectionWithAlias = nextLinkPropertyName.Split("@").First(); // first part in potentially aliased jsonPropertyName
            var isCurrentObjectNextLinkValue = string.IsNullOrEmpty(nestedCollectionWithAlias);

            // example of how the data come:
            // "@odata.nextLink":"http://server/Services/CWSService/gen_SomeEntity?$skip=1&$top=1&$skiptoken=1",
            // "gen_SomeCollections@odata.nextLink":"http://server/Services/CWSService/
            // gen_SomeEntity ('1b56a32e738440b2bedb8aa55e69ee1b')/RelationshipsTest ('a816f28ec08a482c897d976c30cc81c7')/
            // $ref?$filter=(Id lt '581C09B2261B430DBBFA308C86CDA2E4')
            // &$skip=1&$top=1&$skiptoken=1"

            if (!isCurrentObjectNextLinkValue) // This means that current property is link on nested object collection nextLink
            {
                // The rebuilt link is URL-decoded as a whole, so the query written by
                // QueryString.Create ends up unescaped.
                jsonToken[nextLinkPropertyName] = HttpUtility.UrlDecode(GetNewOdataNextLinkPropertyValueForNestedObject(
                    oDataNextLinkWithInnovatorTypes,
                    schemaType,
                    serviceRootUrl,
                    nestedCollectionWithAlias,
                    schemaDefinition));
                return;
            }

            jsonToken[nextLinkPropertyName] = HttpUtility.UrlDecode(GetNewOdataNextLinkPropertyValueForRootObject(
                oDataNextLinkWithInnovatorTypes,
                serviceRootUrl,
                requestData));
        }

        /// <summary>
        /// Builds the next-page link of the top-level object from the client's own request URL
        /// rather than from the backend link: every request query parameter is kept, and only
        /// $skiptoken is taken over.
        /// </summary>
        private static string GetNewOdataNextLinkPropertyValueForRootObject(string odataNextLinkWithInnovatorTypes, string serviceRootUrl, CwsRequestData requestData)
        {
            var requestUrl = requestData.EncodedUrl!;

            // .../cws/Part?$skiptoken=1&$skip=1&$top=1&Some=query&params=1
            // parts - $skiptoken, $skip, $top (MUST BE READ), Some, params (custom query params - MUST NOT CHANGE)
            var oDataNextLinkWithInnovatorTypesQuery = QueryHelpers.ParseQuery(new Uri(odataNextLinkWithInnovatorTypes).Query);
            var requestUrlQuery = QueryHelpers.ParseQuery(new Uri(requestUrl).Query);

            // skiptoken may also be present in $filter option, example: $filter=SkipToken gt xxx, but nextLink URL will have skiptoken param in query options
            // skip and top cannot be present in filter, because they are OData reserved words
            var skipToken = (string)oDataNextLinkWithInnovatorTypesQuery["$skiptoken"]!;
            requestUrlQuery["$skiptoken"] = skipToken;

            // Example: a request ".../cws/Part?$top=1&x=1" with backend skiptoken 1 gives service
            // root + "Part" + a query holding $top=1, x=1 and $skiptoken=1.
            var uri = serviceRootUrl + GetResourcePath(requestUrl, serviceRootUrl) + QueryString.Create(requestUrlQuery);
            return uri;
        }

        // collection alias could be in nestedCollection param
        private static string GetNewOdataNextLinkPropertyValueForNestedObject(string odataNextLinkWithInnovatorTypes, string schemaType,
            string serviceRootUrl, string collectionTypeNameFromInnovator, SchemaDefinition schemaDefinition)
        {
            // The backend collection name is mapped to the collection alias of the schema type,
            // and that collection's schema type is kept for translating the nested query options.
            var schemaCollectionAlias = GetCollectionAliasByInnovatorType(collectionTypeNameFromInnovator,
                schemaDefinition, schemaDefinition.Types[schemaType], out var collectionType);

            // resource path (example: http://{serverurl}/Services/CWSService/method/VaultBlob - "CWSService/method" - is a resource path, "VaultBlob" is a bound operation)
            var uri = serviceRootUrl + ReplaceResourcePathTypesWithSchemaTypes(odataNextLinkWithInnovatorTypes, serviceRootUrl, schemaType, schemaCollectionAlias) +
                      ReplaceTypesQueryOptionsWithSchemaTypes(odataNextLinkWithInnovatorTypes, schemaDefinition, collectionType);
            // The result is service root + schema type + last key group + "/" + alias, followed by
            // the translated query.
            return uri;
        }

        private static QueryString ReplaceTypesQueryOptionsWithSchemaTypes(string odataNextLinkWithInnovatorTypes,
            SchemaDefinition schemaDefinition, TypeDefinition contextType)
        {
            // Only $select and $expand are translated; $filter, $skip, $top, $skiptoken and any
            // other options are copied unchanged.
            var queryParameters = QueryHelpers.ParseQuery(new Uri(odataNextLinkWithInnovatorTypes).Query);
            if(queryParameters is not null)
            {
                if(queryParameters.TryGetValue("$select", out var selectPartWithInnovatorTypes))
                {
                    queryParameters["$select"] = ConvertSelect(selectPartWithInnovatorTypes, contextType, schemaDefinition);
                }

                if(queryParameters.TryGetValue("$expand", out var expandPropertiesWithInnovatorTypes))
                {
                    queryParameters["$expand"] = ConvertExpands(expandPropertiesWithInnovatorTypes, contextType, schemaDefinition);
                }
            }

            var uri = QueryString.Create(queryParameters!);
            return uri;
        }

        /// <summary>
        /// Names that are plain properties of the context type are kept. Other names are replaced
        /// by the alias of the collection whose ItemType equals them, and a name with no match
        /// stays as it is. Example: with collection Docs of ItemType Document, "name,Document"
        /// becomes "name,Docs".
        /// </summary>
        private static string ConvertSelect(string selectPartWithInnovatorTypes, TypeDefinition contextType, SchemaDefinition schemaDefinition)
        {
            var selectStatement = new SelectStatement(selectPartWithInnovatorTypes);

            var updatedSelectEntries = new List<string>();
            foreach (var selectProperty in selectStatement.SelectProperties)
            {
                var selectPropertyName = selectProperty.Name;
                string? alias = null;

                if (!contextType.Properties.ContainsKey(selectPropertyName))
                {
                    alias = GetCollectionAliasByInnovatorType(selectPropertyName, schemaDefinition,
                        contextType, out _);
                }

                updatedSelectEntries.Add(alias ?? selectPropertyName);
            }

            return string.Join(",", updatedSelectEntries);
        }

        /// <summary>
        /// Translates each expand entry the way $select is translated, then recurses into its
        /// nested options. The recursion uses the schema type of the expanded property, taken from
        /// Properties for plain properties or from the matched collection otherwise.
        /// </summary>
        private static string ConvertExpands(string expandPropertiesString, TypeDefinition contextType, SchemaDefinition schemaDefinition)
        {
            var expandDictionaryWithAliases = new Dictionary<string, string?>();
            foreach (var (expandNameWithInnovatorTypes, expandValue) in QueryOptions.GetExpandOptions(expandPropertiesString))
            {
                string? schemaAlias = null;
                TypeDefinition? propertyType = null;
                if (!contextType.Properties.ContainsKey(expandNameWithInnovatorTypes))
                {
                    schemaAlias = GetCollectionAliasByInnovatorType(expandNameWithInnovatorTypes, schemaDefinition, contextType, out propertyType);
                }
                else
                {
                    propertyType = schemaDefinition.Types[contextType.Properties[expandNameWithInnovatorTypes].Type];
                }

                // Entries mapping to the same name collapse into one, and the last one wins.
                var expandName = schemaAlias ?? expandNameWithInnovatorTypes;
                if (expandValue is null)
                {
                    expandDictionaryWithAliases[expandName] = null;
                }
                else
                {
                    var expandOptions = QueryOptions.SplitExpandCondition(expandValue);
                    expandDictionaryWithAliases[expandName] = ConvertExpandOptions(expandOptions, propertyType!, schemaDefinition);
                }
            }

            // Entries without nested options are written bare; entries with options become
            // name(options), e.g. "Docs($select=name)".
            var selectWithAliases =
                from expand in expandDictionaryWithAliases
                select expand.Value is null ? expand.Key : expand.Key + "(" + expand.Value + ")";

            return string.Join(',', selectWithAliases);
        }

        /// <summary>
        /// Rewrites nested $expand and $select recursively in place, then joins all options back as
        /// key=value separated by ";", so they fit inside an expand entry's parentheses; other
        /// nested options keep their values.
        /// </summary>
        private static string ConvertExpandOptions(System.Collections.Specialized.NameValueCollection expandOptions, TypeDefinition propertyType, SchemaDefinition schemaDefinition)
        {
            var expand = expandOptions["$expand"];
            if (expand != null)
            {
                expandOptions["$expand"] = ConvertExpands(expand, propertyType, schemaDefinition);
            }

            var select = expandOptions["$select"];
            if (select != null)
            {
                expandOptions["$select"] = ConvertSelect(select, propertyType, schemaDefinition);
            }

            var selectWithAliases =
                from optionKey in expandOptions.Cast<string>()
                select optionKey + "=" + expandOptions[optionKey];

            return string.Join(';', selectWithAliases);
        }

        private static string GetNewOdataNextLinkPropertyName(SchemaDefinition schemaDefinition, string jsonPropertyName, string schemaType)
        {
            var collectionWithAliasFromInnovator = jsonPropertyName.Split("@").First(); // first part in potentially aliased jsonPropertyName
            var schemaCollectionAlias = string.Empty;

            if (!string.IsNullOrEmpty(collectionWithAliasFromInnovator))
            {
                // nested odata.nextLink was met 
                schemaCollectionAlias = GetCollectionAliasByInnovatorType(collectionWithAliasFromInnovator,
                    schemaDefinition, schemaDefinition.Types[schemaType], out _);
            }

            return schemaCollectionAlias + "@odata.nextLink";
        }

        /// <summary>
        /// Scans the context type's collections in dictionary order and returns the alias of the
        /// first one whose schema type has an ItemType equal to the given backend name. On a match
        /// the out parameter is set to that collection's schema type; when nothing matches, the
        /// alias is null. Every collection's Type must be a key of schemaDefinition.Types, or the
        /// lookup throws.
        /// </summary>
        private static string GetCollectionAliasByInnovatorType(string innovatorType, SchemaDefinition schemaDefinition, TypeDefinition contextTypeDefinition, out TypeDefinition relationshipTypeDefinition)
        {
            relationshipTypeDefinition = null!;
            foreach (var (alias, collection) in contextTypeDefinition.Collections) // iterate over all collections of the context type
            {
                var relationshipTypeName = collection.Type;
                relationshipTypeDefinition = schemaDefinition.Types[relationshipTypeName]!;

                if (relationshipTypeDefinition.ItemType == innovatorType)
                {
                    return alias; // found suitable collection
                }
            }

            return null;
        }

        private static void ProcessOdataType(JToken jsonToken, string schemaType)
        {
            // Example: schema type "gen_Part" yields "#gen_Part".
            jsonToken["@odata.type"] = "#" + schemaType;
        }

        private static string GetPartWithBrackets(string value)
        {
            // RightToLeft returns the last parenthesised group, e.g. "('2')" for "A('1')/B('2')";
            // with no brackets the result is an empty string.
            return Regex.Match(value, BracketsPattern, RegexOptions.RightToLeft).Value;
        }

        private static string GetResourcePath(string url, string serviceRootUrl)
        {
            // Precondition: url must start with serviceRootUrl. The path after the root is
            // returned without the query, e.g. ".../cws/Part('1')?$top=1" with root ".../cws/"
            // gives "Part('1')".
            var urlWithoutParams = new Uri(url).GetLeftPart(UriPartial.Path);
            var indexOfServiceRootUrlEnding = serviceRootUrl.Length;
            var length = urlWithoutParams.Length - indexOfServiceRootUrlEnding;
            var path = urlWithoutParams.Substring(indexOfServiceRootUrlEnding, length);
            return path;
        }

        // Just replace aliased resource path like cws/SomeMethod/SomeAction with cws/gen_SomeMethod/gen_SomeAction
        // example: old resource path is /cws/method, new resource path is /cws/gen_method
        private static string ReplaceResourcePathTypesWithSchemaTypes(string odataNextLinkWithInnovatorTypes, string serviceRootUrl, string schemaType, string schemaCollectionAlias)
        {
            var odataNextLinkResourcePath = GetResourcePath(odataNextLinkWithInnovatorTypes, serviceRootUrl);
            // Only the last key group of the backend path survives, so segments such as a trailing
            // $ref are dropped; e.g. a path ending "Docs('2')/$ref" with schema type gen_Part and
            // alias Docs gives "gen_Part('2')/Docs".
            return $"{schemaType}{GetPartWithBrackets(odataNextLinkResourcePath)}/{schemaCollectionAlias}";
        }
    }
}
