/*
 * Turns a QueryItem and a tree of Expression objects into an AML get Item and runs it through the
 * GetItemInternal proxy. Execute returns the XML result. ExecuteJoinQuery also builds a second
 * filter item from a restriction on another query item, and wires a GetItemEventsHandler to the
 * proxy's QueryBuilt and QueryExecuted events for that call only. The handler adds the join to the
 * SQL and collects pairs of item id and parent id. SetCondition walks the expression tree
 * recursively, appends one property node per comparison and rewrites Count, Max, Min and Exists
 * aggregates into cached computed properties. A property owned by another query item marks its
 * node as external and sets the root item's typeId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Innovator = Aras.IOM.Innovator;

namespace Aras.QueryBuilder.GetItemProxy
{
    internal class GetItem : IGetItem
    {
        protected readonly ServerCoreObjects _serverCoreObjects;
        protected readonly Innovator _innovator;
        /// <summary>
        /// Proxy shared across calls: ExecuteJoinQuery subscribes its events per call and
        /// unsubscribes them in a finally block.
        /// </summary>
        protected readonly GetItemInternal _getItemProxy;
        protected readonly CacheProperties _cacheProperties;
        protected readonly VariableStorage _variableStorage;
        protected readonly IInnovatorVariables _variables;
        protected readonly ILoggerFactory _loggerFactory;

        /// <summary>
        /// Passed to each GetItemEventsHandler; when true, the handler clears the ORDER BY of a
        /// query joined to an external filter.
        /// </summary>
        private readonly bool _doGetWithoutOrderBy;
        public GetItem(Innovator innovator, GetItemInternal getItemProxy, CacheProperties cacheProperties, ServerCoreObjects serverCoreObjects, VariableStorage variableStorage, IInnovatorVariables variables, ILoggerFactory loggerFactory, bool doGetWithoutOrderBy = false)
        {
            _innovator = innovator;
            _getItemProxy = getItemProxy;
            _serverCoreObjects = serverCoreObjects;
            _cacheProperties = cacheProperties;
            _variableStorage = variableStorage;
            _variables = variables;
            _doGetWithoutOrderBy = doGetWithoutOrderBy;
            _loggerFactory = loggerFactory;
        }

        /// <summary>
        /// Factory hook run once per ExecuteJoinQuery; GetItemAggregateProperty overrides it to
        /// keep a reference to the handler it creates.
        /// </summary>
        protected virtual GetItemEventsHandler CreateEventsHandler(global::Aras.IOM.Item query, QueryItem queryItem, Item externalItemFilter , QueryDataInfo externalQueryDataInfo)
        {
            return new GetItemEventsHandler(query, queryItem, externalItemFilter, externalQueryDataInfo, _serverCoreObjects, _doGetWithoutOrderBy);
        }

        /// <summary>
        /// Returns the JoinInfo filled by the handler's QueryExecuted callback; if the get ends
        /// with an accepted zero fault before that callback runs, the JoinMap is left empty.
        /// </summary>
        public JoinInfo ExecuteJoinQuery(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration, Expression externalRestriction)
        {
            Item externalItemFilter = null;
            if (externalRestriction != null)
            {
                externalItemFilter = _innovator.newItem();
                SetCondition(externalItemFilter, externalRestriction, queryItem);
                if (string.IsNullOrEmpty(externalItemFilter.getAttribute("typeId"))) 
                {
                    throw new ArgumentException("External reference doesn't contain additional item type");
                }
            }

            if (fetchConfiguration?.Partition != null)
            {
                if (externalItemFilter == null)
                {
                    throw new ArgumentException("Fetch/offset partition feature works only with external item filters");
                }
                // HandleExternalItemFilter reads this attribute and qualifies it with the join
                // alias, so the partition is a column of the external type.
                externalItemFilter.setAttribute("fetchPartition", fetchConfiguration.Partition.Name);
            }

            Item query = GenerateQuery(queryItem, condition, fetchConfiguration);

            // Reads the value and then clears it, so it is used by this call only and a later join
            // query does not pick up a stale parent.
            var externalQueryDataInfo = _variableStorage.GetVariable<QueryDataInfo>("ExternalQueryDataInfo");
            _variableStorage.SetVariable<QueryDataInfo>("ExternalQueryDataInfo", null);
            var eventsHandler = CreateEventsHandler(query, queryItem, externalItemFilter, externalQueryDataInfo);
            try
            {
                _getItemProxy.QueryBuilt += eventsHandler.ItemProxyOnQueryBuilt;
                _getItemProxy.QueryExecuted += eventsHandler.ItemProxyOnQueryExecuted;

                // The returned document is ignored; the result comes from the handler. Its
                // QueryExecuted callback throws AbortGetItemException after reading the rows, and
                // the catch below swallows that.
                _getItemProxy.GetItemWithPropertyConditions(query.dom);
            }
            catch (AbortGetItemException) { }
            catch (InnovatorServerException x)
            {
                // A fault that Soap.HasZeroFault accepts is treated as an empty result; any other
                // server fault is rethrown.
                if (!Soap.HasZeroFault(x.ToSoapFault()))
                {
                    throw;
                }
            }
            finally
            {
                // Unsubscribing in finally keeps this handler from reacting to later gets on the
                // shared proxy, even when the get throws.
                _getItemProxy.QueryBuilt -= eventsHandler.ItemProxyOnQueryBuilt;
                _getItemProxy.QueryExecuted -= eventsHandler.ItemProxyOnQueryExecuted;
            }

            return eventsHandler.Result;
        }

        /// <summary>
        /// Plain get with no event handlers: returns the result document, or the fault document
        /// itself when Soap.HasZeroFault accepts it.
        /// </summary>
        public XmlDocument Execute(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration)
        {
           
            Item query = GenerateQuery(queryItem, condition, fetchConfiguration);

            XmlDocument result;
            try
            {
                result = _getItemProxy.GetItemWithPropertyConditions(query.dom);
            }
            catch (InnovatorServerException x)
            {
                result = x.ToSoapFault();
                if (!Soap.HasZeroFault(result))
                {
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the root get Item. Conditions go under the root, or under an AND child for a
        /// polymorphic type, and the root is returned in both cases.
        /// </summary>
        protected virtual Item GenerateQuery(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration)
        {
            List<SortProperty> sortOrder = queryItem.SortOrder;

            Item query = _innovator.newItem();
            query.setAction("get");
            query.setAttribute("typeId", queryItem.ItemTypeId);
            // Only properties owned by this query item are selected, and the HashSet drops
            // repeated names. For example, name, id, name and another item's item_number give
            // "name" and "id".
            query.setAttribute("select", string.Join(",", new HashSet<string>(
               queryItem.SelectProperties.Where(p => p.QueryItem?.Equals(queryItem) ?? false).Select(i => i.Name))));
            query.setAttribute("related_expand", "0");

            if (sortOrder != null && sortOrder.Count > 0)
            {
                // Sort entries of other query items are skipped. For example, name descending and
                // created_on ascending give "name DESC,created_on ASC". If every entry belongs to
                // another item, the attribute is an empty string.
                query.setAttribute("order_by", string.Join(",", sortOrder
                    .Where(p => p.Property.QueryItem?.Equals(queryItem) ?? false)
                    .Select(
                  sortInfo => sortInfo.Property.Name + (sortInfo.Desc ? " DESC" : " ASC"))));
            }

            if (fetchConfiguration is { Fetch: not null })
            {
                // Invariant culture keeps the number free of culture-specific formatting.
                query.setAttribute("fetch", fetchConfiguration.Fetch.Value.ToString(CultureInfo.InvariantCulture));
            }
            
            if (fetchConfiguration is { Offset: not null })
            {
                query.setAttribute("offset", fetchConfiguration.Offset.Value.ToString(CultureInfo.InvariantCulture));
            }

            // Baseline condition on the id: TrueExpression below adds the same node, and
            // FalseExpression uses its opposite.
            AddAmlCondition(queryItem, query, new QueryItemProperty {Name = "id", QueryItem = queryItem}, "is not null");

            var queryCondition = query;
            ItemTypeInfo type = _serverCoreObjects.CacheItemType.GetItemType(CriteriaType.Id, queryItem.ItemTypeId);
            // Polymorphic types get the conditions inside a nested AND node, while the id baseline
            // stays on the root.
            if (type.ImplementationType == ImplementationType.Polymorphic)
            {
                queryCondition = query.newAND();
            }

            SetCondition(queryCondition, condition, queryItem);
            
            return query;
        }

        /// <summary>
        /// Dispatches on the runtime type name, so only these exact class names match. An
        /// expression of any other type adds nothing, and a null condition adds nothing.
        /// </summary>
        private void SetCondition(global::Aras.IOM.Item query, Expression condition, QueryItem queryItem)
        {
            if (condition == null)
            {
                return;
            }

            switch (condition.GetType().Name)
            {
                case nameof(AndExpression):
                {
                    // Each child expression is written into one shared AND node; the OR and NOT
                    // cases below do the same with their own node types.
                    var andQuery = query.newAND();
                    foreach (Expression expr in (AndExpression) condition)
                    {
                        SetCondition(andQuery, expr, queryItem);
                    }
                    break;
                }
                case nameof(OrExpression):
                {
                    var orQuery = query.newOR();
                    foreach (Expression expr in (OrExpression) condition)
                    {
                        SetCondition(orQuery, expr, queryItem);
                    }
                    break;
                }
                case nameof(NotExpression):
                {
                    var notQuery = query.newNOT();
                    SetCondition(notQuery, ((NotExpression) condition).Expression, queryItem);
                    break;
                }
                case nameof(NullExpression):
                {
                    // Only a property operand is supported; a constant or other operand throws
                    // NotSupportedException.
                    var operand = ((UnaryExpression) (NullExpression) condition).Value as Property;
                    if (operand == null)
                    {
                        throw new NotSupportedException();
                    }

                    var property = operand.QueryItemProperty;
                    AddAmlCondition(queryItem, query, property, "is null");
                    break;
                }
                case nameof(ExistsExpression):
                {
                    var unaryExpression = (UnaryExpression) condition;
                    condition = null;
                    //should look like this [SELECT FROM Item] where EXISTS (SELECT from Aggregate where TargetProperty = RefId)
                    unaryExpression = ExpressionTransformer.GetExpressionAndUpdateCachePropertiesIfNeed<Exists, ExistsProperty>(unaryExpression, _cacheProperties, (aggregateProperty, uniqueSuffix) => 
                        new ExistsProperty(aggregateProperty.RefIdPath, queryItem, uniqueSuffix, _serverCoreObjects, _innovator, _variableStorage, _getItemProxy,_variables, _loggerFactory));
                    
                    var operand = unaryExpression.Value as Property;
                    if (operand == null)
                    {
                        throw new NotSupportedException();
                    }

                    var property = operand.QueryItemProperty;
                    AddAmlCondition(queryItem, query, property, GetPropertyCondition(unaryExpression));
                    break;
                }
                case nameof(LessExpression):
                case nameof(LikeExpression):
                case nameof(EqualExpression):
                case nameof(NotEqualExpression):
                case nameof(GreaterExpression):
                case nameof(GreaterOrEqualExpression):
                case nameof(LessOrEqualExpression):
                {
                    var binaryExpression = (BinaryExpression) condition;
                    condition = null;
                    // Count, Max and Min aggregates are rewritten in turn, so an operand of any of
                    // them ends up as a computed property before the operand checks below.
                    binaryExpression = ExpressionTransformer.GetExpressionAndUpdateCachePropertiesIfNeed<Count, CountProperty>(binaryExpression, _cacheProperties, (aggregateProperty, uniqueSuffix) =>
                        new CountProperty(aggregateProperty.RefIdPath, queryItem, uniqueSuffix, _serverCoreObjects, _innovator, _variableStorage, _getItemProxy, _variables, _loggerFactory));
                    binaryExpression = ExpressionTransformer.GetExpressionAndUpdateCachePropertiesIfNeed<Max, MaxProperty>(binaryExpression, _cacheProperties, (aggregateProperty, uniqueSuffix) =>
                        new MaxProperty(aggregateProperty.RefIdPath, aggregateProperty.PropertyName, queryItem, uniqueSuffix, _serverCoreObjects, _innovator, _variableStorage, _getItemProxy, _variables, _loggerFactory));
                    binaryExpression = ExpressionTransformer.GetExpressionAndUpdateCachePropertiesIfNeed<Min, MinProperty>(
                        binaryExpression, _cacheProperties, (aggregateProperty, uniqueSuffix) =>
                            new MinProperty(aggregateProperty.RefIdPath, aggregateProperty.PropertyName, queryItem, uniqueSuffix, _serverCoreObjects, _innovator, _variableStorage, _getItemProxy, _variables, _loggerFactory));

                    if (binaryExpression.FirstOperand is Property propertyFirst)
                    {
                        if (binaryExpression.SecondOperand is Property propertySecond)
                        {
                            // Property against property: the node's condition points at the second
                            // property through propertyReference instead of holding a value.
                            AddAmlCondition(queryItem, query, propertyFirst.QueryItemProperty,
                                GetPropertyCondition(binaryExpression), propertySecond.QueryItemProperty);
                            break;
                        }
                        else if (binaryExpression.SecondOperand is Constant constantSecond)
                        {
                            // Property against constant: the constant becomes the node's text.
                            AddAmlCondition(queryItem, query, propertyFirst.QueryItemProperty,
                                GetPropertyCondition(binaryExpression), constantSecond.Value);
                            break;
                        }
                    }
                    else if (binaryExpression.FirstOperand is Constant constantFirst)
                    {
                        if (binaryExpression.SecondOperand is Property)
                        {
                            // Constant against property is swapped so the property comes first.
                            // For example, 5 < x becomes x > 5. LikeExpression cannot be swapped,
                            // and GetReversedCondition throws for it.
                            SetCondition(query, GetReversedCondition(binaryExpression), queryItem);
                            break;
                        }
                        else if (binaryExpression.SecondOperand is Constant constantSecond)
                        {
                            // Both sides are constants, so the comparison is made now as strings
                            // and replaced by TrueExpression or FalseExpression.
                            // Comparer<string>.Default orders text, so "10" > "9" evaluates to
                            // false.
                            bool result = GetEvaluator<string>(binaryExpression).Invoke(constantFirst.Value,
                                constantSecond.Value);
                            SetCondition(query, result ? new TrueExpression() : new FalseExpression(), queryItem);
                            break;
                        }
                    }

                    // Reached for any other operand pair, such as an aggregate that was not
                    // rewritten.
                    throw new NotSupportedException();
                }

                case nameof(InExpression):
                {
                    var inExpression = (InExpression) condition;
                    var operand = ((UnaryExpression) inExpression).Value as Property;
                    if (operand == null)
                    {
                        throw new NotSupportedException();
                    }

                    var property = operand.QueryItemProperty;

                    var collection = inExpression.InCollection;
                    if (collection.Count > 0)
                    {
                        // The values are comma-joined; for example, a and b give "a,b".
                        AddAmlCondition(queryItem, query, property, "in", string.Join(",", collection));
                    }
                    else
                    {
                        // An empty collection becomes the constant-false id condition instead of
                        // an in node with no values.
                        SetCondition(query, new FalseExpression(), queryItem);
                    }
                    break;
                }
                case nameof(TrueExpression):
                {
                    AddAmlCondition(queryItem, query, new QueryItemProperty {Name = "id", QueryItem = queryItem}, "is not null");
                    break;
                }
                case nameof(FalseExpression):
                {
                    AddAmlCondition(queryItem, query, new QueryItemProperty {Name = "id", QueryItem = queryItem}, "is null");
                    break;
                }
            }
        }

        /// <summary>
        /// Swaps the operands and mirrors the direction: Greater becomes Less, GreaterOrEqual
        /// becomes LessOrEqual, and Equal and NotEqual keep their kind.
        /// </summary>
        private static BinaryExpression GetReversedCondition(BinaryExpression condition)
        {
            var typeName = condition.GetType().Name;
            switch (typeName)
            {
                case nameof(EqualExpression):
                    return new EqualExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(NotEqualExpression):
                    return new NotEqualExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(GreaterExpression):
                    return new LessExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(LessExpression):
                    return new GreaterExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(GreaterOrEqualExpression):
                    return new LessOrEqualExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(LessOrEqualExpression):
                    return new GreaterOrEqualExpression(condition.SecondOperand, condition.FirstOperand);
                default:
                    throw new NotSupportedException($"Cant invert expression of type: {typeName}");
            }
        }

        /// <summary>
        /// Maps each comparison kind to a test on the sign of Comparer&lt;T&gt;.Default.Compare;
        /// LikeExpression and any other kind throw.
        /// </summary>
        private static Func<T, T, bool> GetEvaluator<T>(BinaryExpression expression)
        {
            var typeName = expression.GetType().Name;
            var comparer = Comparer<T>.Default;
            switch (typeName)
            {
                case nameof(EqualExpression):
                    return (first, second) => comparer.Compare(first, second) == 0;
                case nameof(NotEqualExpression):
                    return (first, second) => comparer.Compare(first, second) != 0;
                case nameof(GreaterExpression):
                    return (first, second) => comparer.Compare(first, second) > 0;
                case nameof(LessExpression):
                    return (first, second) => comparer.Compare(first, second) < 0;
                case nameof(GreaterOrEqualExpression):
                    return (first, second) => comparer.Compare(first, second) >= 0;
                case nameof(LessOrEqualExpression):
                    return (first, second) => comparer.Compare(first, second) <= 0;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Translates the expression kind into the AML condition keyword written on the property
        /// node.
        /// </summary>
        private static string GetPropertyCondition(Expression condition)
        {
            var typeName = condition.GetType().Name;
            switch (typeName)
            {
                case nameof(EqualExpression):
                    return "eq";
                case nameof(NotEqualExpression):
                    return "ne";
                case nameof(GreaterExpression):
                    return "gt";
                case nameof(LessExpression):
                    return "lt";
                case nameof(GreaterOrEqualExpression):
                    return "ge";
                case nameof(LessOrEqualExpression):
                    return "le";
                case nameof(LikeExpression):
                    return "like";
                case nameof(ExistsExpression):
                    return "exists";
                default:
                    throw new NotSupportedException(typeName);
            }
        }

        /// <summary>
        /// A property from another query item sets the root item's typeId to that item's type. Only
        /// one foreign type is allowed, and a second, different type throws. The type ids are
        /// compared without regard to case.
        /// </summary>
        private static void AppendJoin(Item query, QueryItemProperty property, QueryItem rootQueryItem)
        {
            //Do nothing if property belongs to the same query item
            if (rootQueryItem.Equals(property.QueryItem))
            {
                return;
            }
        
            var typeId = property.QueryItem.ItemTypeId;

            // The XPath targets the root Item, so this also works when the node was added under a
            // nested AND, OR or NOT.
            var rootItem = query.getItemsByXPath("/Item");

            var currentType = rootItem.getAttribute("typeId");

            // On the main query, the root already carries queryItem's type, so a property of
            // another query item passes only if its type id is the same. On a fresh filter item,
            // the first foreign property sets the type.
            if (!string.IsNullOrEmpty(currentType) && !string.Equals(currentType, typeId, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Join for multiple tables not supported.");
            }

            rootItem.setAttribute("typeId", typeId);
        }

        private static XmlElement AddAmlCondition(QueryItem queryItem, global::Aras.IOM.Item item,
            QueryItemProperty property, string condition, string propertyValue = null)
        {
            var propNode = GetPropertyNode(queryItem, item, property, "condition", condition);
            // A null or empty value leaves the node without text, as with is null and is not null.
            if (!string.IsNullOrEmpty(propertyValue))
            {
                propNode.InnerText = propertyValue;
            }
            return propNode;
        }

        private static XmlElement AddAmlCondition(QueryItem queryItem, global::Aras.IOM.Item item,
            QueryItemProperty property, string condition, QueryItemProperty valueAsProperty)
        {
            var node = GetPropertyNode(queryItem, item, property, "condition", condition);

            //Join item if ref property
            AppendJoin(item, valueAsProperty, queryItem);

            node.SetAttribute("propertyReference", valueAsProperty.Name);
            if (!queryItem.Equals(valueAsProperty.QueryItem))
            {
                // Set only when the referenced property is owned by another query item; the
                // property node itself is flagged separately in GetPropertyNode.
                node.SetAttribute("IsPropertyReferenceOwnedByExternal", "1");
            }

            return node;
        }

        /// <summary>
        /// Appends a child element named after the property under the given node, and sets the
        /// attribute only when both its name and its value are non-empty.
        /// </summary>
        private static XmlElement GetPropertyNode(QueryItem queryItem, Item item, QueryItemProperty property, string attributeName, string attributeValue)
        {
            string propertyName = property.Name;

            var propNode = BaseXml.AppendNewNode((XmlNode) item.node, propertyName);
            if (!string.IsNullOrEmpty(attributeName) && !string.IsNullOrEmpty(attributeValue))
            {
                propNode.SetAttribute(attributeName, attributeValue);
            }

            //Join item if ref property
            AppendJoin(item, property, queryItem);
            if (!queryItem.Equals(property.QueryItem))
            {
                propNode.SetAttribute("IsPropertyOwnedByExternal", "1");
            }
            return propNode;
        }
    }
}
