/*
 * Turns a query definition item into a tree of QueryItem nodes linked by QueryReference objects,
 * each with a condition parsed from its filter_xml. Parse works in passes. It first creates every
 * query item, keyed by ref_id. It then wires the references into the parents' outgoing lists and
 * the children's incoming lists and finds the root. Only then does it parse conditions, because a
 * property in one condition may belong to any other query item. When the definition has
 * parameters, constant texts are taken through ParameterResolver.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Aras.IOM;
using Aras.QueryBuilder.DataModel;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// Builds the query tree from a qry_QueryDefinition item: its qry_QueryItem relationships
    /// (alias, item_type, ref_id, filter_xml, select and sort properties), its qry_QueryReference
    /// relationships (ref_id, parent_ref_id, child_ref_id, filter_xml) and its qry_QueryParameter
    /// values, which are put into the constants of the conditions.
    /// </summary>
    internal class QueryDefinitionParser : IQueryDefinitionParser
    {
        /// <summary>
        /// Supplies, for each query item, the properties its conditions may name; CreateQueryItem
        /// fills AvailableProperties from it.
        /// </summary>
        private readonly IPropertiesProvider _propertiesProvider;

        public QueryDefinitionParser(IPropertiesProvider propertiesProvider)
        {
            _propertiesProvider = propertiesProvider;
        }

        /// <summary>
        /// When set, a property of a query item condition may name another query item through its
        /// query_items_xpath attribute; otherwise it always belongs to the item itself. Reference
        /// conditions always honour the attribute.
        /// </summary>
        public bool EnableQueryItemsXPathOnQueryItemProcessing { get; set; }

        /// <summary>
        /// Returns only the root. Every other query item is reached through the references hanging
        /// off it, so an item that no reference connects is parsed but cannot be reached from the
        /// result.
        /// </summary>
        public QueryDefinition Parse(Item itemDefinition)
        {
            var definition = GenerateNewQueryDefinition(itemDefinition);
            // Parameters are keyed by their name property, so ToDictionary throws when two
            // parameters share a name.
            var parameters = definition.getRelationships(ItemTypeNames.QueryParameter).Enumerate()
                .ToDictionary(p => p.getProperty("name"), p => p.getProperty("value"));
            // Without parameters the resolver stays null, and Text returns each constant's text as
            // written.
            var resolver = parameters.Count > 0 ? new ParameterResolver(parameters) : null;

            // Both tables are keyed by ref_id, so Add throws on a duplicate ref_id. itemNodes
            // keeps each source Item for the condition pass below.
            var itemNodes = new Dictionary<string, Item>(StringComparer.Ordinal);
            var queryItems = new Dictionary<string, QueryItem>(StringComparer.Ordinal);
            foreach (var item in definition.getRelationships(ItemTypeNames.QueryItem).Enumerate())
            {
                var queryItem = CreateQueryItem(item);
                itemNodes.Add(queryItem.RefId, item);
                queryItems.Add(queryItem.RefId, queryItem);
            }

            QueryItem root = null;
            var references = new List<(QueryReference Reference, Item Node)>();
            foreach (var item in definition.getRelationships(ItemTypeNames.QueryReference).Enumerate())
            {
                // GetQueryItem throws ArgumentException when child_ref_id names no query item, so
                // every reference has a child.
                var reference = new QueryReference
                {
                    RefId = item.getProperty("ref_id"),
                    ChildQueryItem = GetQueryItem(queryItems, item.getProperty("child_ref_id")),
                };
                var parentRefId = item.getProperty("parent_ref_id");
                // A reference with no parent_ref_id is the start reference. If there are several,
                // the last one read decides the root.
                if (string.IsNullOrEmpty(parentRefId))
                {
                    // The start reference names the root; it joins the root's incoming references
                    // only when it carries a start filter.
                    root = reference.ChildQueryItem;
                    // A start reference without filter_xml gets no condition and stays out of the
                    // references list. With a filter it still has no ParentQueryItem, so only its
                    // child side is wired.
                    if (string.IsNullOrEmpty(item.getProperty("filter_xml")))
                    {
                        continue;
                    }
                }
                else
                {
                    reference.ParentQueryItem = GetQueryItem(queryItems, parentRefId);
                    // The parent is resolved through GetQueryItem too, so a parent_ref_id that
                    // names no query item throws.
                    reference.ParentQueryItem.OutgoingReferences.Add(reference);
                }

                reference.ChildQueryItem.IncomingReferences.Add(reference);
                references.Add((reference, item));
            }

            // Without a start reference, the root is the first query item with no incoming
            // reference that the dictionary yields. If every item has one, as in a cycle, or there
            // are no items, parsing fails.
            root ??= queryItems.Values.FirstOrDefault(i => i.IncomingReferences.Count == 0)
                ?? throw new ArgumentException("The query definition has no root query item.");

            foreach (var pair in queryItems)
            {
                var node = itemNodes[pair.Key];
                // Item conditions honour query_items_xpath only when the flag is set, and the
                // XPath runs against the item's own node.
                var context = new ConditionContext(pair.Value, node, queryItems, resolver, EnableQueryItemsXPathOnQueryItemProcessing);
                pair.Value.Condition = context.Parse(node.getProperty("filter_xml"));
            }

            foreach (var (reference, node) in references)
            {
                // Reference conditions are owned by the child item, so a property without
                // query_items_xpath belongs to the child. The XPath runs against the reference's
                // node.
                var context = new ConditionContext(reference.ChildQueryItem, node, queryItems, resolver, true);
                reference.Condition = context.Parse(node.getProperty("filter_xml"));
            }

            return new QueryDefinition { QueryItem = root, ExecutionPath = new List<string>() };
        }

        /// <summary>
        /// The definition item that is parsed; a subclass may hand on a changed copy.
        /// </summary>
        protected virtual Item GenerateNewQueryDefinition(Item itemDefinition)
        {
            return itemDefinition;
        }

        private QueryItem CreateQueryItem(Item item)
        {
            var queryItem = new QueryItem
            {
                Alias = item.getProperty("alias"),
                ItemTypeId = item.getProperty("item_type"),
                RefId = item.getProperty("ref_id"),
            };
            // This table is keyed by name, so a later property with the same name replaces an
            // earlier one. Property elements in conditions are looked up by name here.
            foreach (var model in _propertiesProvider.GetAvailableProperties(new QueryItemModel(queryItem.ItemTypeId, queryItem.RefId)))
            {
                queryItem.AvailableProperties[model.Name] = new QueryItemProperty { Name = model.Name, QueryItem = queryItem };
            }

            foreach (var select in item.getRelationships(ItemTypeNames.QueryItemSelectProperty).Enumerate())
            {
                // Select properties are new QueryItemProperty objects, not the ones in
                // AvailableProperties, and they keep the relationship order.
                queryItem.SelectProperties.Add(new QueryItemProperty { Name = select.getProperty("property_name"), QueryItem = queryItem });
            }

            // sort_order is parsed with the invariant culture, and a missing or non-numeric value
            // counts as 0. OrderBy is stable, so orders "2", "x" and "1" sort as "x", "1", "2". A
            // direction starting with "desc" in any case, such as "DESC", is descending; a missing
            // direction defaults to empty, which is ascending.
            queryItem.SortOrder = item.getRelationships(ItemTypeNames.QueryItemSortProperty).Enumerate()
                .OrderBy(s => int.TryParse(s.getProperty("sort_order"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var order) ? order : 0)
                .Select(s => new SortProperty
                {
                    Property = new QueryItemProperty { Name = s.getProperty("property_name"), QueryItem = queryItem },
                    Desc = s.getProperty("sort_order_direction", string.Empty).StartsWith("desc", StringComparison.OrdinalIgnoreCase),
                })
                .ToList();
            return queryItem;
        }

        private static QueryItem GetQueryItem(IDictionary<string, QueryItem> queryItems, string refId)
        {
            // The null check comes first because Dictionary.TryGetValue throws on a null key; both
            // cases end in the same ArgumentException.
            if (refId == null || !queryItems.TryGetValue(refId, out var queryItem))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Query item with ref_id '{0}' is not found.", refId));
            }

            return queryItem;
        }

        /// <summary>
        /// Turns one filter_xml into an expression tree: a "condition" element holding and, or,
        /// not, eq, ne, gt, lt, ge, le, like, in, null, exists, method, true or false; operands are
        /// property, constant, variable, count, max, min, any and all.
        /// </summary>
        private sealed class ConditionContext
        {
            private readonly QueryItem _owner;
            private readonly Item _node;
            private readonly IDictionary<string, QueryItem> _queryItems;
            private readonly ParameterResolver _resolver;
            private readonly bool _useXPath;

            public ConditionContext(QueryItem owner, Item node, IDictionary<string, QueryItem> queryItems, ParameterResolver resolver, bool useXPath)
            {
                _owner = owner;
                _node = node;
                _queryItems = queryItems;
                _resolver = resolver;
                _useXPath = useXPath;
            }

            /// <summary>
            /// Returns null, meaning no condition, for an empty or whitespace filter and for a
            /// condition element with no child. Only the first child of a condition element is
            /// parsed; any other root element is parsed itself.
            /// </summary>
            public Expression Parse(string filterXml)
            {
                if (string.IsNullOrWhiteSpace(filterXml))
                {
                    return null;
                }

                var root = XElement.Parse(filterXml);
                var expression = root.Name.LocalName == "condition" ? root.Elements().FirstOrDefault() : root;
                return expression == null ? null : ParseExpression(expression);
            }

            private Expression ParseExpression(XElement element)
            {
                // Operands are the direct child elements only, in document order, so text and
                // comments are skipped.
                var operands = element.Elements().ToList();
                switch (element.Name.LocalName)
                {
                    case "and":
                        // and and or take every child as a sub-expression; with no children the
                        // group stays empty.
                        return Fill(new AndExpression(), operands);
                    case "or":
                        return Fill(new OrExpression(), operands);
                    case "not":
                        // not, like null below, reads only the first child and ignores any others;
                        // with no child, Child throws.
                        return new NotExpression(ParseExpression(Single(element, operands)));
                    case "eq":
                        // Binary operators take the first two children as their first and second
                        // operands; extra children are ignored.
                        return new EqualExpression(Operand(element, operands, 0), Operand(element, operands, 1));
                    case "ne":
                        return new NotEqualExpression(Operand(element, operands, 0), Operand(element, operands, 1));
                    case "gt":
                        return new GreaterExpression(Operand(element, operands, 0), Operand(element, operands, 1));
                    case "lt":
                        return new LessExpression(Operand(element, operands, 0), Operand(element, operands, 1));
                    case "ge":
                        return new GreaterOrEqualExpression(Operand(element, operands, 0), Operand(element, operands, 1));
                    case "le":
                        return new LessOrEqualExpression(Operand(element, operands, 0), Operand(element, operands, 1));
                    case "like":
                        return new LikeExpression(Operand(element, operands, 0), Operand(element, operands, 1));
                    case "null":
                        return new NullExpression(ParseValue(Single(element, operands)));
                    case "exists":
                        // exists reads only its query_reference_path children; any other child is
                        // ignored.
                        return new ExistsExpression(new Exists(ReferencePath(element)));
                    case "in":
                        // The first child is parsed as a value. Every later child is taken as text
                        // through Text, whatever its element name, so a list of constants becomes
                        // their texts in order.
                        return new InExpression(Operand(element, operands, 0), operands.Skip(1).Select(Text).ToList());
                    case "method":
                        // The name attribute is required. The children are mapped by a lazy
                        // Select, so they are parsed, and unsupported ones throw, only when the
                        // sequence is first enumerated.
                        return new MethodCallExpression(Attribute(element, "name"), operands.Select(ParseValue));
                    case "true":
                        return new TrueExpression();
                    case "false":
                        return new FalseExpression();
                    default:
                        // An unknown element name fails the whole parse instead of being skipped.
                        throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Condition element '{0}' is not supported.", element.Name.LocalName));
                }
            }

            private GroupExpression Fill(GroupExpression group, IEnumerable<XElement> operands)
            {
                foreach (var operand in operands)
                {
                    group.Add(ParseExpression(operand));
                }

                return group;
            }

            private Value ParseValue(XElement element)
            {
                switch (element.Name.LocalName)
                {
                    case "property":
                        // The name must be in the owner's AvailableProperties; the owner is this
                        // context's item unless query_items_xpath picks another one.
                        var owner = OwnerOf(element);
                        return new Property(owner.AvailableProperties[Attribute(element, "name")]);
                    case "constant":
                        // Both the raw text and the text after parameter resolution are passed on;
                        // without parameters they are the same string.
                        return new Constant(element.Value, Text(element));
                    case "variable":
                        return new Variable(Attribute(element, "name"));
                    case "count":
                        // count takes only the reference path; max, min, any and all also require
                        // a name attribute.
                        return new Count(ReferencePath(element));
                    case "max":
                        return new Max(ReferencePath(element), Attribute(element, "name"));
                    case "min":
                        return new Min(ReferencePath(element), Attribute(element, "name"));
                    case "any":
                        return new Any(ReferencePath(element), Attribute(element, "name"));
                    case "all":
                        return new All(ReferencePath(element), Attribute(element, "name"));
                    default:
                        throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Condition operand '{0}' is not supported.", element.Name.LocalName));
                }
            }

            /// <summary>
            /// The query item a property belongs to: the one whose Item node query_items_xpath
            /// selects from this item's or reference's node, else the owner.
            /// </summary>
            private QueryItem OwnerOf(XElement property)
            {
                var xpath = (string)property.Attribute("query_items_xpath");
                // Casting an XAttribute to string gives null when the attribute is absent. A
                // missing attribute, an empty one and a disabled flag therefore all fall back to
                // the owner.
                if (!_useXPath || string.IsNullOrEmpty(xpath))
                {
                    return _owner;
                }

                // The XPath runs on the XML behind the item or reference, and the ref_id child of
                // the selected element names the query item. If nothing is selected, a non-element
                // is selected or it has no ref_id, refId is null and GetQueryItem throws.
                var selected = _node.node.SelectSingleNode(xpath) as XmlElement;
                var refId = selected?["ref_id"]?.InnerText;
                return GetQueryItem(_queryItems, refId);
            }

            private string Text(XElement constant)
            {
                return _resolver == null ? constant.Value : _resolver.Resolve(constant);
            }

            private static IList<string> ReferencePath(XElement element)
            {
                // Paths keep document order; with no query_reference_path children the list is
                // empty.
                return element.Elements("query_reference_path").Select(p => p.Value).ToList();
            }

            private static string Attribute(XElement element, string name)
            {
                // Only a missing attribute throws; an empty value is returned as is.
                return (string)element.Attribute(name)
                    ?? throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Condition element '{0}' has no '{1}' attribute.", element.Name.LocalName, name));
            }

            private static XElement Single(XElement element, IList<XElement> operands)
            {
                return Child(element, operands, 0);
            }

            private Value Operand(XElement element, IList<XElement> operands, int index)
            {
                return ParseValue(Child(element, operands, index));
            }

            private static XElement Child(XElement element, IList<XElement> operands, int index)
            {
                // Index 0 needs at least one child and index 1 needs at least two; fewer throws an
                // ArgumentException that names the element.
                if (operands.Count <= index)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Condition element '{0}' misses an operand.", element.Name.LocalName));
                }

                return operands[index];
            }
        }
    }
}
