/*
 * Adds $count results to an XML server response after the main query has run. For a collection
 * segment with no key, it sends a separate count-only AML get and stores the number as an
 * attribute on the first result node. When the response has no result node, it first creates an
 * empty placeholder node to carry the count. It then walks every result item, and their
 * Relationships recursively, adding count attributes for expanded relationships that request one.
 * Each count is its own request through the request executor, narrowed by the query's filter tree
 * and, when a parent id is known, by source_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.Core;

namespace Aras.Server.OData
{
    internal class CountQueryOptionProcessor
    {
        /// <summary>
        /// Options parsed from an empty query, with no expand and no count, used for relationships
        /// not named in $expand so their nested nodes are still visited without counting.
        /// </summary>
        private readonly IQueryOptions emptyQueryOptions = QueryOptions.Parse(new System.Collections.Specialized.NameValueCollection());
        private const string CountValueSuffix = "_count_query_value";
        private readonly IODataRules _oDataRules;
        private readonly IODataMetadata _metadata;
        private readonly IInnovatorRequestsExecutor _requestExecutor;
        private readonly AMLBuilder _amlBuilder;

        internal CountQueryOptionProcessor(
            IODataRules oDataRules,
            IODataMetadata metadata,
            IInnovatorRequestsExecutor requestExecutor,
            AMLBuilder amlBuilder)
        {
            _oDataRules = oDataRules;
            _metadata = metadata;
            _requestExecutor = requestExecutor;
            _amlBuilder = amlBuilder;
        }

        /// <summary>
        /// A response with any SOAP fault is left unchanged, and counts are added only when the
        /// last segment is an item type.
        /// </summary>
        internal void SetCountQueryDataToResponse(ref XmlDocument innovatorResponseDocument)
        {
            if (Soap.HasAnyFault(innovatorResponseDocument))
            {
                return;
            }

            var lastSegment = _oDataRules.ResourceSegments.Last();

            if (lastSegment.SegmentType == SegmentType.ItemType)
            {
                var resultNodes = innovatorResponseDocument.SelectNodes(_oDataRules.ResultXPath);
                var queryOptions = _oDataRules.QueryOptions;

                // A count for the collection itself applies only when the last segment has no key.
                if (!lastSegment.HasKey && queryOptions.Count)
                {
                    var itemtypeName = lastSegment.SegmentName;
                    // When there are no result nodes, the missing nodes along ResultXPath are
                    // created so the count has an element to sit on.
                    var collectionNode = resultNodes.Count != 0
                                            ? resultNodes.Item(0) as XmlElement
                                            : CreateAbsentNodesForXPath(innovatorResponseDocument, _oDataRules.ResultXPath, itemtypeName);
                    // When the previous segment is a keyed item or a property, the collection
                    // belongs to a parent, so the id on the element two levels above limits the
                    // count by source_id.
                    var sourceId = HasPrelastSegmentKey(_oDataRules.ResourceSegments) ? BaseXml.GetNodeElement(collectionNode.ParentNode.ParentNode, "id") : null;
                    ProcessCollectionCountQuery(itemtypeName, queryOptions.Filter, sourceId, ref collectionNode);
                }

                // This runs even without a top-level count, because expanded relationships may
                // request their own counts.
                foreach (XmlElement resultNode in resultNodes)
                {
                    ProcessItemNode(resultNode, queryOptions);
                }
            }
        }

        /// <summary>
        /// Adds the count attribute to the first node of a collection
        /// </summary>
        private void ProcessCollectionCountQuery(string itemTypeName, IFilterTreeNode filter, string sourceId, ref XmlElement firstNode)
        {
            if (firstNode != null)
            {
                var count = GetCollectionCount(itemTypeName, sourceId, filter);
                firstNode.SetAttribute(CountQueryAttributeName(itemTypeName), count);
            }
        }

        private void ProcessItemNode(
            XmlElement itemNode,
            IQueryOptions queryOptions)
        {
            var relationships = itemNode["Relationships"];

            if (relationships != null)
            {
                // Child relationship items are processed first, each with the expand options
                // registered under its type name.
                foreach (XmlElement relationshipNode in relationships.ChildNodes)
                {
                    var relationshipName = relationshipNode.GetAttribute("type");
                    var relationshipOptions = queryOptions.Expand.ContainsKey(relationshipName) ? queryOptions.Expand[relationshipName] : this.emptyQueryOptions;

                    ProcessItemNode(relationshipNode, relationshipOptions);
                }
            }

            var itemType = itemNode.GetAttribute("type");
            var itemTypeRelationships = _metadata.GetRelationshipsNamesForItemType(itemType);
            var isExpandAll = false;
            IFilterTreeNode expandAllFilter = null;
            IEnumerable<string> itemRelationships;

            // With expand-all, every relationship the metadata lists for the item type is counted
            // under the "*" entry's count flag and filter; otherwise only relationships named both
            // in $expand and in the metadata are considered.
            if (queryOptions.ExpandAll)
            {
                var expandAllOptions = queryOptions.Expand["*"];

                isExpandAll = expandAllOptions.Count;
                expandAllFilter = expandAllOptions.Filter;
                itemRelationships = itemTypeRelationships;
            }
            else
            {
                itemRelationships = queryOptions.Expand.Keys.Intersect(itemTypeRelationships);
            }

            // The item's id limits each relationship count to rows whose source_id is this item.
            var sourceId = itemNode.GetAttribute("id");

            foreach (var relationshipName in itemRelationships)
            {
                var (isCountQuery, filter) = GetRelationshipCountFilterQueryOptions(relationshipName, isExpandAll, expandAllFilter, queryOptions);

                if (isCountQuery)
                {
                    var count = GetCollectionCount(relationshipName, sourceId, filter);
                    itemNode.SetAttribute(CountQueryAttributeName(relationshipName), count);
                }
            }
        }

        /// <summary>
        /// The expand-all flag takes precedence over a per-name entry; a relationship with neither
        /// yields (false, null), so no count is requested.
        /// </summary>
        private static (bool HasExpandCount, IFilterTreeNode Filter) GetRelationshipCountFilterQueryOptions(
            string relationshipName,
            bool isExpandAllCountQuery,
            IFilterTreeNode expandAllFilter,
            IQueryOptions queryOptions)
        {
            var isCountQuery = false;
            IFilterTreeNode filter = null;

            if (isExpandAllCountQuery)
            {
                isCountQuery = true;
                filter = expandAllFilter;
            }
            else if (queryOptions.Expand.TryGetValue(relationshipName, out var relationshipQueryOptions))
            {
                isCountQuery = relationshipQueryOptions.Count;
                filter = relationshipQueryOptions.Filter;
            }

            return (isCountQuery, filter);
        }

        /// <summary>
        /// Spaces are not allowed in XML names, so "Part BOM" becomes "Part.BOM_count_query_value".
        /// </summary>
        private static string CountQueryAttributeName(string itemTypeName) =>
            itemTypeName.Replace(" ", ".") + CountValueSuffix;

        /// <summary>
        /// Data EndPoint request
        /// </summary>
        private string GetCollectionCount(string itemTypeName, string sourceId, IFilterTreeNode filter)
        {
            // A single Item with action get and returnMode countOnly asks the server for the
            // number of matches instead of the items.
            var itemCountRequest = BaseXml.CreateNewXMLDocument();

            var itemNode = BaseXml.AppendNewNode(itemCountRequest, "Item");
            itemNode.SetAttribute("type", itemTypeName);
            itemNode.SetAttribute("action", "get");
            itemNode.SetAttribute("returnMode", "countOnly");

            if (filter != null)
            {
                _amlBuilder.ProcessFilterTree(ref itemNode, filter);
            }

            if (!string.IsNullOrEmpty(sourceId))
            {
                XmlItem.SetItemProperty(itemNode, "source_id", sourceId);
            }

            var innovatorResponse = _requestExecutor.ApplyAML(itemCountRequest, HttpRequestMethod.Get);

            if (Soap.HasAnyFault(innovatorResponse))
            {
                // A fault in the count request is thrown, unlike a fault in the main response,
                // which is left alone.
                throw new InnovatorServerException(innovatorResponse);
            }

            // Reads the value attribute of the itemmax event in the Message under the SOAP Body;
            // Envelope and Body may be in the SOAP namespace or have none. A missing node gives
            // null.
            var countNode = innovatorResponse.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Message/event[@name='itemmax']/@value");

            return countNode?.Value;
        }

        private static bool HasPrelastSegmentKey(ICollection<Segment> segments)
        {
            // With three segments the index is 1; with a single segment it is -1, and the result
            // is false.
            var prelastSegmentIndex = segments.Count - 2;

            if (prelastSegmentIndex >= 0)
            {
                var prelastSegment = segments.ElementAt(prelastSegmentIndex);

                return (prelastSegment.SegmentType == SegmentType.ItemType && prelastSegment.HasKey) ||
                        (prelastSegment.SegmentType == SegmentType.Property);
            }

            return false;
        }

        private static XmlElement CreateAbsentNodesForXPath(XmlDocument response, string resultXPath, string itemtypeName)
        {
            XmlElement absentNode = null;
            // For "/A/B/C" the parts are A, B and C. A is found anywhere in the document, then B
            // and C are looked up under the node before them and appended when missing. The last
            // node created gets the type and is_null="1" to mark an empty collection.
            var xPathParts = resultXPath.Trim('/').Split('/');
            var xpathToExpectedElement = $"//{xPathParts.First()}";
            XmlElement prevParsedNode = response.SelectSingleNode(xpathToExpectedElement) as XmlElement;

            foreach (var xPathPart in xPathParts.Skip(1))
            {
                var node = BaseXml.GetNodeIfExists(prevParsedNode, xPathPart, out _) as XmlElement;

                if (node == null)
                {
                    prevParsedNode = BaseXml.AppendNewNode(prevParsedNode, xPathPart);
                    absentNode = prevParsedNode;
                }
                else
                {
                    prevParsedNode = node;
                }
            }

            absentNode.SetAttribute("type", itemtypeName);
            absentNode.SetAttribute("is_null", "1");

            return absentNode;
        }
    }
}
