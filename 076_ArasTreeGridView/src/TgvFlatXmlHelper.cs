/*
 * Turns query-builder execution callbacks into a tree of rows for a tree grid view definition. The
 * query side calls NeedExecuteQuery and NeedExecuteJoinQuery before each query item runs, to trim
 * fetch sizes, skip unmapped or too-deep branches and narrow conditions to row-context ids. The
 * result side calls FlushRoot for root items and FlushChildsOf for items with children, which
 * build PathNodes through the shared PathManager and record master-row levels in TgvLevelsInfo.
 * Those recorded levels are what later NeedExecuteJoinQuery calls read. CompleteFlush runs
 * RowsBuilder over the fake root and appends the resulting master rows to RootTreeRow.
 */
using Aras.QueryBuilder;
using Aras.TreeGridView.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using QueryDefinition = Aras.QueryBuilder.QueryDefinition;

namespace Aras.TreeGridView
{
    internal class TgvFlatXmlHelper
    {
        #region [ List view] Fields are conceptual representation. Actual implementation could be flexible and adaptive regading the scenario. ]
        /// <summary>
        /// TGV model defintion (analog to flat row model) / Per (TGV definition (Id))
        /// </summary>
        private readonly TgvFlatXmlCache _metaInfoCache;

        /// <summary>
        /// Fetch defined on server side (maybe empty for unlimited = Progressive load)
        /// </summary>
        private readonly int? _fetchPlusOffset;

        /// <summary>
        /// Levels to be expanded
        /// </summary>
        private readonly int _levelsToExpand;
        #endregion

        internal QueryDefinition QueryDefinition { get; set; }

        private readonly PathManager _pathManager;

        /// <summary>
        /// Counts every root result item passed to FlushRoot, mapped or not, so unmapped roots also
        /// move the cut-off point.
        /// </summary>
        private int _rootQueryResultItemsCounter;

        private readonly TgvLevelsInfo _levelsInfo;

        private readonly RowContextData _rowContextData;

        /// <summary>
        /// Maps the last execution path segment (the incoming query reference) to the query item
        /// reached through it; filled only when levels are expanded.
        /// </summary>
        private readonly Dictionary<string, string> _queryItemRefIdByParentQueryReferenceRefId;

        private readonly ILogger<TgvFlatXmlHelper> _logger;

        internal readonly TreeRow RootTreeRow;

        internal TgvFlatXmlHelper(TreeGridViewDefinition viewDefinition, int? fetch, int levelsToExpand,
            PathManager pathManager, ShowMoreOffsetInfo showMoreOffsetInfo, RowContextData rowContextData,
            ILoggerFactory loggerFactory)
        {
            _metaInfoCache = new TgvFlatXmlCache(viewDefinition);

            if (fetch == null && showMoreOffsetInfo?.SkipRowsCount != null)
            {
                // An offset to skip rows can only be honoured together with a fetch limit.
                throw new InvalidOperationException("Unsupported case");
            }

            // Adds the skipped rows to the fetch, so rows before the offset are fetched too; fetch
            // 25 with 50 skipped gives 75, while a fetch below 1 gives null, meaning no limit.
            _fetchPlusOffset = fetch >= 1 ? fetch + (showMoreOffsetInfo?.SkipRowsCount ?? 0) : null;

            _levelsToExpand = levelsToExpand;

            _pathManager = pathManager;
            _rootQueryResultItemsCounter = 0;

            _levelsInfo = new TgvLevelsInfo(_pathManager, _levelsToExpand);

            _rowContextData = rowContextData;
            _queryItemRefIdByParentQueryReferenceRefId = new Dictionary<string, string>();
            _logger = loggerFactory.CreateLogger<TgvFlatXmlHelper>();
             
            RootTreeRow = new TreeRow(TreeRowDefinition.Empty, null);
        }

        internal void NeedExecuteQuery(ExecutionPathVariable executionPath, QueryItem queryItem, GetItemFetchConfiguration fetchConfiguration)
        {
            // Only level-0 items mapped as top or child rows get the limit; fetching one row
            // beyond it matches the cut-off kept in FlushRoot.
            if (_fetchPlusOffset != null && executionPath.GetCurrentLevel() == 0 &&  _metaInfoCache.GetMapOption(queryItem.RefId) == TgvFlatXmlMapOption.TopOrChild)
            {
                fetchConfiguration.Fetch = _fetchPlusOffset + 1;
            }
        }

