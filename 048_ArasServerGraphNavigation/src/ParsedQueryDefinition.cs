using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Aras.IOM;
using Aras.QueryBuilder;

namespace Aras.Server.GraphNavigation
{
    /// <summary>
    /// A qry_QueryDefinition item read into query items and references that stay tied to the
    /// qry_QueryItem and qry_QueryReference items they come from, so the definition can be trimmed
    /// and extended before it is run. The root query item comes first in QueryItemsByRefId; the
    /// start reference (no parent) is among the root's incoming references.
    /// </summary>
    internal class ParsedQueryDefinition
    {
        private const string ReferencePathProperty = "QB_query_reference_path";
        private const string ReferenceRefIdProperty = "QB_query_reference_ref_id";

        public Item QueryDefinitionItem { get; }
        public QueryReference RootQueryReference { get; }
        public IDictionary<QueryItem, Item> QueryItemsMapping { get; } = new Dictionary<QueryItem, Item>();
        public IDictionary<QueryReference, Item> QueryReferencesMapping { get; } = new Dictionary<QueryReference, Item>();
        public IDictionary<string, QueryItem> QueryItemsByRefId { get; } = new Dictionary<string, QueryItem>(StringComparer.Ordinal);
        public IDictionary<string, QueryItem> QueryItemsByAlias { get; } = new Dictionary<string, QueryItem>(StringComparer.Ordinal);
        public IDictionary<string, QueryReference> QueryReferenceByRefId { get; } = new Dictionary<string, QueryReference>(StringComparer.Ordinal);
        public IDictionary<string, string> QueryItemsConditionsByRefId { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Per reference; "propertyPairs" holds the joins of its condition, parent property to
        /// child property, when it has any.
        /// </summary>
        public IDictionary<QueryReference, IDictionary<string, object>> QueryReferencesConditionsData { get; } = new Dictionary<QueryReference, IDictionary<string, object>>();

        /// <summary>Node definitions by the alias of their start query item.</summary>
        public IDictionary<string, GraphNodeDefinition> NodeDefinitionsMapping { get; } = new Dictionary<string, GraphNodeDefinition>(StringComparer.Ordinal);

        public ParsedQueryDefinition(Item queryDefinitionItem)
        {
            QueryDefinitionItem = queryDefinitionItem;
            var referenceItems = queryDefinitionItem.getRelationships("qry_QueryReference").Enumerate().ToList();
            var rootReferenceItem = referenceItems.First(item => string.IsNullOrEmpty(item.getProperty("parent_ref_id")));
            var rootRefId = rootReferenceItem.getProperty("child_ref_id");

            foreach (var item in queryDefinitionItem.getRelationships("qry_QueryItem").Enumerate()
                         .OrderBy(item => item.getProperty("ref_id") == rootRefId ? 0 : 1))
            {
                var queryItem = new QueryItem
                {
                    Alias = item.getProperty("alias"),
                    ItemTypeId = item.getProperty("item_type"),
                    RefId = item.getProperty("ref_id")
                };
                QueryItemsMapping[queryItem] = item;
                QueryItemsByRefId[queryItem.RefId] = queryItem;
                QueryItemsByAlias[queryItem.Alias] = queryItem;
                QueryItemsConditionsByRefId[queryItem.RefId] = item.getProperty("filter_xml");
            }

            foreach (var item in referenceItems)
            {
                var parentRefId = item.getProperty("parent_ref_id");
                var reference = new QueryReference
                {
                    RefId = item.getProperty("ref_id"),
                    ParentQueryItem = string.IsNullOrEmpty(parentRefId) ? null : QueryItemsByRefId[parentRefId],
                    ChildQueryItem = QueryItemsByRefId[item.getProperty("child_ref_id")]
                };
                reference.ParentQueryItem?.OutgoingReferences.Add(reference);
                reference.ChildQueryItem.IncomingReferences.Add(reference);

                var conditionData = new Dictionary<string, object>();
                var propertyPairs = GetPropertyPairs(item, parentRefId, reference.ChildQueryItem.RefId);
                if (propertyPairs.Count > 0)
                {
                    conditionData["propertyPairs"] = propertyPairs;
                    reference.IsReferencingItem = IsReferencing(propertyPairs.First());
                }

                QueryReferencesConditionsData[reference] = conditionData;
                QueryReferencesMapping[reference] = item;
                QueryReferenceByRefId[reference.RefId] = reference;
                if (item == rootReferenceItem || item.node == rootReferenceItem.node)
                {
                    RootQueryReference = reference;
                }
            }
        }

        /// <summary>
        /// Makes every query item select the reference path and parent reference id, which graph
        /// building reads from the result items.
        /// </summary>
        public void AddMissingReferencePathProperties()
        {
            foreach (var item in QueryItemsMapping.Values)
            {
                var selected = item.getRelationships("qry_QueryItemSelectProperty").Enumerate()
                    .Select(property => property.getProperty("property_name")).ToList();
                foreach (var propertyName in new[] { ReferencePathProperty, ReferenceRefIdProperty })
                {
                    if (!selected.Contains(propertyName, StringComparer.OrdinalIgnoreCase))
                    {
                        var selectProperty = QueryDefinitionItem.newItem("qry_QueryItemSelectProperty");
                        selectProperty.setProperty("property_name", propertyName);
                        item.addRelationship(selectProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Every chain of outgoing references from the start item to the end item that uses no
        /// reference twice and passes no other item twice.
        /// </summary>
        public static IEnumerable<IList<QueryReference>> FindAllPaths(QueryItem startQueryItem, QueryItem endQueryItem)
        {
            var result = new List<IList<QueryReference>>();
            FindPaths(startQueryItem, endQueryItem, new List<QueryReference>(), new HashSet<QueryItem> { startQueryItem }, result);
            return result;
        }

        private static void FindPaths(QueryItem current, QueryItem end, List<QueryReference> path, HashSet<QueryItem> visited, List<IList<QueryReference>> result)
        {
            foreach (var reference in current.OutgoingReferences.Where(reference => !path.Contains(reference)))
            {
                var nextPath = new List<QueryReference>(path) { reference };
                if (reference.ChildQueryItem.Equals(end))
                {
                    result.Add(nextPath);
                }
                else if (visited.Add(reference.ChildQueryItem))
                {
                    FindPaths(reference.ChildQueryItem, end, nextPath, visited, result);
                    visited.Remove(reference.ChildQueryItem);
                }
            }
        }

        /// <summary>
        /// The eq joins of a reference condition between a property of the parent (named through
        /// query_items_xpath) and one of the child.
        /// </summary>
        private static Dictionary<string, string> GetPropertyPairs(Item referenceItem, string parentRefId, string childRefId)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            var filter = referenceItem.getProperty("filter_xml");
            if (string.IsNullOrEmpty(parentRefId) || string.IsNullOrWhiteSpace(filter))
            {
                return result;
            }

            foreach (var eq in XElement.Parse(filter).DescendantsAndSelf("eq"))
            {
                var properties = eq.Elements("property").ToList();
                if (properties.Count != 2)
                {
                    continue;
                }

                var owners = properties.Select(property => OwnerRefId(referenceItem, property, childRefId)).ToList();
                var parentIndex = owners.IndexOf(parentRefId);
                var childIndex = owners.IndexOf(childRefId);
                if (parentIndex >= 0 && childIndex >= 0 && parentIndex != childIndex)
                {
                    result[(string)properties[parentIndex].Attribute("name")] = (string)properties[childIndex].Attribute("name");
                }
            }

            return result;
        }

        private static string OwnerRefId(Item referenceItem, XElement property, string childRefId)
        {
            var xpath = (string)property.Attribute("query_items_xpath");
            if (string.IsNullOrEmpty(xpath))
            {
                return childRefId;
            }

            return (referenceItem.node.SelectSingleNode(xpath) as XmlElement)?["ref_id"]?.InnerText;
        }

        /// <summary>
        /// A reference is walked against the direction of the link when the child points at the
        /// parent (parent id joined to a child property other than source_id), or when the parent
        /// relationship is left through its source_id.
        /// </summary>
        private static bool IsReferencing(KeyValuePair<string, string> pair)
        {
            return pair.Key == "id" && pair.Value != "id" && pair.Value != "source_id"
                || pair.Key == "source_id" && pair.Value == "id";
        }
    }
}
