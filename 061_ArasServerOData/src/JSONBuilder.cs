/*
 * Turns an Innovator AML response document into an OData response (JSON or plain text), guided by
 * the parsed request rules (resource segments, HTTP method, preferences, query options, metadata
 * level) and by item type metadata. Parse looks at the last resource segment and sends the
 * document to the item, collection, property, reference or method handler, or builds the $count
 * and $value text responses itself. Entities are serialized by ProcessItemNode, which appends
 * comma-terminated "name":value pairs to a StringBuilder through ProcessPropertyNode and its
 * per-type helpers, recurses into expanded item properties and relationships, and then trims the
 * trailing comma. The instance field _isIeee754Compatible is cleared at the start of Parse and set
 * by any helper that writes a decimal or a count as a string, and the final JSONResponse receives
 * it; because it is instance state, concurrent Parse calls on one builder would share it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Aras.Server.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Aras.Server.OData
{
    /// <summary>
    /// Builds OData JSON by string concatenation rather than a serializer, so every helper must
    /// escape values through EscapeJSON and leave each pair ending in a comma for the caller to
    /// trim.
    /// </summary>
    internal class JSONBuilder
    {
        private readonly IODataRules _oDataRules;
        private readonly IODataMetadata _metadata;
        /// <summary>
        /// Options control boolean formatting (native true/false or the raw text) and date handling
        /// (conversion to UTC with a Z suffix, using the request time zone).
        /// </summary>
        private readonly JSONBuilderOptions _options;
        private bool _isIeee754Compatible;

        /// <summary>
        /// Uses JSONBuilderOptions.DefaultOptions for boolean and date formatting.
        /// </summary>
        internal JSONBuilder(IODataRules oDataRules, IODataMetadata metadata)
            : this(oDataRules, metadata, JSONBuilderOptions.DefaultOptions)
        {
        }
        /// <summary>
        /// Each dependency is required, and a null argument throws ArgumentNullException naming the
        /// parameter.
        /// </summary>
        internal JSONBuilder(IODataRules oDataRules, IODataMetadata metadata, JSONBuilderOptions options)
        {
            _oDataRules = oDataRules ?? throw new ArgumentNullException("oDataRules");
            _metadata = metadata ?? throw new ArgumentNullException("metadata");
            _options = options ?? throw new ArgumentNullException("options");
        }
        internal IODataResponse Parse(XmlDocument innovatorResponse)
        {
            return Parse(innovatorResponse, false);
        }
        /// <summary>
        /// The flag entityDidNotExistBeforeTheRequest only affects upserts: it turns an
        /// insert-or-update success into 201 instead of 200 in ProcessItemRequest.
        /// </summary>
        internal IODataResponse Parse(XmlDocument innovatorResponseDocument, bool entityDidNotExistBeforeTheRequest)
        {
            if (innovatorResponseDocument == null)
            {
                throw new ArgumentNullException(nameof(innovatorResponseDocument));
            }

            IODataResponse oDataResponse;
            // Not Found or no permissions.
            Segment firstSegment = _oDataRules.ResourceSegments.First();
            if (Soap.HasZeroFault(innovatorResponseDocument) && firstSegment.SegmentType == SegmentType.ItemType && firstSegment.HasKey)
            {
                throw new ItemNotFoundException(Soap.GetHumanReadableFaultMessage(innovatorResponseDocument));
            }

            // Must be cleared before any handler runs, because the helpers only ever set it to
            // true and a value left from an earlier Parse call would otherwise leak into this
            // response.
            _isIeee754Compatible = false;

            Segment lastSegment = _oDataRules.ResourceSegments.Last();
            string resultXPath = _oDataRules.ResultXPath;
            // A property segment either names an item-valued property, whose result node holds a
            // nested Item, or a plain property whose text is returned as "value".
            if (lastSegment.SegmentType == SegmentType.Property)
            {
                XmlElement resultNode;
                if ((resultNode = innovatorResponseDocument.SelectSingleNode(resultXPath) as XmlElement) != null)
                {
                    XmlElement itemNode;
                    if ((itemNode = resultNode["Item"]) != null)
                    {
                        // The item type for the nested Item comes from metadata: the parent Item's
                        // type attribute selects the property table, the result node's element
                        // name picks the property, and its DataSourceItemTypeName names the target
                        // type.
                        oDataResponse = ProcessItemRequest(
                            itemNode,
                            _metadata.GetPropertiesForItemType(((XmlElement)resultNode.ParentNode).GetAttribute("type"))[resultNode.Name]
                              .DataSourceItemTypeName,
                            entityDidNotExistBeforeTheRequest
                           );
                    }
                    else
                    {
                        oDataResponse = ProcessPropertyRequest(resultNode);
                    }
                }
                else
                {
                    // A missing result node is passed on as null; ProcessPropertyRequest answers
                    // 204 for a DELETE and throws ItemNotFoundException for other methods.
                    oDataResponse = ProcessPropertyRequest(resultNode);
                }

                if (_oDataRules.RequestHttpMethod != HttpRequestMethod.Get)
                {
                    // To get type and id of the entity we request parent element of the result node
                    string[] resultSegmentWords = resultXPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                    // Dropping the last XPath step gives the owning Item; for example
                    // "//Result/Item/name" splits into Result, Item and name, and rejoins as
                    // "//Result/Item".
                    string parentItemXPath = "//" + string.Join("/", resultSegmentWords.Take(resultSegmentWords.Length - 1));

                    if (innovatorResponseDocument.SelectSingleNode(parentItemXPath) is XmlElement entityNodeElement)
                    {
                        // The header value is the service root followed by type('id'), the same
                        // shape used for Location and OData-EntityId throughout this class.
                        oDataResponse.Headers.Add("OData-EntityId", string.Format(CultureInfo.InvariantCulture, "{0}{1}('{2}')", _oDataRules.ServiceRootUrl.ToString(), entityNodeElement.GetAttribute("type"), entityNodeElement.GetAttribute("id")));
                    }
                }
            }
            else if ((lastSegment.SegmentType == SegmentType.ItemType) && !lastSegment.HasKey)
            {
                // An unkeyed item type segment means a collection read, except that a POST creates
                // one entity and the response holds only that new item.
                XmlNodeList result = innovatorResponseDocument.SelectNodes(resultXPath);
                if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Post)
                {
                    // XmlNodeList returns null for an index past the end, so an empty result
                    // reaches ProcessItemRequest as null, which throws ArgumentException for a
                    // POST.
                    oDataResponse = ProcessItemRequest((XmlElement)result[0], lastSegment.SegmentName, entityDidNotExistBeforeTheRequest);
                }
                else
                {
                    oDataResponse = ProcessCollectionRequest(result, lastSegment.SegmentName);
                }
            }
            else if ((lastSegment.SegmentType == SegmentType.ItemType) && lastSegment.HasKey)
            {
                // A keyed segment addresses one entity; a null node is passed on and handled per
                // HTTP method in ProcessItemRequest.
                XmlNode resultNode = innovatorResponseDocument.SelectSingleNode(resultXPath);
                oDataResponse = ProcessItemRequest((XmlElement)resultNode, lastSegment.SegmentName, entityDidNotExistBeforeTheRequest);
            }
            else if (lastSegment.SegmentType == SegmentType.Method)
            {
                oDataResponse = ProcessMethodRequest(innovatorResponseDocument);
            }
            else if (lastSegment.SegmentName.Equals("$count", StringComparison.OrdinalIgnoreCase))
            {
                // The count comes from the result node's itemmax attribute, and a missing node
                // yields 0; if the node exists without itemmax, GetAttribute returns an empty
                // string and int.Parse throws FormatException.
                var resultNode = (XmlElement)innovatorResponseDocument.SelectSingleNode(resultXPath);
                int totalResultCountNumber = 0;
                if (resultNode != null)
                {
                    totalResultCountNumber = int.Parse(resultNode.GetAttribute("itemmax"), NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                oDataResponse = new TextResponse(totalResultCountNumber.ToString(CultureInfo.InvariantCulture), 200);
            }
            else if (lastSegment.SegmentName.Equals("$value", StringComparison.OrdinalIgnoreCase))
            {
                var resultNode = (XmlElement)innovatorResponseDocument.SelectSingleNode(resultXPath);
                if (resultNode != null)
                {
                    // Any is_null attribute, whatever its value, or a return=minimal preference
                    // gives an empty 204 instead of the raw text.
                    if (resultNode.Attributes["is_null"] != null || _oDataRules.Preferences.Return == ReturnPreference.Minimal)
                    {
                        oDataResponse = new TextResponse(string.Empty, 204);
                    }
                    else
                    {
                        oDataResponse = new TextResponse(resultNode.InnerText, 200);
                    }
                    // For modifying requests the response also identifies the owning entity
                    // through OData-EntityId, derived from the parent of the result node as in the
                    // property branch.
                    if (_oDataRules.RequestHttpMethod != HttpRequestMethod.Get)
                    {
                        // To get type and id of the entity we request parent element of the result node
                        string[] resultWords = resultXPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                        string parentItemXPath = "//" + string.Join("/", resultWords.Take(resultWords.Length - 1));

                        if (innovatorResponseDocument.SelectSingleNode(parentItemXPath) is XmlElement entityNodeElement)
                        {
                            oDataResponse.Headers.Add("OData-EntityId", string.Format(CultureInfo.InvariantCulture, "{0}{1}('{2}')", _oDataRules.ServiceRootUrl.ToString(), entityNodeElement.GetAttribute("type"), entityNodeElement.GetAttribute("id")));
                        }
                    }
                }
                else
                {
                    // Unlike $count, a missing node for $value is an error rather than an empty
                    // answer.
                    throw new ItemNotFoundException("The request resource is not found.");
                }
            }
            else if (lastSegment.SegmentName.Equals("$ref", StringComparison.OrdinalIgnoreCase))
            {
                oDataResponse = ProcessReferenceRequest(innovatorResponseDocument);
            }
            else
            {
                // Any other segment name, such as another system segment, is rejected here instead
                // of producing an empty response.
                throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "System segment with name \"{0}\" not implemented yet", lastSegment.SegmentName));
            }
            return oDataResponse;
        }

        /// <summary>
        /// Chooses the response by HTTP method first, so the order of these checks decides which
        /// rule wins: DELETE, then POST or upsert, then keyed PATCH with no item, then the
        /// not-found check, then PATCH or PUT with return=minimal, and finally a full 200
        /// representation.
        /// </summary>
        internal IODataResponse ProcessItemRequest(XmlElement itemElement, string itemtypeName, bool entityDidNotExistBeforeTheRequest)
        {
            // After a successful delete the item must be gone, so a null element means success and
            // any returned element is treated as a failed delete.
            if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Delete)
            {
                if (itemElement == null)
                {
                    return new TextResponse(string.Empty, 204);
                }
                throw new ArgumentException("An Error has occurred during deleting entity");
            }
            if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Post || _oDataRules.IsUpsertRequest)
            {
                if (itemElement == null)
                {
                    throw new ArgumentException("An Error has occurred during creating entity.");
                }
                StringBuilder jsonPortionHead = new StringBuilder("{");
                InsertContextString(jsonPortionHead, itemtypeName, true);

                IODataResponse response;
                if (_oDataRules.Preferences.Return == ReturnPreference.Representation)
                {
                    string jsonString = jsonPortionHead.Append(
                        ProcessItemNode(itemElement, _oDataRules.QueryOptions, itemtypeName))
                                                       .Append('}').ToString();
                    // The && binds tighter than ||, so the status is 201 for a POST, for an
                    // insert-only upsert, or for an insert-or-update whose entity did not exist
                    // before; every other upsert returns 200.
                    int statusCode = _oDataRules.RequestHttpMethod == HttpRequestMethod.Post ||
                                     _oDataRules.UpsertRequestType == UpsertType.InsertOnly ||
                                     _oDataRules.UpsertRequestType == UpsertType.InsertOrUpdate && entityDidNotExistBeforeTheRequest
                                         ? 201
                                         : 200;
                    response = new JSONResponse(jsonString, statusCode, _isIeee754Compatible);
                    response.Headers.Add("Preference-Applied", "return=representation");
                }
                else
                {
                    // With return=minimal no body is sent; the client locates the entity only
                    // through the OData-EntityId and Location headers.
                    response = new TextResponse(string.Empty, 204);
                    response.Headers.Add("Preference-Applied", "return=minimal");
                    response.Headers.Add("OData-EntityId", string.Format(CultureInfo.InvariantCulture, "{0}{1}('{2}')", _oDataRules.ServiceRootUrl.ToString(), itemElement.GetAttribute("type"), itemElement.GetAttribute("id")));
                }
                // Location is added in both branches, built from the returned element's type and
                // id attributes, so a created entity is always addressable from the response.
                response.Headers.Add("Location", string.Format(CultureInfo.InvariantCulture, "{0}{1}('{2}')", _oDataRules.ServiceRootUrl.ToString(), itemElement.GetAttribute("type"), itemElement.GetAttribute("id")));
                return response;
            }
            // A PATCH on a keyed last segment in a path of more than one segment may return no
            // item, and that is accepted as a bodiless success instead of falling through to the
            // not-found error below.
            if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Patch && itemElement == null
                && _oDataRules.ResourceSegments.Last().HasKey && _oDataRules.ResourceSegments.Count > 1)
            {
                return new TextResponse(string.Empty, 204);
            }
            if (itemElement == null)
            {
                throw new ItemNotFoundException("The request resource is not found.");
            }
            if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Patch || _oDataRules.RequestHttpMethod == HttpRequestMethod.Put)
            {
                // PATCH and PUT honor return=minimal; with any other preference they fall through
                // and return the full representation with status 200.
                if (_oDataRules.Preferences.Return == ReturnPreference.Minimal)
                {
                    var response = new TextResponse(string.Empty, 204);
                    response.Headers.Add("Preference-Applied", "return=minimal");
                    response.Headers.Add("OData-EntityId", string.Format(CultureInfo.InvariantCulture, "{0}{1}('{2}')", _oDataRules.ServiceRootUrl.ToString(), itemElement.GetAttribute("type"), itemElement.GetAttribute("id")));
                    return response;
                }
            }
            var stringBuilder = new StringBuilder("{");
            InsertContextString(stringBuilder, itemtypeName, true);
            // ProcessItemNode returns only the inner pairs of the object, so the braces and the
            // @odata.context entry are supplied here.
            stringBuilder.Append(ProcessItemNode(itemElement, _oDataRules.QueryOptions, itemtypeName)).Append('}');
            return new JSONResponse(stringBuilder.ToString(), 200, _isIeee754Compatible);
        }

        internal IODataResponse ProcessReferenceRequest(XmlDocument innovatorResponseDocument)
        {
            IODataResponse oDataResponse;
            if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Get)
            {
                // The segment before $ref decides between a collection of references and a single
                // one, so the path must contain at least two segments or the index is out of
                // range.
                Segment prevSegment = _oDataRules.ResourceSegments[_oDataRules.ResourceSegments.Count - 2];

                StringBuilder jsonPortionHead = new StringBuilder();
                StringBuilder resourcePathBuilder = new StringBuilder(_oDataRules.ServiceRootUrl.ToString());

                // Rebuilds the resource path from every segment except $ref; for example segments
                // Part('A'), Part BOM and $ref give root + "Part('A')/Part BOM/", and the trailing
                // slash is removed just after the loop.
                for (int i = 0; i < _oDataRules.ResourceSegments.Count - 1; i++)
                {
                    Segment currentSegment = _oDataRules.ResourceSegments[i];
                    if (currentSegment.SegmentType == SegmentType.ItemType)
                    {
                        if (currentSegment.HasKey)
                        {
                            resourcePathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}('{1}')/", currentSegment.SegmentName, currentSegment.KeyValue);
                        }
                        else
                        {
                            resourcePathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}/", currentSegment.SegmentName);
                        }
                    }
                    else
                    {
                        resourcePathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}/", currentSegment.SegmentName);
                    }

                }
                resourcePathBuilder.Length--;

                jsonPortionHead.Append('{');
                // For an unkeyed collection each reference appends the item's id to the collection
                // path, such as root + "Part('A')/Part BOM('B')", separated by commas except after
                // the last one.
                if ((prevSegment.SegmentType == SegmentType.ItemType) && !prevSegment.HasKey)
                {
                    if (_oDataRules.MetadataLevel != MetadataLevel.None)
                    {
                        jsonPortionHead.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.context\":\"{0}$metadata#Collection($ref)\",", _oDataRules.ServiceRootUrl.ToString());
                    }
                    jsonPortionHead.Append("\"value\":[");

                    XmlNodeList nodes = innovatorResponseDocument.SelectNodes(_oDataRules.ResultXPath);
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        jsonPortionHead.AppendFormat(CultureInfo.InvariantCulture, "{{\"@odata.id\":\"{0}('{1}')\"}}{2}", resourcePathBuilder, ((XmlElement)nodes[i]).GetAttribute("id"), i != nodes.Count - 1 ? "," : string.Empty);
                    }
                    jsonPortionHead.Append(']');
                }
                else
                {
                    var itemNode = (XmlElement)innovatorResponseDocument.SelectSingleNode(_oDataRules.ResultXPath);
                    // For a single reference any is_null attribute means there is nothing to point
                    // to, so the response is an empty 204 rather than a JSON body.
                    if (itemNode == null || itemNode.HasAttribute("is_null"))
                    {
                        // the instance does not have such property at all
                        return new TextResponse(string.Empty, 204);
                    }
                    if (_oDataRules.MetadataLevel != MetadataLevel.None)
                    {
                        jsonPortionHead.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.context\":\"{0}$metadata#$ref\",", _oDataRules.ServiceRootUrl.ToString());
                    }
                    // The single reference reuses the path built from the segments rather than the
                    // target item's own id.
                    jsonPortionHead.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.id\":\"{0}\"", resourcePathBuilder);
                }

                jsonPortionHead.Append('}');
                oDataResponse = new JSONResponse(jsonPortionHead.ToString(), 200);
            }
            else
            {
                var knownNode = (XmlElement)innovatorResponseDocument.SelectSingleNode(_oDataRules.ResultXPath);
                // A DELETE of a reference succeeds only when the node is gone or marked is_null; a
                // remaining value means the clearing failed.
                if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Delete)
                {
                    if (knownNode == null || knownNode.HasAttribute("is_null"))
                    {
                        oDataResponse = new TextResponse(string.Empty, 204);
                    }
                    else
                    {
                        throw new ArgumentException("An Error has occurred during clearing reference");
                    }
                }
                else
                {
                    // For PUT, POST or PATCH on $ref the reference must now hold a value; an
                    // absent or null-marked node is reported as a failed change.
                    if (knownNode == null || knownNode.HasAttribute("is_null"))
                    {
                        throw new ArgumentException("An Error has occurred during changing reference");
                    }
                    oDataResponse = new TextResponse(string.Empty, 204);
                }

                // To get type and id of the entity we request parent element of the result node
                string[] resultWords = _oDataRules.ResultXPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                string parentItemXPath = "//" + string.Join("/", resultWords.Take(resultWords.Length - 1));

                if (innovatorResponseDocument.SelectSingleNode(parentItemXPath) is XmlElement entityNodeElement)
                {
                    oDataResponse.Headers.Add("OData-EntityId", string.Format(CultureInfo.InvariantCulture, "{0}{1}('{2}')", _oDataRules.ServiceRootUrl.ToString(), entityNodeElement.GetAttribute("type"), entityNodeElement.GetAttribute("id")));
                }
            }
            return oDataResponse;
        }
        internal IODataResponse ProcessCollectionRequest(XmlNodeList itemsList, string itemtypeName)
        {
            var resultJson = new StringBuilder("{");
            InsertContextString(resultJson, itemtypeName, false);

            // The page size comes from the maxpagesize preference unless a $skiptoken is present,
            // whose own page size wins; zero or less means no paging.
            int maxPageSize = _oDataRules.Preferences.Maxpagesize;
            var result = _oDataRules.QueryOptions.SkipToken;
            if (result.HasValue)
            {
                maxPageSize = result.Value.MaxPageSize;
            }
            int itemsToProcessCount = itemsList.Count;
            // Only the first page is serialized; for example 25 items with a page size of 10
            // writes 10 items, while the nextLink check below still sees all 25.
            if (maxPageSize > 0 && itemsList.Count > maxPageSize)
            {
                itemsToProcessCount = maxPageSize;
            }

            if (_oDataRules.QueryOptions.Count)
            {
                string countPattern;
                if (_oDataRules.IEEE754Compatible)
                {
                    countPattern = "\"@odata.count\":\"{0}\",";
                    _isIeee754Compatible = true;
                }
                else
                {
                    countPattern = "\"@odata.count\":{0},";
                }

                // Item(0) is null for an empty list, and GetCountValue then falls back to the
                // number of items processed on this page.
                string countValue = GetCountValue((XmlElement)itemsList.Item(0), itemtypeName, itemsToProcessCount);

                resultJson.AppendFormat(CultureInfo.InvariantCulture, countPattern, countValue);
            }

            // Passes the full list length, not the truncated count, so a nextLink appears exactly
            // when items were cut off.
            InsertNextLinkIfNeeded(resultJson, string.Empty, itemtypeName, itemsList.Count, _oDataRules.QueryOptions);
            resultJson.Append("\"value\":[");

            for (int i = 0; i < itemsToProcessCount; i++)
            {
                var itemNode = (XmlElement)itemsList[i];
                // Items marked is_null are skipped. Each written item ends with a comma, and the
                // last one is trimmed after the loop.
                if (!itemNode.HasAttribute("is_null"))
                {
                    resultJson.AppendFormat(CultureInfo.InvariantCulture, "{{{0}}},", ProcessItemNode(itemNode, _oDataRules.QueryOptions));
                }
            }

            // When no item was written the last character is '[' and nothing is trimmed, giving an
            // empty array.
            if (resultJson[resultJson.Length - 1] == ',')
            {
                --resultJson.Length;
            }
            resultJson.Append("]}");
            return new JSONResponse(resultJson.ToString(), 200, _isIeee754Compatible);
        }
        /// <summary>
        /// Returns a single primitive property as {"value":...}; the is_null attribute decides
        /// between not found ("0"), an empty 204 ("1") and a real value.
        /// </summary>
        internal IODataResponse ProcessPropertyRequest(XmlElement propertyElement)
        {
            if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Delete)
            {
                // A cleared property must come back absent or null-marked; otherwise a 400 JSON
                // error body is returned rather than an exception being thrown.
                if (propertyElement == null || propertyElement.HasAttribute("is_null"))
                {
                    return new TextResponse(string.Empty, 204);
                }
                const string message = "An Error has occurred during clearing property";
                string jsonString = FormatErrorMessage("BadRequest", message, true);
                return new JSONResponse(jsonString, 400);
            }
            // A PUT with return=minimal answers 204 before the node is checked, so even a missing
            // property yields success here.
            if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Put && _oDataRules.Preferences.Return == ReturnPreference.Minimal)
            {
                return new TextResponse(string.Empty, 204);
            }
            // An is_null value of "0" is treated like a missing property and reported as not
            // found.
            if (propertyElement == null || string.Equals(propertyElement.GetAttribute("is_null"), "0", StringComparison.Ordinal))
            {
                throw new ItemNotFoundException("The request resource is not found.");
            }
            if (string.Equals(propertyElement.GetAttribute("is_null"), "1", StringComparison.Ordinal))
            {
                return new TextResponse(string.Empty, 204);
            }
            // Property metadata is looked up through the parent Item's type attribute and the
            // element name, so the property element must sit directly inside its Item.
            string parentItemType = (propertyElement.ParentNode as XmlElement)?.GetAttribute("type");
            InnovatorPropertyInfo propertyInfo = _metadata.GetPropertiesForItemType(parentItemType)[propertyElement.Name];
            string format;
            // Integer and Float are written unquoted; Decimal is quoted only when IEEE754
            // compatibility is requested, and every other type is quoted as text.
            switch (propertyInfo.Type)
            {
                case InnovatorDataType.Integer:
                case InnovatorDataType.Float:
                    format = "\"value\":{0}";
                    break;
                case InnovatorDataType.Decimal:
                    if (_oDataRules.IEEE754Compatible)
                    {
                        format = "\"value\":\"{0}\"";
                        _isIeee754Compatible = true;
                    }
                    else
                    {
                        format = "\"value\":{0}";
                    }
                    break;
                default:
                    format = "\"value\":\"{0}\"";
                    break;
            }
            StringBuilder jsonBuilder = new StringBuilder("{");
            // The context path is taken from the element's position in the AML tree, not from the
            // resource path string.
            InsertContextString(jsonBuilder, Uri.UnescapeDataString(_oDataRules.ResourcePathString), propertyElement);
            jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, format, EscapeJSON(propertyElement.InnerText));
            jsonBuilder.Append('}');

            return new JSONResponse(jsonBuilder.ToString(), 200, _isIeee754Compatible);
        }
        /// <summary>
        /// Appends expanded relationship collections to result; each relationship item is
        /// serialized with the options of its own $expand entry when there is one, or with empty
        /// options otherwise.
        /// </summary>
        internal string ProcessRelationships(StringBuilder result, XmlElement itemNode, ref ICollection<string> presentsNavigationProperties, IQueryOptions queryOptions)
        {
            XmlElement relationshipsNode = itemNode["Relationships"];
            // Empty options stand in for relationship types that have no $expand entry of their
            // own.
            IQueryOptions defaultRelationshipQueryOptions = QueryOptions.Parse(new NameValueCollection());
            var relationshipsData = new Dictionary<string, List<string>>();
            if (relationshipsNode != null)
            {
                for (int i = 0; i < relationshipsNode.ChildNodes.Count; i++)
                {
                    var relationshipNode = (XmlElement)relationshipsNode.ChildNodes[i];
                    string relationshipType = relationshipNode.GetAttribute("type");
                    // Groups serialized relationship items by their type attribute, so the lists
                    // keep document order within each relationship type.
                    if (!relationshipsData.ContainsKey(relationshipType))
                    {
                        relationshipsData[relationshipType] = new List<string>();
                    }

                    var relationshipQueryOptions = queryOptions.Expand.ContainsKey(relationshipType)
                        ? queryOptions.Expand[relationshipType]
                        : defaultRelationshipQueryOptions;

                    relationshipsData[relationshipType].Add(ProcessItemNode(relationshipNode, relationshipQueryOptions));
                }
            }

            IEnumerable<string> expandPropertieseNames;

            // With $expand=* every relationship name of the item type is expanded; otherwise only
            // the $expand keys are, and keys that are not relationships are filtered out below.
            if (queryOptions.ExpandAll)
            {
                expandPropertieseNames = _metadata.GetRelationshipsNamesForItemType(itemNode.GetAttribute("type"));
            }
            else
            {
                expandPropertieseNames = queryOptions.Expand.Keys;
            }

            // The page size is taken from the top-level rules and skip token, not from the nested
            // $expand options.
            int maxPageSize = _oDataRules.Preferences.Maxpagesize;
            var result2 = _oDataRules.QueryOptions.SkipToken;
            if (result2.HasValue)
            {
                maxPageSize = result2.Value.MaxPageSize;
            }

            foreach (string property in expandPropertieseNames)
            {
                if (!queryOptions.Expand.TryGetValue(property, out IQueryOptions relatedQueryOptions))
                {
                    relatedQueryOptions = defaultRelationshipQueryOptions;
                }
                // The membership test ignores case, so a $expand key differing only in case from
                // the relationship name still counts, and the name is recorded so that absent
                // navigation metadata is not written for it again.
                if (_metadata.GetRelationshipsNamesForItemType(itemNode.GetAttribute("type")).Contains(property, StringComparer.OrdinalIgnoreCase))
                {
                    presentsNavigationProperties.Add(property);
                    // The total decides the nextLink, while the array holds at most one page; for
                    // example 12 relationships with a page size of 5 writes 5 entries plus a
                    // nextLink for type('id')/name.
                    int actualQuantity = relationshipsData.ContainsKey(property) ? relationshipsData[property].Count : 0;
                    int currentNesting = actualQuantity;
                    if(maxPageSize > 0 && currentNesting > maxPageSize)
                    {
                        currentNesting = maxPageSize;
                    }
                    InsertNextLinkIfNeeded(result, property, string.Format(CultureInfo.InvariantCulture, "{0}('{1}')/{2}", itemNode.GetAttribute("type"), itemNode.GetAttribute("id"), property), actualQuantity, relatedQueryOptions);
                    InsertMetadataForNavigationProperty(result, property, itemNode, relatedQueryOptions);
                    string displaynameForRel = _metadata.GetDisplayNameForRelationship(property, itemNode);
                    if (relatedQueryOptions.Count)
                    {
                        string countPattern;
                        if (_oDataRules.IEEE754Compatible)
                        {
                            countPattern = "\"{0}@odata.count\":\"{1}\",";
                            _isIeee754Compatible = true;
                        }
                        else
                        {
                            countPattern = "\"{0}@odata.count\":{1},";
                        }

                        // The count falls back to the number of entries written on this page when
                        // the item has no count attribute for the relationship.
                        string countValue = GetCountValue(itemNode, property, currentNesting);

                        result.AppendFormat(CultureInfo.InvariantCulture, countPattern, displaynameForRel, countValue);
                    }

                    result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":[", displaynameForRel);

                    // The loop index stays within the list because currentNesting never exceeds
                    // actualQuantity, and a positive value implies the relationship type has an
                    // entry.
                    if (currentNesting > 0)
                    {
                        for (int i = 0; i < currentNesting; i++)
                        {
                            string json = relationshipsData[property][i];
                            result.AppendFormat(CultureInfo.InvariantCulture, "{{{0}}},", json);
                        }
                        // Cut the last redundant char ","
                        --result.Length;
                    }
                    // The array is followed by a comma like every other pair, so ProcessItemNode's
                    // final trim covers it.
                    result.Append("],");
                }
            }
            return result.ToString();
        }
        internal string ProcessItemNode(XmlElement itemNode, IQueryOptions queryOptions)
        {
            return ProcessItemNode(itemNode, queryOptions, null);
        }
        /// <summary>
        /// Produces the inner pairs of one entity object without braces; the steps run in a fixed
        /// order: item metadata, declared or selected properties, relationships, properties unknown
        /// to metadata, then metadata for navigation properties not yet written.
        /// </summary>
        internal string ProcessItemNode(XmlElement itemNode, IQueryOptions queryOptions, string itemTypeName)
        {
            var result = new StringBuilder();
            // Shared with every helper, this list records navigation properties already written so
            // that InsertMetadataForAbsentNavigationProperties skips them.
            ICollection<string> presentsNavigationProperties = new List<string>();
            var processedProperties = new List<string>();
            InsertInnerMetadataForItem(result, itemNode, queryOptions);

            // Callers without a known type name fall back to the item's own type attribute.
            if(string.IsNullOrEmpty(itemTypeName))
            {
                itemTypeName = itemNode.GetAttribute("type");
            }
            // For a polymorphic type the concrete type is named in @odata.type from the itemtype
            // child's id, and properties are then read using the item's actual type attribute when
            // it has one.
            if (_metadata.IsPolymorphic(itemTypeName))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.type\":\"#{0}\",", _metadata.GetItemTypeNameById(itemNode["itemtype"].InnerText));
                string actualItemTypeName = itemNode.GetAttribute("type");
                if (!string.IsNullOrEmpty(actualItemTypeName))
                {
                    itemTypeName = actualItemTypeName;
                }
            }
            var itemTypePropertiesInfo = _metadata.GetPropertiesForItemType(itemTypeName);
            InnovatorPropertyInfo propertyInfo;

            IEnumerable<string> propertiesNamesList = GetPropertiesListForEnumeration(itemTypeName, queryOptions);

            // A non-empty enumeration list, made of selected or all declared properties, is
            // written in list order followed by the $expand names; relationship names are left for
            // ProcessRelationships.
            if (propertiesNamesList.Any())
            {
                propertiesNamesList = propertiesNamesList.Concat(GetExpandPropertiesNames(queryOptions, itemTypeName));
                processedProperties.AddRange(propertiesNamesList);

                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(itemNode.OwnerDocument.NameTable);
                namespaceManager.AddNamespace("i18n", "http://www.aras.com/I18N");
                foreach (string propertyName in propertiesNamesList.Where(x => !_metadata.GetRelationshipsNamesForItemType(itemTypeName).Contains(x)))
                {
                    XmlElement propertyNode = itemNode[propertyName];
                    propertyInfo = GetInnovatorPropertyInfo(itemTypePropertiesInfo, propertyName, propertyNode);
                    // A multilingual property can appear several times, unprefixed and with the
                    // i18n prefix per language, so every child with that local name is written.
                    if (propertyInfo.Type == InnovatorDataType.MultilingualString)
                    {
                        var mlStringNodes = itemNode.SelectNodes(string.Format(CultureInfo.InvariantCulture,
                                                                              "./*[local-name()='{0}']",
                                                                              propertyName),
                                                                 namespaceManager);
                        foreach (XmlElement mlstringProperty in mlStringNodes)
                            ProcessPropertyNode(result, itemNode, propertyInfo, mlstringProperty, presentsNavigationProperties, queryOptions);

                        continue;
                    }
                    // A requested xproperty absent from the item is skipped entirely instead of
                    // being written as null.
                    if (propertyName.StartsWith("xp-", StringComparison.OrdinalIgnoreCase) && propertyNode == null)
                    {
                        continue;
                    }
                    ProcessPropertyNode(result, itemNode, propertyInfo, propertyNode, presentsNavigationProperties, queryOptions);
                }
            }
            else
            {
                processedProperties = new List<string>();
                var properetysAndXpropertiesNames = _metadata.GetPropertiesAndXPropertiesNamesForItemType(itemTypeName);
                // With an empty list the item's own children are written in document order,
                // limited to names known as properties or xproperties of the type.
                foreach (XmlElement propertyNode in itemNode.ChildNodes)
                {
                    string nodeName = propertyNode.LocalName;
                    if (properetysAndXpropertiesNames.Contains(nodeName))
                    {
                        ProcessPropertyNode(result, itemNode, itemTypePropertiesInfo[nodeName], propertyNode, presentsNavigationProperties, queryOptions);
                        processedProperties.Add(nodeName);
                    }
                }

                // Expanded properties not yet written as navigation properties are added next;
                // relationship names are skipped because ProcessRelationships writes them.
                foreach (string propertyName in GetExpandPropertiesNames(queryOptions, itemTypeName).Except(presentsNavigationProperties))
                {
                    if (_metadata.GetRelationshipsNamesForItemType(itemTypeName).Contains(propertyName)) continue;

                    XmlElement propertyNode = itemNode[propertyName];
                    propertyInfo = GetInnovatorPropertyInfo(itemTypePropertiesInfo, propertyName, propertyNode);
                    ProcessPropertyNode(result, itemNode, propertyInfo, propertyNode, presentsNavigationProperties, queryOptions);
                }
                processedProperties.AddRange(presentsNavigationProperties);
            }

            ProcessRelationships(result, itemNode, ref presentsNavigationProperties, queryOptions);
            ProcessAdditionalPropertiesOfItem(result, itemNode, itemTypePropertiesInfo, queryOptions, processedProperties, presentsNavigationProperties);
            InsertMetadataForAbsentNavigationProperties(result, itemNode, presentsNavigationProperties, queryOptions);
            // Every helper leaves a trailing comma, so exactly one is removed here; an item that
            // produced nothing returns an empty string.
            if (result.Length > 0 && result[result.Length - 1] == ',')
            {
                --result.Length;
            }

            return result.ToString();
        }

        /// <summary>
        /// Explicit $expand keys are mapped to the metadata's spelling, compared without case; with
        /// $expand=* all item-valued property names of the type are returned.
        /// </summary>
        private IEnumerable<string> GetExpandPropertiesNames(IQueryOptions queryOptions, string itemTypeName)
        {
            HashSet<string> allItemTypePropertiesNames = _metadata.GetPropertiesAndXPropertiesNamesForItemType(itemTypeName).ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (!queryOptions.ExpandAll)
            {
                return queryOptions.Expand.Keys.Select(propertyName => SelectStatement.GetPropertyNameWithCorrectCase(propertyName, allItemTypePropertiesNames));
            }
            return _metadata.GetItemPropertiesNamesForItemType(itemTypeName);
        }

        /// <summary>
        /// Properties missing from metadata get a synthetic description: Item when the node wraps a
        /// nested Item, otherwise Text, so &lt;foo&gt;&lt;Item/&gt;&lt;/foo&gt; is treated as a
        /// navigation property.
        /// </summary>
        private static InnovatorPropertyInfo GetInnovatorPropertyInfo(IDictionary<string, InnovatorPropertyInfo> propertiesInfo, string propertyName,
                                                                      XmlElement propertyNode)
        {
            if (propertiesInfo.ContainsKey(propertyName))
            {
                return propertiesInfo[propertyName];
            }
            InnovatorDataType inferredInnovatorDataType = InnovatorDataType.Text;
            if (propertyNode?["Item"] != null)
            {
                inferredInnovatorDataType = InnovatorDataType.Item;
            }
            return new InnovatorPropertyInfo(propertyName, inferredInnovatorDataType);
        }
        /// <summary>
        /// Writes children that have no metadata entry, skipping Relationships and names already
        /// processed, so properties the server adds beyond the metadata still reach the client.
        /// </summary>
        internal void ProcessAdditionalPropertiesOfItem(StringBuilder result, XmlElement itemNode, IDictionary<string, InnovatorPropertyInfo> propertiesInfo, IQueryOptions queryOptions, IEnumerable<string> processedProperties, ICollection<string> presentsNavigationProperties)
        {
            foreach (XmlElement propertyNode in itemNode.ChildNodes)
            {
                string propertyName = propertyNode.LocalName;
                if (propertiesInfo.ContainsKey(propertyName) ||
                    string.Equals(propertyName, "Relationships", StringComparison.Ordinal) ||
                    processedProperties.Contains(propertyName))
                {
                    continue;
                }
                var propertyInfo = GetInnovatorPropertyInfo(propertiesInfo, propertyName, propertyNode);
                ProcessPropertyNode(result, itemNode, propertyInfo, propertyNode, presentsNavigationProperties, queryOptions);
            }
        }
        internal static void ProcessPropertyAttributes(StringBuilder result, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode)
        {
            if (propertyNode != null && !propertyInfo.Name.Equals("id", StringComparison.Ordinal))
            {
                const string attributeFormat = "\"{0}@aras.{1}\":\"{2}\",";
                const string multilangAttributeFormat = "\"{0}@aras.{1}#aras.lang.{2}\":\"{3}\",";
                bool isMultilang = propertyInfo.Type == InnovatorDataType.MultilingualString && !string.IsNullOrEmpty(propertyNode.Prefix);
                string langCode = null;
                if (isMultilang)
                {
                    langCode = propertyNode.GetAttribute("xml:lang");
                }
                foreach (XmlAttribute attr in propertyNode.Attributes)
                {
                    if (!SystemAttributes.Contains(attr.Name, StringComparer.Ordinal))
                    {
                        if (isMultilang)
                        {
                            result.AppendFormat(CultureInfo.InvariantCulture, multilangAttributeFormat, propertyInfo.Name, attr.Name, langCode, EscapeJSON(attr.Value));
                        }
                        else
                        {
                            result.AppendFormat(CultureInfo.InvariantCulture, attributeFormat, propertyInfo.Name, attr.Name, EscapeJSON(attr.Value));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns xproperty names first, then regular properties; with all properties or
        /// xproperties selected the full metadata sets are used, otherwise the $select entries are
        /// split by IsXProperty and mapped to the metadata's spelling.
        /// </summary>
        internal IEnumerable<string> GetPropertiesListForEnumeration(string itemTypeName, IQueryOptions queryOptions)
        {
            var allItemTypePropertiesNames = new HashSet<string>(_metadata.GetPropertiesNamesForItemType(itemTypeName), StringComparer.OrdinalIgnoreCase);

            IEnumerable<string> result;

            if (queryOptions.Select.SelectAllProps)
            {
                result = allItemTypePropertiesNames;
            }
            else
            {
                // The result is a deferred LINQ query, so it is evaluated each time the caller
                // enumerates it.
                result = queryOptions.Select.SelectProperties.Where(x => !x.IsXProperty).Select(x => SelectStatement.GetPropertyNameWithCorrectCase(x.Name, allItemTypePropertiesNames));
            }

            var itemTypeXPropertiesNames = new HashSet<string>(_metadata.GetXPropertiesNamesForItemType(itemTypeName), StringComparer.OrdinalIgnoreCase);

            if (queryOptions.Select.SelectAllXProps)
            {
                result = itemTypeXPropertiesNames.Concat(result);
            }
            else
            {
                result = queryOptions.Select.SelectProperties.Where(x => x.IsXProperty).Select(x => SelectStatement.GetPropertyNameWithCorrectCase(x.Name, itemTypeXPropertiesNames)).Concat(result);
            }
            return result;
        }
        /// <summary>
        /// Regular properties are written as values directly; xproperties can request, through
        /// $select flags, any mix of the value and its defined_as and permission_id annotations.
        /// </summary>
        internal void ProcessPropertyNode(StringBuilder result, XmlElement itemNode, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode, ICollection<string> presentsNavigationProperties, IQueryOptions queryOptions)
        {
            if (propertyInfo.IsXProperty == false)
            {
                ProcessPropertyValue(result, itemNode, propertyInfo, propertyNode, presentsNavigationProperties, queryOptions);
                return;
            }

            bool needsGetValue = true; 
            bool needGetDefinedAs = false;
            bool needGetPermissionId = false;

            // A named $select entry takes precedence; otherwise the xp-* wildcard entry supplies
            // the flags, and with no entry only the value is written.
            ISelectPropertyInfo xProperty = queryOptions.Select.SelectProperties.FirstOrDefault(x => x.Name.Equals(propertyInfo.Name, StringComparison.OrdinalIgnoreCase));

            if (xProperty == null && queryOptions.Select.SelectAllXProps)
            {
                xProperty = queryOptions.Select.SelectProperties.FirstOrDefault(x => x.Name.Equals("xp-*", StringComparison.OrdinalIgnoreCase));
            }

            if (xProperty != null)
            {
                needsGetValue = xProperty.NeedGetValue;
                needGetDefinedAs = xProperty.NeedGetDefinedAs;
                needGetPermissionId = xProperty.NeedGetPermissionId;
            }

            if (needsGetValue)
            {
                ProcessPropertyValue(result, itemNode, propertyInfo, propertyNode, presentsNavigationProperties, queryOptions);
            }

            if (needGetDefinedAs)
            {
                string definedAs;
                // A missing node or an empty attribute is written as JSON null, so the annotation
                // key is still present for every requested xproperty.
                if (propertyNode == null || string.IsNullOrEmpty(propertyNode.GetAttribute("defined_as")))
                {
                    definedAs = "null";
                }
                else
                {
                    definedAs = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", EscapeJSON(propertyNode.GetAttribute("defined_as")));
                }

                result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@aras.defined_as\":{1},", propertyInfo.Name, definedAs);
            }

            if (needGetPermissionId)
            {
                string permissionId;
                if (propertyNode == null || string.IsNullOrEmpty(propertyNode.GetAttribute("permission_id")))
                {
                    permissionId = "null";
                }
                else
                {
                    permissionId = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", EscapeJSON(propertyNode.GetAttribute("permission_id")));
                }

                result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@aras.permission_id\":{1},", propertyInfo.Name, permissionId);
            }
        }
        internal void ProcessPropertyValue(StringBuilder result, XmlElement itemNode, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode, ICollection<string> presentsNavigationProperties, IQueryOptions queryOptions)
        {
            // Attribute annotations are written before the value and even for restricted values.
            ProcessPropertyAttributes(result, propertyInfo, propertyNode);
            if ((propertyNode != null) && propertyNode.GetAttribute("is_null").Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@aras.restricted\":true,", propertyInfo.Name);
                return;
            }

            switch (propertyInfo.Type)
            {
                case InnovatorDataType.Item:
                    ProcessItemPropertyValue(result, itemNode, propertyInfo, propertyNode, presentsNavigationProperties, queryOptions);
                    break;
                case InnovatorDataType.MultilingualString:
                    ProcessMLStringPropertyValue(result, propertyInfo, propertyNode);
                    break;
                default:
                    // Item and multilingual properties handle null themselves; for every other
                    // type a missing node or any is_null attribute gives "name":null.
                    if (propertyNode == null || propertyNode.HasAttribute("is_null"))
                    {
                        ProcessNullPropertyValue(result, propertyInfo);
                        break;
                    }

                    switch (propertyInfo.Type)
                    {
                        case InnovatorDataType.Float:
                        case InnovatorDataType.Integer:
                            ProcessNumberPropertyValue(result, propertyInfo, propertyNode);
                            break;
                        case InnovatorDataType.Decimal:
                            ProcessLargeNumberPropertyValue(result, propertyInfo, propertyNode);
                            break;
                        case InnovatorDataType.Boolean:
                            ProcessBooleanPropertyValue(result, propertyInfo, propertyNode, _options.UseNativeFormatForBoolean);
                            break;
                        case InnovatorDataType.Date:
                            ProcessDatetimePropertyValue(result, propertyInfo, propertyNode, _options.FormatDateTimeWithTimeOffset, _options.RequestTimeZone);
                            break;
                        default:
                            DefaultProcessPropertyValue(result, propertyInfo, propertyNode);
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// An item-valued property is always recorded as a navigation property; when expanded it
        /// becomes a nested object, otherwise only keyed_name and id annotations are written, and
        /// those only when the property is selected.
        /// </summary>
        internal void ProcessItemPropertyValue(StringBuilder result, XmlElement itemNode, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode, ICollection<string> presentsNavigationProperties, IQueryOptions queryOptions)
        {
            presentsNavigationProperties.Add(propertyInfo.Name);
            InsertMetadataForNavigationProperty(result, propertyInfo.Name, itemNode, queryOptions);

            // Expanded item property
            if (queryOptions.ExpandAll || queryOptions.Expand.ContainsKey(propertyInfo.Name))
            {
                // An expanded property with no value is written as null, while an unexpanded one
                // with no value writes nothing at all.
                if (propertyNode == null || propertyNode.HasAttribute("is_null"))
                {
                    ProcessNullPropertyValue(result, propertyInfo);
                }
                else
                {
                    // get query options for processing expanded property
                    IQueryOptions relatedQueryOptions = queryOptions.Expand.ContainsKey(propertyInfo.Name)
                        ? queryOptions.Expand[propertyInfo.Name]
                        : QueryOptions.Parse(new NameValueCollection());

                    // The nested object is keyed by the element name and serialized as the
                    // property's data source type, so its own $select and $expand rules apply.
                    XmlElement relationshipItemNode = propertyNode["Item"];
                    // Process the expanded item
                    result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{{{1}}},",
                         propertyNode.Name, ProcessItemNode(relationshipItemNode, relatedQueryOptions, propertyInfo.DataSourceItemTypeName));
                }
                return;
            }

            if (propertyNode != null)
            {
                //Get values for id and keyed_name properties and process them separately.
                if (queryOptions.Select.SelectAllProps || queryOptions.Select.SelectProperties.FirstOrDefault(x => x.Name.Equals(propertyInfo.Name, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    if (propertyNode.HasAttribute("keyed_name"))
                    {
                        result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@aras.keyed_name\":\"{1}\",", propertyInfo.Name, EscapeJSON(propertyNode.GetAttribute("keyed_name")));
                    }
                    // The id comes from the nested Item's id attribute when present, otherwise
                    // from the node text, and an empty id is left out.
                    string idPropertyValue = propertyNode["Item"]?.GetAttribute("id") ?? propertyNode.InnerText;
                    if (!string.IsNullOrEmpty(idPropertyValue))
                    {
                        result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@aras.id\":\"{1}\",", propertyInfo.Name, EscapeJSON(idPropertyValue));
                    }
                }
            }
        }
        private static void ProcessMLStringPropertyValue(StringBuilder result, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode)
        {
            string value = propertyNode.HasAttribute("is_null") ? "null" : string.Format(CultureInfo.InvariantCulture, "\"{0}\"", EscapeJSON(propertyNode.InnerText));

            if (string.IsNullOrEmpty(propertyNode.Prefix))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{1},", propertyInfo.Name, value);
                if (!propertyNode.HasAttribute("is_null"))
                {
                    result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@aras.lang\":\"{1}\",", propertyInfo.Name, propertyNode.GetAttribute("xml:lang"));
                }
            }
            else
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@aras.lang.{1}\":{2},", propertyInfo.Name, propertyNode.GetAttribute("xml:lang"), value);
            }
        }
        private static void ProcessNumberPropertyValue(StringBuilder result, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode)
        {
            // The text is written unquoted, so it must already be a valid JSON number; escaping
            // leaves ordinary digits unchanged.
            result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{1},", propertyInfo.Name, EscapeJSON(propertyNode.InnerText));
        }
        /// <summary>
        /// Decimals are quoted only when IEEE754 compatibility is requested, so clients lacking
        /// exact decimal support receive strings; doing so also flags the response.
        /// </summary>
        private void ProcessLargeNumberPropertyValue(StringBuilder result, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode)
        {
            if (_oDataRules.IEEE754Compatible)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":\"{1}\",", propertyInfo.Name, EscapeJSON(propertyNode.InnerText));
                _isIeee754Compatible = true;
            }
            else
            {
                ProcessNumberPropertyValue(result, propertyInfo, propertyNode);
            }
        }
        /// <summary>
        /// In native format only the text "1" becomes true and every other text becomes false;
        /// otherwise the raw text is written as a quoted string.
        /// </summary>
        private static void ProcessBooleanPropertyValue(StringBuilder result, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode, bool useNativeFormatForBoolean)
        {
            string value = propertyNode.InnerText;
            string attributeFormat = "\"{0}\":\"{1}\",";
            if (useNativeFormatForBoolean)
            {
                value = string.Equals(value, "1", StringComparison.Ordinal) ? "true" : "false";
                attributeFormat = "\"{0}\":{1},";
            }

            result.AppendFormat(CultureInfo.InvariantCulture, attributeFormat, propertyInfo.Name, value);
        }
        private static void ProcessDatetimePropertyValue(StringBuilder result, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode, bool formatDateTimeWithTimeOffset, string timeZone)
        {
            string value = propertyNode.InnerText;
            // The stored value is read as local time in the request time zone and converted to
            // UTC; for example 10:00 in a zone two hours ahead of UTC is written as 08:00 with a Z
            // suffix.
            if (formatDateTimeWithTimeOffset)
            {
                DateTime dateTime = DateTime.Parse(value, CultureInfo.InvariantCulture);
                // With no time zone or the undefined-zone name the value is only reformatted,
                // gaining a Z without conversion; an unknown zone id makes FindSystemTimeZoneById
                // throw TimeZoneNotFoundException.
                if (!string.IsNullOrEmpty(timeZone) && !timeZone.Equals("UNDEFINED_TIMEZONE_NAME", StringComparison.OrdinalIgnoreCase))
                {
                    TimeZoneInfo clientTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
                    dateTime = TimeZoneInfo.ConvertTimeToUtc(dateTime, clientTimeZoneInfo);
                }
                value = dateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }

            result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":\"{1}\",", propertyInfo.Name, value);
        }
        private static void DefaultProcessPropertyValue(StringBuilder result, InnovatorPropertyInfo propertyInfo, XmlElement propertyNode)
        {
            // An id property may wrap a nested Item, in which case that Item's id child text is
            // used instead of the whole inner text.
            string value = propertyInfo.Name.Equals("id", StringComparison.Ordinal)
                ? propertyNode.SelectSingleNode("Item/id")?.InnerText ?? propertyNode.InnerText
                : propertyNode.InnerText;

            result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":\"{1}\",", propertyInfo.Name, EscapeJSON(value));
        }
        private static void ProcessNullPropertyValue(StringBuilder result, InnovatorPropertyInfo propertyInfo)
        {
            result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":null,", propertyInfo.Name);
        }
        /// <summary>
        /// Writes association and navigation links for every item property and relationship of the
        /// type that was not already written, so clients can still navigate to unexpanded ones.
        /// </summary>
        internal void InsertMetadataForAbsentNavigationProperties(StringBuilder result, XmlElement itemElement, IEnumerable<string> presentsNavigationProperties, IQueryOptions queryOptions)
        {
            IList<string> itemTypeProperties = _metadata.GetItemPropertiesAndRelationshipsNamesForItemType(itemElement.GetAttribute("type")).ToList();
            foreach (string property in itemTypeProperties.Except(presentsNavigationProperties))
            {
                InsertMetadataForNavigationProperty(result, property, itemElement, queryOptions);
            }
        }
        /// <summary>
        /// With full metadata the links are always written; with minimal metadata only for a
        /// property that is not expanded and is selected, where the name match here is
        /// case-sensitive.
        /// </summary>
        internal void InsertMetadataForNavigationProperty(StringBuilder result, string propertyName, XmlElement itemElement, IQueryOptions queryOptions)
        {
            //Metadata for navigation property is presented if metadataLevel is Full, or
            //if it is Minimal, the property is not expanded and the property is selected
            if (_oDataRules.MetadataLevel == MetadataLevel.Full ||
                (_oDataRules.MetadataLevel == MetadataLevel.Minimal &&
                    (
                        (!queryOptions.ExpandAll && !queryOptions.Expand.ContainsKey(propertyName))
                            && (queryOptions.Select.SelectAllProps || queryOptions.Select.SelectProperties.FirstOrDefault(x => x.Name.Equals(propertyName, StringComparison.Ordinal)) != null))
                ))
            {
                string propertyOdataId = string.Format(CultureInfo.InvariantCulture, "{0}('{1}')/{2}", itemElement.GetAttribute("type"), itemElement.GetAttribute("id"), propertyName);
                string propertyNavigationLink = string.Format(CultureInfo.InvariantCulture, "{0}('{1}')/{2}/$ref", itemElement.GetAttribute("type"), itemElement.GetAttribute("id"), propertyName);

                // The association link addresses the reference (type('id')/name/$ref) and the
                // navigation link addresses the related entity itself.
                result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@odata.associationLink\":\"{1}\",\"{0}@odata.navigationLink\":\"{2}\",", propertyName, propertyNavigationLink, propertyOdataId);
            }
        }
        internal void InsertInnerMetadataForItem(StringBuilder result, XmlElement itemElement, IQueryOptions queryOptions)
        {
            switch (_oDataRules.MetadataLevel)
            {
                case MetadataLevel.Minimal:
                    {
                        // Minimal metadata adds @odata.id only when $select lists properties but
                        // not id, so the client can still identify the entity.
                        if (!queryOptions.Select.SelectAllProps && queryOptions.Select.SelectProperties.Count > 0)
                        {
                            if (queryOptions.Select.SelectProperties.FirstOrDefault(x => x.Name.Equals("id", StringComparison.OrdinalIgnoreCase)) == null)
                            {
                                result.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.id\":\"{0}('{1}')\",", itemElement.GetAttribute("type"), itemElement.GetAttribute("id"));
                            }
                        }
                    }
                    break;
                case MetadataLevel.Full:
                    {
                        result.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.type\":\"#{0}\",", itemElement.GetAttribute("type"));
                        result.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.id\":\"{0}('{1}')\",", itemElement.GetAttribute("type"), itemElement.GetAttribute("id"));
                        result.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.editLink\":\"{0}('{1}')\",", itemElement.GetAttribute("type"), itemElement.GetAttribute("id"));
                    }
                    break;
            }
            // File items also get a media read link ending in /$value and, when the mimetype child
            // is not empty, the media content type.
            if (_oDataRules.MetadataLevel != MetadataLevel.None && string.Equals(itemElement.GetAttribute("type"), "File", StringComparison.Ordinal))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.mediaReadLink\":\"{0}('{1}')/$value\",", itemElement.GetAttribute("type"), itemElement.GetAttribute("id"));
                string mimeType = BaseXml.GetNodeElement(itemElement, "mimetype");
                if (!string.IsNullOrEmpty(mimeType))
                {
                    result.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.mediaContentType\":\"{0}\",", mimeType);
                }
            }
        }
        internal void InsertNextLinkIfNeeded(StringBuilder result, string propName, string resourcePath, int actualQuantity, IQueryOptions queryOptions)
        {
            int maxPageSize = _oDataRules.Preferences.Maxpagesize;
            if (_oDataRules.QueryOptions.SkipToken.HasValue)
            {
                maxPageSize = _oDataRules.QueryOptions.SkipToken.Value.MaxPageSize;
            }
            if (maxPageSize > 0 && actualQuantity > maxPageSize)
            {
                // Carries every other raw query option into the link and drops the old $skiptoken;
                // for example $top=50 yields root + resourcePath + "?$top=50&$skiptoken=" followed
                // by the next token.
                string otherQueryOptions = string.Join("&", queryOptions.RawQueryOptionsCollection.AllKeys.Where(x => !x.Equals("$skiptoken", StringComparison.Ordinal))
                                                                       .Select(x => x + "=" + queryOptions.RawQueryOptionsCollection[x]));

                if (!string.IsNullOrWhiteSpace(otherQueryOptions))
                {
                    otherQueryOptions += "&";
                }

                // Without an incoming skip token the link starts a new one at offset 0 with the
                // current page size.
                SkipToken skipToken = queryOptions.SkipToken.HasValue? queryOptions.SkipToken.GetValueOrDefault(): new SkipToken(0, maxPageSize);

                string nextLink = string.Format(CultureInfo.InvariantCulture, "{0}{1}?{2}$skiptoken={3}",
                                                _oDataRules.ServiceRootUrl.ToString(),
                                                resourcePath, otherQueryOptions, skipToken.GetTokenForNextLink());

                result.AppendFormat(CultureInfo.InvariantCulture, "\"{0}@odata.nextLink\":\"{1}\",", propName, nextLink);
            }
        }

        /// <summary>
        /// Method results pass through MethodBodyConverter; the output is labelled JSON only when
        /// it parses as a JSON object, and otherwise it is returned as text with status 200.
        /// </summary>
        internal static IODataResponse ProcessMethodRequest(XmlDocument responseDocument)
        {
            string response = MethodBodyConverter.ToJSON(responseDocument);
            if (IsValidJSONString(response))
            {
                return new JSONResponse(response, 200);
            }
            return new TextResponse(response, 200);
        }
        /// <summary>
        /// Rebuilds an OData path from an element's position; for example a name element in an Item
        /// of type Part with id A directly under Result gives "Part('A')/name".
        /// </summary>
        internal static string GetResourcePathByAmlTree(XmlElement element)
        {
            string resourcePath;
            if (element.Name.Equals("Item", StringComparison.Ordinal))
            {
                resourcePath = element.GetAttribute("type");
            }
            else
            {
                var resourceElement = element.ParentNode as XmlElement;
                var resourcePathBuilder = new List<string>(new[] { element.Name });

                while (resourceElement != null)
                {
                    if (resourceElement.Name.Equals("Result", StringComparison.Ordinal))
                    {
                        break;
                    }
                    // Only Items directly under Relationships or Result become type('id') steps;
                    // an Item nested in a property is skipped so the property name stands for it,
                    // as in "Part('A')/owned_by_id/name".
                    if (resourceElement.Name.Equals("Item", StringComparison.Ordinal) &&
                        (resourceElement.ParentNode.Name.Equals("Relationships", StringComparison.Ordinal) ||
                         resourceElement.ParentNode.Name.Equals("Result", StringComparison.Ordinal)))
                    {
                        resourcePathBuilder.Add(string.Format(CultureInfo.InvariantCulture, "{0}('{1}')",
                                                              resourceElement.GetAttribute("type"),
                                                              resourceElement.GetAttribute("id")));
                    }
                    else if (!resourceElement.Name.Equals("Item", StringComparison.Ordinal) &&
                             !resourceElement.Name.Equals("Relationships", StringComparison.Ordinal))
                    {
                        resourcePathBuilder.Add(resourceElement.Name);
                    }

                    resourceElement = resourceElement.ParentNode as XmlElement;
                }

                // Steps are collected from the element upward, so the list is reversed to read
                // from the root down.
                resourcePathBuilder.Reverse();
                resourcePath = string.Join("/", resourcePathBuilder);
            }
            return resourcePath;
        }
        /// <summary>
        /// Does nothing without metadata; otherwise the context path is derived from the element's
        /// place in the AML tree.
        /// </summary>
        internal void InsertContextString(StringBuilder result, string resourcePath, XmlElement itemElement, bool isEntity = false)
        {
            if (_oDataRules.MetadataLevel != MetadataLevel.None)
            {
                string resourcePathBuilder = GetResourcePathByAmlTree(itemElement);
                InsertContextString(result, resourcePathBuilder, isEntity);
            }
        }
        internal void InsertContextString(StringBuilder result, string resourcePath, bool isEntity = false)
        {
            if (_oDataRules.MetadataLevel != MetadataLevel.None)
            {
                // by OData standard 'Properties' should be sorted in the same sequence as in the query
                if (_oDataRules.QueryOptions.Select.SelectProperties.Count > 0)
                {
                    string[] properties = { _oDataRules.QueryOptions.Select.RawContent };
                    resourcePath = string.Format(CultureInfo.InvariantCulture, "{0}({1})", resourcePath, string.Join(",", properties));
                }
                resourcePath = Uri.EscapeUriString(resourcePath);
                result.AppendFormat(CultureInfo.InvariantCulture, "\"@odata.context\":\"{0}$metadata#{1}{2}\",", _oDataRules.ServiceRootUrl, resourcePath, (isEntity ? "/$entity" : string.Empty));
            }
        }
        /// <summary>
        /// With isJson true the result is a complete object,
        /// {"error":{"code":"BadRequest","message":"..."}}; otherwise it is a bare pair for
        /// embedding in a larger object.
        /// </summary>
        internal static string FormatErrorMessage(string errorCode, string errorDescription, bool isJson)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "{2}\"error\":{{\"code\":\"{0}\",\"message\":\"{1}\"}}{3}", errorCode,
                                 EscapeJSON(errorDescription), isJson ? "{" : string.Empty,
                                 isJson ? "}" : string.Empty);
        }
        /// <summary>
        /// Null and empty strings both become empty; other text is escaped for use inside JSON
        /// quotes, and no surrounding quotes are added.
        /// </summary>
        internal static string EscapeJSON(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            return HttpUtility.JavaScriptStringEncode(data);
        }
        /// <summary>
        /// JObject.Parse accepts only an object, so a JSON array or scalar is reported as invalid
        /// and ends up as a text response.
        /// </summary>
        internal static bool IsValidJSONString(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }
            try
            {
                JObject.Parse(content);
            }
            catch (JsonReaderException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a count attribute named after the type with spaces turned into dots, such as
        /// "Part.BOM_count_query_value" for "Part BOM", and falls back to the number of items
        /// written when it is absent or empty.
        /// </summary>
        private static string GetCountValue(XmlElement itemNode, string itemTypeName, int itemsToProcessCount)
        {
            string countValue = itemNode?.GetAttribute(itemTypeName.Replace(" ", ".") + "_count_query_value");
            if (string.IsNullOrEmpty(countValue))
            {
                countValue = itemsToProcessCount.ToString(CultureInfo.InvariantCulture);
            }

            return countValue;
        }

        internal IODataRules ODataRules
        {
            get { return _oDataRules; }
        }

        private static readonly IEnumerable<string> SystemAttributes = new List<string>
                                                                           {"is_null", "keyed_name", "type", "lang", "xml:lang", "id", "typeId", "permission_id", "defined_as", "explicit"};
    }
}