        internal bool NeedExecuteJoinQuery(VariableStorage variableStorage, QueryItem queryItem, GetItemFetchConfiguration fetchConfiguration, Expression? condition, out Expression? updatedCondition)
        {
            updatedCondition = condition;

            TgvFlatXmlMapOption mapOption = _metaInfoCache.GetMapOption(queryItem.RefId);
            bool isTopOrCild = (mapOption == TgvFlatXmlMapOption.TopOrChild);

            var executionPath = variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
            IEnumerable<string> executionPathSegments = executionPath.GetPathSegments();

            // for expand all needed to request all items
            if (mapOption == TgvFlatXmlMapOption.None && !_metaInfoCache.HasMappedDescendants(executionPathSegments.Last(), queryItem))
            {
                return false;
            }

            if (_fetchPlusOffset != null && mapOption != TgvFlatXmlMapOption.None)
            {
                fetchConfiguration.Fetch = _fetchPlusOffset + 1;
                // Mapped items, joins included, are limited and partitioned the same way as root
                // rows.
                fetchConfiguration.Partition = fetchConfiguration.PartitionCandidate;
            }

            if (_levelsToExpand > 0)
            {
                _queryItemRefIdByParentQueryReferenceRefId[executionPathSegments.Last()] = queryItem.RefId;
                // Levels are recorded per parent path, so the last segment is dropped to look up
                // how many master rows lie above this item.
                var parentExecutionPath = new ExecutionPathVariable(executionPathSegments.Take(executionPathSegments.Count() - 1));
                int? level = _levelsInfo.GetLevel(parentExecutionPath);

                if (level == null)
                {
                    // A parent path with no recorded level produced no tracked result, so there is
                    // nothing to attach this item to.
                    return false;
                }

                //very deep container
                if (level >= _levelsToExpand + 2)
                {
                    // With 2 levels to expand, a level of 4 or more is skipped entirely.
                    return false;
                }

                #region [ Partition single item ] 
                // With 2 levels to expand, level 3 is the first collapsed level: only one top or
                // child row is fetched per partition, and joins are skipped.
                if (level >= (_levelsToExpand + 1))
                {
                    if (!isTopOrCild)
                    {
                        return false;
                    }
                    fetchConfiguration.Fetch = 1;
                    fetchConfiguration.Partition = fetchConfiguration.PartitionCandidate;
                }
                #endregion [ Partition single item ] 
            }

            #region [ Partition ephemeral ]
            if (_rowContextData?.Entries != null)
            {
                foreach (TreeRowItemData rowContextItem in _rowContextData.Entries.Values)
                {
                    // The first context entry whose path equals the current execution path and has
                    // an id wins; later matches are ignored because of the break.
                    if (executionPath.IsEquals(rowContextItem.QbPath) &&
                        !string.IsNullOrEmpty(rowContextItem.Id))
                    {
                        // Restricts this query item to the single item id held in the row context.
                        Expression contextItemExpression = new EqualExpression(
                            new Property(new QueryItemProperty() { Name = "id", QueryItem = queryItem }),
                            new Constant(rowContextItem.Id));

                        if (condition != null)
                        {
                            // Combines the id restriction with the existing condition instead of
                            // replacing it.
                            contextItemExpression = new AndExpression
                            {
                                contextItemExpression,
                                /*According to AND-CNF it is valid*/
                                condition
                            };
                        }

                        updatedCondition = contextItemExpression;
                        break;
                    }
                }
            }
            #endregion [ Partition ephemeral ]

            return true;
        }

