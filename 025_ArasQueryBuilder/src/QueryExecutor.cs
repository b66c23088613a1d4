/*
 * Runs a tree of query items level by level. The root item is fetched first, then each outgoing
 * reference is taken from a FIFO queue, its query is restricted to keys gathered from the parent
 * results, and each child is attached to the parents it matches. Results go to a BaseFormatter as
 * they are produced: roots through FlushRoot and child batches through FlushChildsOf, with
 * BeforeFlush called once before the loop and CompleteFlush once after it. A shared
 * VariableStorage carries the current "ExecutionPath" and "ParentKeysProvider" between steps.
 * Federated item types are joined directly on the two properties of an equality condition; other
 * types first run a join-index query that maps child ids to parent ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.QueryBuilder.Export;
using Aras.QueryBuilder.Formatters;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// Entry point for running a query tree. The public overloads wrap their input until it becomes
    /// a root JoinPredicate, which has no ParentQuery, and then hand it to the queue-driven
    /// ProcessQuery.
    /// </summary>
    internal class QueryExecutor : IQueryExecutor
    {
        /// <summary>
        /// Wraps the item in a QueryDefinition with no ExecutionPath, so whatever "ExecutionPath"
        /// is already in the variable storage stays in effect.
        /// </summary>
        public void Execute(QueryItem queryItem)
        {
            Execute(new QueryDefinition
            {
                QueryItem = queryItem
            });
        }

        /// <summary>
        /// When the definition carries an ExecutionPath, it is stored first, so the root step and
        /// everything it enqueues start from that path.
        /// </summary>
        public void Execute(QueryDefinition queryItem)
        {
            if (queryItem.ExecutionPath != null)
            {
                _variableStorage.SetVariable(
                    "ExecutionPath",
                    new ExecutionPathVariable(queryItem.ExecutionPath));
            }

            // The JoinPredicate is built without a ParentQuery, and ProcessQuery takes that as the
            // mark of the root item.
            Execute(new JoinPredicate
            {
                ChildQuery = queryItem.QueryItem
            });
        }

        /// <summary>
        /// Item type cache, used only to find out whether a query item's type is federated.
        /// </summary>
        private readonly ICacheItemType _cacheItemType;
        /// <summary>
        /// Runs every query (the main fetch and the join index) and receives the results through
        /// the Before/Flush/Complete calls.
        /// </summary>
        private readonly BaseFormatter _resultFormatter;
        /// <summary>
        /// Shared state read and written between steps, under the keys "ExecutionPath" and
        /// "ParentKeysProvider".
        /// </summary>
        private readonly VariableStorage _variableStorage;
        private readonly ILogger<QueryExecutor> _logger;
        /// <summary>
        /// Kept so that each ProcessQuery run can create its own LoopItemsContainer with logging.
        /// </summary>
        private readonly ILoggerFactory _loggerFactory;
        /// <summary>
        /// Source of the maximum execution path depth checked before each step.
        /// </summary>
        private readonly IInnovatorVariables _variables;

        internal QueryExecutor(
            ICacheItemType cacheItemType,
            BaseFormatter resultFormatter,
            VariableStorage variableStorage,
            ILoggerFactory loggerFactory,
            IInnovatorVariables variables
            )
        {
            _cacheItemType = cacheItemType;
            _resultFormatter = resultFormatter;
            _variableStorage = variableStorage;
            _logger = loggerFactory.CreateLogger<QueryExecutor>();
            _loggerFactory = loggerFactory;
            _variables = variables;
        }

        /// <summary>
        /// Runs the main fetch for one query item and returns the results as a list. It relies on
        /// "ExecutionPath" already being set for this step, because both the fetch/offset lookup
        /// and the formatter call read it.
        /// </summary>
        private List<QueryResultItem> ExecuteCommon(
            QueryItem queryItem,
            QueryItem originalQueryItem,
            List<QueryItemProperty> keyProperties,
            bool isRoot,
            IEnumerable<string> childIds)
        {
            Expression condition = queryItem.Condition;
            // A null grouping property means no partition is applied, even when fetch or offset is
            // configured for this path.
            GetItemFetchConfiguration fetchConfig = GetFetchConfig(queryItem, null); ;

            // Rewrites path-dependent operands into constants and True/False before the condition
            // reaches the formatter.
            condition = ResolveCondition(queryItem, condition);

            ExecutionPathVariable executionPathValue = _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
            _logger.LogDebug("ProcessQuery:ExecuteCommon, Alias:{Alias}, BEFORE.", queryItem.Alias);
            _logger.LogDebug("Execution Path: {Path}", executionPathValue.ToString());

            List<QueryResultItem> result = _resultFormatter.Execute(
                queryItem,
                condition,
                fetchConfig,
                originalQueryItem,
                executionPathValue,
                keyProperties,
                isRoot,
                childIds).ToList();

            _logger.LogDebug("ProcessQuery:ExecuteCommon, Alias:{Alias}, AFTER. Count: {Count}", queryItem.Alias, result.Count);

            return result;

        }

        /// <summary>
        /// Runs the join-index query for a non-federated child. The fetch configuration is
        /// partitioned by the parent grouping property, so any fetch or offset found for the
        /// current path applies per parent rather than to the whole result.
        /// </summary>
        private JoinInfo ExecuteJoin(
            VariableStorage variableStorage,
            QueryItem queryItem,
            Expression additionalRestriction,
            QueryItemProperty fetchGroupingProperty)
        {
            Expression condition = queryItem.Condition;
            GetItemFetchConfiguration fetchConfig = GetFetchConfig(queryItem, fetchGroupingProperty);
            condition = ResolveCondition(queryItem, condition);
            // The restriction may hold the reference condition, which can use the path properties,
            // so it is resolved the same way as the item's own condition.
            additionalRestriction = ResolveCondition(queryItem, additionalRestriction);

            _logger.LogDebug("ProcessQuery:ExecuteJoin, Alias:{Alias}, BEFORE.", queryItem.Alias);
            JoinInfo result = _resultFormatter.ExecuteJoinQuery(variableStorage, queryItem, condition, fetchConfig, additionalRestriction);

            _logger.LogDebug("ProcessQuery:ExecuteJoin, Alias:{Alias}, AFTER. Count: {Count}", queryItem.Alias, result.JoinMap.Count);
            return result;
        }

        /// <summary>
        /// Seeds the queue with the root step. The root has no parent collection, and its path is
        /// whatever "ExecutionPath" holds at that moment.
        /// </summary>
        internal void Execute(JoinPredicate incomingReference)
        {
            var processingQueue = new Queue<ExecuteArguments>();
            processingQueue.Enqueue(
                new ExecuteArguments(
                    incomingReference,
                    _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath"),
                    null
                    )
                );
            ProcessQuery(processingQueue);
        }

        /// <summary>
        /// Breadth-first loop. Each dequeued step fetches one query item for all results of its
        /// parent level at once, attaches the children, and enqueues one step per outgoing
        /// reference with those results as the new parent collection. Every step at a level is
        /// enqueued before any step of the next level, and the siblings of one parent level sit
        /// next to each other in the queue.
        /// </summary>
        private void ProcessQuery(Queue<ExecuteArguments> processingQueue)
        {
            var loopItemsContainer = new LoopItemsContainer(_loggerFactory);
            if (processingQueue.Count > 0)
            {
                // Only the first queued item, the root, is given to BeforeFlush, and it is given
                // as a clone so the formatter cannot change the definition that is about to run.
                QueryItem queryItem = processingQueue.Peek().IncomingReference.ChildQuery.Clone();
                _resultFormatter.BeforeFlush(queryItem);
            }

            while (processingQueue.Count > 0)
            {
                ExecuteArguments currArgs = processingQueue.Dequeue();
                JoinPredicate currIncomingReference = currArgs.IncomingReference;
                QueryItem currentQueryItem = currIncomingReference.ChildQuery;
                bool isRootItem = currIncomingReference.ParentQuery == null;

                // A child step extends the path it inherited with its own reference id. A root
                // keeps the path set by Execute, so for example a parent path [r1] becomes [r1,
                // r2] for reference r2.
                if (!isRootItem)
                {
                    _variableStorage.SetVariable(
                        "ExecutionPath",
                        currArgs.ExecutionPath.AddPathSegment(
                            currIncomingReference.QueryReferenceRefId)
                        );
                }
                // Runs after the path is extended, so the depth of the step about to run is what
                // gets checked.
                CheckForMaxCurrentLevel();
                // Later steps change the condition, selected properties and fetch/offset of this
                // clone, which leaves the shared query definition untouched for sibling and later
                // steps.
                QueryItem item = currentQueryItem.Clone();
                if (isRootItem)
                {
                    CombineStartQueryReferenceAndRootQueryItemCondition(item);
                }

                bool useSimpleJoin = UseSimpleJoin(
                    currentQueryItem,
                    currIncomingReference);

                Dictionary<string, List<string>> parentKeysToCurrentKeysMap = null;

                if (!isRootItem)
                {
                    string parentPropertyName = GetParentPropertyName(currIncomingReference);
                    // These are the distinct join-property values found on the parent results.
                    // Null and empty values are kept here and handled separately below.
                    IEnumerable<string> parentKeys = currArgs.ParentCollection.Select(i => i.KeyPropertyValueByName[parentPropertyName]).Distinct();

                    var queryReferenceRefIdPath = new ParentKeysProvider(
                        parentKeys,
                        currIncomingReference,
                        currArgs.ExecutionPath.GetPathSegments()
                    );
                    _variableStorage.SetVariable("ParentKeysProvider", queryReferenceRefIdPath);

                    // For a simple join, a child key matches a parent key with the same value, so
                    // the map sends each key to itself. Null and empty keys are left out because
                    // ToDictionary throws on a null key; they are matched by the extra empty/null
                    // condition and the empty-key branch further down.
                    if (useSimpleJoin)
                    {
                        parentKeysToCurrentKeysMap = parentKeys.Where(key => !string.IsNullOrEmpty(key)).ToDictionary(i => i, i => new List<string>() { i });
                    }
                    else
                    {
                        // The non-federated path asks for child ids joined to these parent ids.
                        // Each JoinRecord pairs a child ItemId with a ParentId.
                        List<JoinRecord> joinIndex = GetNonfederatedJoinIndex(
                            _variableStorage,
                            currentQueryItem,
                            currIncomingReference,
                            new InExpression(
                                new Property(new QueryItemProperty()
                                {
                                    Name = parentPropertyName,
                                    QueryItem = currIncomingReference.ParentQuery
                                }), parentKeys.ToList()
                            )
                        ).JoinMap;
                        // Groups the records by child id. For example, (c1,p1), (c1,p2) and
                        // (c2,p1) become {c1:[p1,p2], c2:[p1]}, so one child can later be attached
                        // under several parents.
                        parentKeysToCurrentKeysMap = joinIndex
                                                    .Select(node => new { id = node.ItemId, parentId = node.ParentId })
                                                    .GroupBy(i => i.id)
                                                    .ToDictionary(i => i.Key, i => i.Select(ci => ci.parentId).ToList());
                    }

                    // Limits the clone to the child keys just found, so the main fetch returns
                    // only rows that join to the parent level.
                    UpdateItemCondition(
                        item,
                        useSimpleJoin,
                        currIncomingReference,
                        currentQueryItem,
                        parentKeysToCurrentKeysMap.Keys,
                        parentKeys);
                }

                // In the non-federated case, paging has already been applied per parent in the
                // join-index query. The empty list makes GetFetchConfig find no entry, so the main
                // fetch runs with no fetch or offset.
                if (!useSimpleJoin && !isRootItem)
                {
                    item.FetchOffsetConfiguration = new List<FetchOffsetConfiguration>();
                }

                // These outgoing references become the next steps, and their parent property names
                // must be selected now so that the next level can read them from this level's
                // results.
                List<JoinPredicate> joinPredicates = GetRelationships(currentQueryItem);

                List<QueryItemProperty> queryItemPropertyCollection = PopulateItemWithKeyProperties(
                    currIncomingReference,
                    currentQueryItem,
                    isRootItem,
                    item,
                    joinPredicates);

                // A root has no parent keys, but the formatter's provider still needs to be
                // replaced so that it describes the root's incoming reference and path, not a
                // previous step.
                if (isRootItem)
                {
                    var queryReferenceRefIdPath = new ParentKeysProvider(
                        null,
                        currIncomingReference,
                        currArgs.ExecutionPath.GetPathSegments()
                    );
                    _variableStorage.SetVariable("ParentKeysProvider", queryReferenceRefIdPath);
                }

                List<QueryResultItem> items = null;
                // A child step with no matching keys skips the query. items stays null, so control
                // goes to the flush-only branch at the end.
                if(isRootItem || (parentKeysToCurrentKeysMap != null && parentKeysToCurrentKeysMap.Keys.Any()))
                {
                    items = ExecuteCommon(
                        item,
                        currentQueryItem,
                        queryItemPropertyCollection,
                        isRootItem,
                        (IEnumerable<string>)parentKeysToCurrentKeysMap?.Keys ?? Array.Empty<string>());
                }

                if (items != null && items.Count > 0)
                {
                    if (!isRootItem)
                    {
                        string parentPropertyName = GetParentPropertyName(currIncomingReference);
                        string childPropertyName = GetChildPropertyName(currIncomingReference);

                        // Groups the parents by their join value. Null values are grouped under
                        // the empty string, so ToDictionary accepts them and the empty-key branch
                        // below can find them.
                        var parentRefIdToItemMap = currArgs.ParentCollection
                                                        .GroupBy(i => i.KeyPropertyValueByName[parentPropertyName] ?? string.Empty)
                                                        .ToDictionary(i => i.Key, i => i.ToList());

                        // Loop indexes are recorded per step, so indexes left over from an earlier
                        // step are cleared first.
                        loopItemsContainer.Clear();

                        for (int i = 0; i < items.Count; i++)
                        {
                            QueryResultItem child = items[i];
                            // In the non-federated case this is "id", matching the child-id keys
                            // of the join map. In the simple case it is the child's side of the
                            // equality, matching the identity map.
                            var entryPropValue = child.KeyPropertyValueByName[childPropertyName];

                            // Each child is attached to every parent it joins to, so one child
                            // object can appear under several parents.
                            // A child with an empty or null key joins to the parents whose key is
                            // empty or null, since such keys are not in the join map.
                            IEnumerable<string> parentPropValues = useSimpleJoin && string.IsNullOrEmpty(entryPropValue)
                                ? parentRefIdToItemMap.Keys.Where(string.IsNullOrEmpty)
                                : parentKeysToCurrentKeysMap[entryPropValue];
                            // For the non-federated join these values are parent ids taken from a
                            // query restricted to parentKeys, so each one should have an entry in
                            // parentRefIdToItemMap.
                            foreach (var parentPropValue in parentPropValues)
                            {
                                foreach (QueryResultItem parent in parentRefIdToItemMap[parentPropValue])
                                {
                                    // The formatter decides whether attaching this child to this
                                    // parent forms a loop. Indexes are recorded only on the step
                                    // that flushes, and one index may be added once for each
                                    // parent it joins.
                                    var loopKind = _resultFormatter.GetLoopKind(parent, child);
                                    if (loopKind != LoopKind.NoLoop && currArgs.FlashToResultFormatter)
                                    {
                                        loopItemsContainer.AppendIndex(i, loopKind);
                                    }
                                    parent.ChildItems.Add(child);
                                }
                            }
                        }

                        // Only the last sibling reference of a parent level carries this flag. By
                        // then every sibling has added its children to the same parent objects, so
                        // one FlushChildsOf call sends them all. The lists are then cleared and
                        // containers dropped, so the parent objects do not keep holding those
                        // children.
                        if (currArgs.FlashToResultFormatter)
                        {
                            _resultFormatter.FlushChildsOf(currArgs.ParentCollection);
                            foreach (var p in currArgs.ParentCollection)
                            {
                                p.ChildItems.Clear();
                                p.ItemContainer = null;
                            }
                            // Filtered items are the parent collection for the next level, so loop
                            // children are not expanded any further.
                            items = loopItemsContainer.FilterOutByLoopIndexes(items);
                        }
                    }
                    else
                    {
                        // Root results are flushed one at a time as soon as they are fetched.
                        // Their ItemContainer is then cleared, while the result objects stay in
                        // items as the parent collection for the next level.
                        foreach (var i in items)
                        {
                            _resultFormatter.FlushRoot(i);
                            i.ItemContainer = null;
                        }
                    }
                    if (items.Count > 0)
                    {
                        // Every child step takes the path that is current here, which is this
                        // step's own path, and extends it with its own reference id when it is
                        // dequeued.
                        foreach (JoinPredicate joinPredicate in joinPredicates)
                        {
                            processingQueue.Enqueue(
                                new ExecuteArguments(
                                    joinPredicate,
                                    _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath"),
                                    items
                                ));
                        }

                        // The siblings are enqueued one after another, so the last one is dequeued
                        // after all the others. It carries the flag that flushes the shared parent
                        // collection.
                        if (joinPredicates.Any())
                        {
                            processingQueue.Last().FlashToResultFormatter = true;
                        }
                    }
                }
                else if (currArgs.FlashToResultFormatter)
                {
                    _resultFormatter.FlushChildsOf(currArgs.ParentCollection);
                }
            }
            _logger.LogDebug("CompleteFlush : {FullName}, BEFORE.", _resultFormatter.GetType().FullName);
            // Called once, after the queue is empty and every level has been flushed.
            _resultFormatter.CompleteFlush();
            _logger.LogDebug("CompleteFlush : {FullName}, AFTER.", _resultFormatter.GetType().FullName);
        }

        /// <summary>
        /// Builds the list of key properties the formatter is given, and adds each of them to the
        /// item's selected properties. The list holds "id", the parent-side property of each
        /// outgoing join, and, for a child step, the child-side property of the incoming join.
        /// These are the names that ProcessQuery later reads from KeyPropertyValueByName. When
        /// nothing is federated every name is "id", so the list is just [id].
        /// </summary>
        private List<QueryItemProperty> PopulateItemWithKeyProperties(
            JoinPredicate incomingJoinPredicate,
            QueryItem currentQueryItem,
            bool isRootItem,
            QueryItem item,
            List<JoinPredicate> joinPredicates
            )
        {
            List<QueryItemProperty> queryItemPropertyCollection = new List<QueryItemProperty>();
            queryItemPropertyCollection.Add(
                    new QueryItemProperty
                    {
                        Name = "id",
                        QueryItem = currentQueryItem
                    });

            // The select set is replaced by a new HashSet instead of being changed in place, and
            // the same is done each time below.
            if (!item.SelectPropertyNames.Contains("id"))
            {
                var newProperties = new HashSet<QueryItemProperty>(item.SelectProperties);
                newProperties.Add(queryItemPropertyCollection[^1]);
                item.SelectProperties = newProperties;
            }

            // Root steps and child steps both need these names, since the results of this step
            // become the parents of the next level.
            foreach (var property in joinPredicates.Select(GetParentPropertyName).Where(p => !string.IsNullOrEmpty(p)).Distinct())
            {
                if (queryItemPropertyCollection.FirstOrDefault(p => p.Name == property) == null)
                {
                    queryItemPropertyCollection.Add(
                        new QueryItemProperty
                        {
                            Name = property,
                            QueryItem = currentQueryItem
                        });
                    var newProperties = new HashSet<QueryItemProperty>(item.SelectProperties);
                    newProperties.Add(queryItemPropertyCollection[^1]);
                    item.SelectProperties = newProperties;
                }
            }

            // Only a child step has an incoming join whose child property must be present to match
            // parents.
            if ( !isRootItem )
            {
                var childPropertyName = GetChildPropertyName(incomingJoinPredicate);
                if (queryItemPropertyCollection.FirstOrDefault(p => p.Name == childPropertyName) == null)
                {
                    queryItemPropertyCollection.Add(
                        new QueryItemProperty
                        {
                            Name = GetChildPropertyName(incomingJoinPredicate),
                            QueryItem = currentQueryItem
                        });
                    var newProperties = new HashSet<QueryItemProperty>(item.SelectProperties);
                    newProperties.Add(queryItemPropertyCollection[^1]);
                    item.SelectProperties = newProperties;
                }
            }

            return queryItemPropertyCollection;
        }

        /// <summary>
        /// A root may carry one incoming reference whose condition also has to hold. It is ANDed
        /// with the root's own condition, or used alone when only one of the two exists. More than
        /// one incoming reference throws.
        /// </summary>
        private static void CombineStartQueryReferenceAndRootQueryItemCondition(QueryItem rootItem)
        {
            if (rootItem.IncomingReferences == null || !rootItem.IncomingReferences.Any())
                return;

            if (rootItem.IncomingReferences.Count != 1)
                throw new InvalidOperationException();

            Expression rootQueryItemCondition = rootItem.Condition;
            Expression startQueryReferenceCondition = rootItem.IncomingReferences[0].Condition;

            Expression newRootQueryItemCondition;
            if (rootQueryItemCondition != null && startQueryReferenceCondition != null)
            {
                var conditionOR = new AndExpression();
                conditionOR.Add(rootQueryItemCondition);
                conditionOR.Add(startQueryReferenceCondition);

                newRootQueryItemCondition = conditionOR;
            }
            else
            {
                newRootQueryItemCondition = rootQueryItemCondition != null ? rootQueryItemCondition : startQueryReferenceCondition;
            }

            rootItem.Condition = newRootQueryItemCondition;
        }

        /// <summary>
        /// True when the current item, the parent or the child of the predicate has a federated
        /// type. Calling it for the parent or for the child of the same predicate gives the same
        /// answer, so both property names resolve in the same mode.
        /// </summary>
        private bool UseSimpleJoin(
            QueryItem currentQueryItem,
            JoinPredicate joinPredicate)
        {
            return IsItemFederated(currentQueryItem) || (joinPredicate?.ParentQuery != null && IsItemFederated(joinPredicate.ParentQuery)) || (joinPredicate?.ChildQuery != null && IsItemFederated(joinPredicate.ChildQuery));
        }

        private string GetParentPropertyName(JoinPredicate predicate)
        {
            return GetItemPropertyName(predicate, predicate.ParentQuery);
        }

        private string GetChildPropertyName(JoinPredicate predicate)
        {
            return GetItemPropertyName(predicate, predicate.ChildQuery);
        }

        /// <summary>
        /// Returns "id" for a non-federated join. For a federated join, the predicate condition
        /// must be an equality of two properties, and the method returns the name of the operand
        /// that belongs to queryItem. For example, with Part.item_number = Doc.part_ref, asking for
        /// Doc returns "part_ref". Any other shape throws NotSupportedException.
        /// </summary>
        private string GetItemPropertyName(JoinPredicate predicate, QueryItem queryItem)
        {
            if (queryItem == null)
            {
                // A root predicate has no ParentQuery, so its parent property name is null.
                // PopulateItemWithKeyProperties filters out such null names.
                return null;
            }

            if (!UseSimpleJoin(queryItem, predicate))
            {
                return "id";
            }

            if (!(predicate.Condition is EqualExpression equalExpression))
            {
                throw new NotSupportedException("The complex conditions for Query Items of Federated Item Types are not supported");
            }

            QueryItemProperty firstProperty = (equalExpression.FirstOperand as Property)?.QueryItemProperty;

            if (firstProperty == null)
            {
                throw new NotSupportedException("The complex conditions for Query Items of Federated Item Types are not supported");
            }

            // The first operand is checked first. Only when it belongs to a different item is the
            // second operand tried.
            if (firstProperty.QueryItem.Equals(queryItem))
            {
                return firstProperty.Name;
            }

            QueryItemProperty secondPropery = (equalExpression.SecondOperand as Property)?.QueryItemProperty;

            if (secondPropery == null)
            {
                throw new NotSupportedException("The complex conditions for Query Items of Federated Item Types are not supported");
            }

            if (secondPropery.QueryItem.Equals(queryItem))
            {
                return secondPropery.Name;
            }

            throw new NotSupportedException("The complex conditions for Query Items of Federated Item Types are not supported");
        }

        /// <summary>
        /// Runs a copy of the child item that selects only "id". The join restriction is the
        /// parent-key restriction ANDed with the reference condition, and results are grouped by
        /// the parent's id, so fetch and offset apply per parent. When the predicate has no
        /// condition, additionalRestriction stays null.
        /// </summary>
        internal JoinInfo GetNonfederatedJoinIndex(VariableStorage variableStorage, QueryItem currentQueryItem, JoinPredicate joinPredicate, Expression parentRestriction)
        {
            var newQueryItem = currentQueryItem.Clone();
            newQueryItem.SelectProperties = new HashSet<QueryItemProperty>()
            {
                new QueryItemProperty()
                {
                    Name = "id",
                    QueryItem = currentQueryItem
                }
            };
            QueryItemProperty fetchGroupingProperty = joinPredicate == null ? null : new QueryItemProperty()
            {
                Name = "id",
                QueryItem = joinPredicate.ParentQuery
            };

            AndExpression additionalRestriction = joinPredicate?.Condition == null ? null : new AndExpression();
            additionalRestriction?.Add(parentRestriction);
            additionalRestriction?.Add(joinPredicate.Condition);

            JoinInfo result = ExecuteJoin(variableStorage, newQueryItem, additionalRestriction, fetchGroupingProperty);
            return result;
        }

        /// <summary>
        /// Looks the item type up in the cache by id on every call and compares its implementation
        /// type with Federated.
        /// </summary>
        private bool IsItemFederated(QueryItem currentQueryItem)
        {
            if (currentQueryItem == null)
            {
                throw new ArgumentNullException("currentQueryItem");
            }
            return _cacheItemType.GetItemType(CriteriaType.Id, currentQueryItem.ItemTypeId).ImplementationType == ImplementationType.Federated ;
        }

        /// <summary>
        /// The state carried by one queued step: the incoming join, the path inherited from the
        /// parent step, the parent results to join against (null for the root), and whether this
        /// step flushes the shared parent collection.
        /// </summary>
        internal class ExecuteArguments
        {
            public ExecuteArguments(
                JoinPredicate incomingReference,
                ExecutionPathVariable executionPath,
                ICollection<QueryResultItem> parentCollection)
            {
                IncomingReference = incomingReference;
                ExecutionPath = executionPath;
                ParentCollection = parentCollection;
            }

            public JoinPredicate IncomingReference { get; set; }

            /// <summary>
            /// This is the parent's path. The step's own path is built from it when the step is
            /// dequeued.
            /// </summary>
            public ExecutionPathVariable ExecutionPath { get; }

            public ICollection<QueryResultItem> ParentCollection { get; set; }

            public bool FlashToResultFormatter { get; set; }

        }

        /// <summary>
        /// Throws when the current path's level is greater than the configured maximum. The message
        /// includes that maximum, formatted with the invariant culture.
        /// </summary>
        private void CheckForMaxCurrentLevel()
        {
            var executionPathVariable = _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
            var currentPathLevel = executionPathVariable.GetCurrentLevel();
            var maxPathLevel = Constants.GetMaxExecutionPathLevel(_variables);
            if (currentPathLevel > maxPathLevel)
            {
                throw new InvalidOperationException("Level more than " + maxPathLevel.ToString(CultureInfo.InvariantCulture) + " is not supported. Please, contact your administrator.");
            }
        }

        /// <summary>
        /// Walks the condition tree and returns a rewritten copy. And, Or and Not nodes are rebuilt
        /// from their resolved children. Comparisons first inline "QB_query_reference_ref_id"
        /// operands as constants, and any comparison between "QB_query_reference_path" and a
        /// constant collapses to True or False for the current path. Types are matched by class
        /// name, so any other name is returned unchanged.
        /// </summary>
        private Expression ResolveCondition(QueryItem queryItem, Expression condition)
        {
            Expression result = condition;
            if (condition == null)
            {
                return result;
            }

            // Each child is resolved and added to a fresh group of the same kind, so the input
            // tree is never modified.
            Func<GroupExpression, Expression, GroupExpression> aggregateExpression = (GroupExpression r, Expression exp) =>
            {
                r.Add(ResolveCondition(queryItem, exp));
                return r;
            };

            switch (condition.GetType().Name)
            {
                case nameof(AndExpression):
                    result = (condition as AndExpression)?.Aggregate(new AndExpression(), aggregateExpression);
                    break;
                case nameof(OrExpression):
                    result = (condition as OrExpression)?.Aggregate(new OrExpression(), aggregateExpression);
                    break;
                case nameof(NotExpression):
                    result = new NotExpression(ResolveCondition(queryItem, (condition as NotExpression)?.Expression));
                    break;
                case nameof(EqualExpression):
                case nameof(NotEqualExpression):
                case nameof(GreaterExpression):
                case nameof(LessExpression):
                case nameof(LikeExpression):
                case nameof(GreaterOrEqualExpression):
                case nameof(LessOrEqualExpression):
                    {
                        var expression = (BinaryExpression)condition;
                        expression = InlineRefIdPropertyValue(expression, queryItem);
                        result = expression;

                        Value firstOp = expression.FirstOperand;
                        Value secondOp = expression.SecondOperand;
                        ExecutionPathVariable firstOpAsExecutionPathVariable = GetAsExecutionPathVariable(firstOp, queryItem);
                        ExecutionPathVariable secondOpAsExecutionPathVariable = GetAsExecutionPathVariable(secondOp, queryItem);
                        string firstOpAsConst = GetAsConst(firstOp);
                        string secondOpAsConst = GetAsConst(secondOp);
                        // Exactly one side may be a path variable, and the other side must be a
                        // constant. Anything else throws.
                        if (firstOpAsExecutionPathVariable != null || secondOpAsExecutionPathVariable != null)
                        {
                            if (firstOpAsExecutionPathVariable != null && secondOpAsExecutionPathVariable != null)
                            {
                                throw new NotSupportedException("Cant compare two execution path variables");
                            }

                            bool? resolve = null;
                            if (firstOpAsExecutionPathVariable != null && secondOpAsConst != null)
                            {
                                resolve = firstOpAsExecutionPathVariable.IsEquals(secondOpAsConst);
                            }
                            else if (secondOpAsExecutionPathVariable != null && firstOpAsConst != null)
                            {
                                resolve = secondOpAsExecutionPathVariable.IsEquals(firstOpAsConst);
                            }
                            else
                            {
                                throw new NotSupportedException("Invalid execution path comparison");
                            }

                            // Only equality and inequality can be decided against a path. For
                            // example, an Equal whose path matches the constant becomes
                            // TrueExpression, and a NotEqual on the same pair becomes
                            // FalseExpression.
                            switch (condition.GetType().Name)
                            {
                                case nameof(EqualExpression):
                                    result = resolve == true ? new TrueExpression() : (Expression)new FalseExpression();
                                    break;
                                case nameof(NotEqualExpression):
                                    result = resolve == true ? new FalseExpression() : (Expression)new TrueExpression();
                                    break;
                                default:
                                    throw new NotSupportedException("Not supported expression type for ExecutionPath variable comparison");
                            }
                        }
                        break;
                    }
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Replaces each "QB_query_reference_ref_id" operand with the last segment of the matching
        /// path. With the path [r1, r2], a property on the current item becomes "r2" and a property
        /// on another item becomes "r1". The expression is rebuilt only when an operand was
        /// replaced.
        /// </summary>
        private BinaryExpression InlineRefIdPropertyValue(BinaryExpression expression, QueryItem queryItem)
        {
            bool changed = false;
            Value firstOp = expression.FirstOperand;
            Value secondOp = expression.SecondOperand;
            var firstOpProperty = firstOp as Property;
            if (firstOpProperty != null && firstOpProperty.QueryItemProperty.Name.Equals("QB_query_reference_ref_id"))
            {
                changed = true;
                firstOp = new Constant(
                    this.GetExecutionPathVariable(
                        queryItem,
                        firstOpProperty.QueryItemProperty.QueryItem).GetPathSegments().LastOrDefault());
            }

            var secondOpProperty = secondOp as Property;
            if (secondOpProperty != null && secondOpProperty.QueryItemProperty.Name.Equals("QB_query_reference_ref_id"))
            {
                changed = true;
                secondOp = new Constant(this.GetExecutionPathVariable(queryItem, secondOpProperty.QueryItemProperty.QueryItem).GetPathSegments().LastOrDefault());
            }

            return changed ? ReplaceExpressionArguments(expression, firstOp, secondOp) : expression;
        }

        /// <summary>
        /// Builds a new comparison of the same kind with the given operands. Unknown kinds throw
        /// NotSupportedException.
        /// </summary>
        internal static BinaryExpression ReplaceExpressionArguments(BinaryExpression expression, Value left, Value right)
        {
            switch (expression.GetType().Name)
            {
                case nameof(EqualExpression):
                    return new EqualExpression(left, right);
                case nameof(NotEqualExpression):
                    return new NotEqualExpression(left, right);
                case nameof(GreaterExpression):
                    return new GreaterExpression(left, right);
                case nameof(LessExpression):
                    return new LessExpression(left, right);
                case nameof(GreaterOrEqualExpression):
                    return new GreaterOrEqualExpression(left, right);
                case nameof(LessOrEqualExpression):
                    return new LessOrEqualExpression(left, right);
                case nameof(LikeExpression):
                    return new LikeExpression(left, right);
                default:
                    throw new NotSupportedException("Not supported expression type: " + expression.GetType().Name);
            }
        }

        /// <summary>
        /// Returns the constant's string, or null when the operand is not a Constant.
        /// </summary>
        private static string GetAsConst(Value value)
        {
            return (value as Constant)?.Value;
        }

        /// <summary>
        /// Only a "QB_query_reference_path" property becomes a path variable, compared by ordinal
        /// name. Every other operand gives null.
        /// </summary>
        private ExecutionPathVariable GetAsExecutionPathVariable(Value firstOp, QueryItem queryItem)
        {
            QueryItemProperty referenceInfo = (firstOp as Property)?.QueryItemProperty;
            if (!string.Equals(referenceInfo?.Name, "QB_query_reference_path", StringComparison.Ordinal))
            {
                return null;
            }

            return GetExecutionPathVariable(queryItem, referenceInfo.QueryItem);
        }

        /// <summary>
        /// A property on the item being resolved refers to the current path. A property on any
        /// other item refers to the path without its last segment, which is the parent step's path.
        /// </summary>
        private ExecutionPathVariable GetExecutionPathVariable(QueryItem contextQueryItem, QueryItem propertyQueryItem)
        {
            bool byProperty = propertyQueryItem.Equals(contextQueryItem);
            var executionPath = _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
            if (byProperty)
            {
                return executionPath;
            }

            var pathSegments = executionPath.GetPathSegments().ToList();
            return new ExecutionPathVariable(pathSegments.Take(pathSegments.Count() - 1));
        }

        /// <summary>
        /// Picks the first FetchOffsetConfiguration that matches this step. A match is either an
        /// entry whose RefId equals the last path segment, or an entry without a RefId whose
        /// ExecutionPath equals the whole current path. Partition is set only when fetch or offset
        /// is present, while PartitionCandidate always carries the grouping property.
        /// </summary>
        private GetItemFetchConfiguration GetFetchConfig(QueryItem queryItem, QueryItemProperty groupingProperty)
        {
            var executionPathValue = _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
            // With an empty path the refId is the empty string, which no RefId entry can match
            // because those entries must have a non-empty RefId.
            var refId = executionPathValue.GetPathSegments().LastOrDefault() ?? string.Empty;
            FetchOffsetConfiguration config = queryItem.FetchOffsetConfiguration?.FirstOrDefault(
                config => (!string.IsNullOrEmpty(config.RefId) && config.RefId.Equals(refId, StringComparison.Ordinal))
                          || (string.IsNullOrEmpty(config.RefId) && executionPathValue.IsEquals(config.ExecutionPath))); ;

            int? fetch = config?.Fetch;
            int? offset = config?.Offset;

            GetItemFetchConfiguration fetchConfig = new GetItemFetchConfiguration() { 
                Fetch = fetch, 
                Offset = offset, 
                Partition = (fetch.HasValue || offset.HasValue) ? groupingProperty : null, 
                PartitionCandidate = groupingProperty
            };

            return fetchConfig;
        }

        /// <summary>
        /// Builds one JoinPredicate per outgoing reference that is not a filtering reference. A
        /// reference whose child is the item itself throws.
        /// </summary>
        private static List<JoinPredicate> GetRelationships(QueryItem queryItem)
        {
            var joinPredicates = new List<JoinPredicate>();

            foreach (QueryReference queryReference in queryItem.OutgoingReferences.Where(qr => !qr.IsFiltering))
            {
                QueryItem childQueryItem = queryReference.ChildQueryItem;
                if (queryItem.Equals(childQueryItem))
                {
                    throw new NotSupportedException("Query item can not be joined to self.");
                }

                joinPredicates.Add(
                    new JoinPredicate
                    {
                        ParentQuery = queryItem,
                        QueryReferenceRefId = queryReference.RefId,
                        ChildQuery = childQueryItem,
                        Condition = queryReference.Condition
                    }
                    );
            }
            return joinPredicates;
        }

        /// <summary>
        /// Restricts the clone to the matching child keys. In the non-federated case the keys are
        /// child ids taken from the join index, and that index already applied the item's own
        /// condition, so the condition is simply replaced. In the simple case the original
        /// condition is kept and ANDed with a key match. When any parent key is null or empty, the
        /// key match also accepts empty or null child values.
        /// </summary>
        private void UpdateItemCondition(
            QueryItem item,
            bool useSimpleJoin,
            JoinPredicate incomingJoinPredicate,
            QueryItem currentQueryItem,
            ICollection<string> joinIndexKeys,
            IEnumerable<string> parentKeys
            )
        {
            Property childProperty = new Property(
                    new QueryItemProperty
                    {
                        Name = GetChildPropertyName(incomingJoinPredicate),
                        QueryItem = currentQueryItem
                    });

            InExpression joinIndexKeysMatch = new InExpression(childProperty, joinIndexKeys);

            if (useSimpleJoin)
            {
                OrExpression childPropertyCondition = new OrExpression();
                childPropertyCondition.Add(joinIndexKeysMatch);
                if (parentKeys.Any(key => string.IsNullOrEmpty(key)))
                {
                    childPropertyCondition.Add(
                        new EqualExpression(
                            childProperty,
                            new Constant(string.Empty)));

                    childPropertyCondition.Add(new NullExpression(childProperty));
                }

                AndExpression newItemCondition = new AndExpression();
                newItemCondition.Add(item.Condition);
                newItemCondition.Add(childPropertyCondition);
                item.Condition = newItemCondition;
            }
            else
            {
                item.Condition = joinIndexKeysMatch;
            }
        }
    }
}