        internal void FlushRoot(QueryResultItem rootItemWithoutChilds)
        {
            _rootQueryResultItemsCounter++;
            TreeRowDefinition rowDefinition = _metaInfoCache.GetTreeRowDefinition(rootItemWithoutChilds.QueryItem.RefId);

            // skip root items that are no longer needed
            if (rowDefinition != null
                && _fetchPlusOffset != null
                && _fetchPlusOffset + 1 < _rootQueryResultItemsCounter)
            {
                return;
            }

            // A root with a row definition always becomes a master row, because roots have no
            // parent row to join to.
            TgvFlatXmlMapOption mapOption = rowDefinition == null ? TgvFlatXmlMapOption.None : TgvFlatXmlMapOption.TopOrChild;

            PathNode pathNode = _pathManager.NewPathNode(_pathManager.SingleFakeRootPathNode, rootItemWithoutChilds, rowDefinition, mapOption);

            // Tracking a root records its master-row level for NeedExecuteJoinQuery to look up
            // through the parent path of deeper items.
            _levelsInfo.Track(rootItemWithoutChilds.ExecutionPath, pathNode);
        }

        internal void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds)
        {
            foreach (QueryResultItem nonRootItemWithChild in nonRootItemWithChilds)
            {
                // One result item can belong to several path nodes, and its children are attached
                // under each of them.
                foreach (PathNode nonRootPathNode in _pathManager.GetPathNodes(nonRootItemWithChild))
                {
                    // These stay null when the node has no master, so any mapped child can then
                    // become a master.
                    HashSet<TreeRowDefinition> parentTypeJoinTRDefinitions = null;
                    HashSet<TreeRowDefinition> parentTypeChildTRDefinitions = null;

                    if (nonRootPathNode.MasterTreeRowDefinition != null)
                    {
                        //Join node is never a master (defined while parsing xml)
                        _metaInfoCache.GetParentRowDefinitions(nonRootPathNode.MasterTreeRowDefinition, out parentTypeJoinTRDefinitions, out parentTypeChildTRDefinitions);
                    }

                    foreach (QueryResultItem childItem in nonRootItemWithChild.ChildItems)
                    {
                        // By default a child inherits its parent's master row definition and is
                        // not itself a row.
                        TreeRowDefinition trd = nonRootPathNode.MasterTreeRowDefinition;
                        TgvFlatXmlMapOption mapOption = TgvFlatXmlMapOption.None;

                        TreeRowDefinition childTreeRowDefinition = _metaInfoCache.GetTreeRowDefinition(childItem.QueryItem.RefId);
                        // A mapped child counts as a top or child row only if the master's child
                        // references allow its definition, or if there is no master at all.
                        bool isTopOrChild = (childTreeRowDefinition != null && (parentTypeChildTRDefinitions == null || parentTypeChildTRDefinitions.Contains(childTreeRowDefinition)));

                        if (isTopOrChild)
                        {
                            trd = childTreeRowDefinition; //make it master
                            mapOption = TgvFlatXmlMapOption.TopOrChild;
                        }

                        if (parentTypeJoinTRDefinitions != null && parentTypeJoinTRDefinitions.Contains(childTreeRowDefinition))
                        {
                            if (isTopOrChild)
                            {
                                // A definition that is both a child and a join target of the same
                                // master cannot be mapped unambiguously.
                                throw new InvalidOperationException("Misconfiguration expected");
                            }
                            mapOption = TgvFlatXmlMapOption.Join;
                        }

                        // The new node's MapOption is what TgvLevelsInfo counts, so only
                        // TopOrChild nodes raise the level of their descendants.
                        PathNode childPathNode = _pathManager.NewPathNode(nonRootPathNode, childItem, trd, mapOption);

                        _levelsInfo.Track(childItem.ExecutionPath, childPathNode);
                    }
                }
            }
            _logger.LogDebug("FlushChildsOf: {PathNodesCount}", _pathManager.PathNodesCount);
        }

        internal void CompleteFlush()
        {
            // RowsBuilder gets the same cache and limit, so the row output can apply the offset
            // and fetch counts used during querying.
            RowsBuilder rowsBuilder = new RowsBuilder(_metaInfoCache, _fetchPlusOffset);

            foreach (TreeRow masterRow in rowsBuilder.BuildRows(_pathManager.SingleFakeRootPathNode))
            {
                // Master rows are appended under the empty-definition root row, which is the row
                // handed back to callers.
                this.RootTreeRow.ChildRows.Add(masterRow);
            }
        }
    }
}
