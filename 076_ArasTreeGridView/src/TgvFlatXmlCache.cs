using Aras.QueryBuilder;
using Aras.TreeGridView.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.TreeGridView
{
    /// <summary>
    /// Provide information intended for speed up frequent repetitive business calculation results
    /// </summary>
    /// <remarks>
    /// Currently only caches results derived from platform <see cref="TreeGridViewDefinition"/>, not here provided: Config, User, Item, ...
    /// </remarks>
    internal class TgvFlatXmlCache
    {
        #region [ List view } Static setup info }. All members should be declared as readonly ]

        /// <summary>
        /// Source of row definitions and references; every cache below is derived from it and never
        /// invalidated, so the definition must not change during this cache's lifetime.
        /// </summary>
        private readonly TreeGridViewDefinition _viewDefinition;

        /// <summary>
        /// If there are TreeRowDefinitions mapped to expansion levels deeper that <see cref="TreeGridViewDefinition.ExpandedLevels"/>
        /// a second TGV data query to backend has to be executed (because of backend rights filtering).
        /// Since this query will contain Join node execution items, no rows will be returned for
        /// mocked root items ("virtual root items"). To anable post-processing of these rows a dummy TGV data node (cached rows?)
        /// with mocked root item has to exist in order to apply row expanded / colapsed state to the second invocation
        /// data response rowss. So these mocked root item are detected in advance on sercer side and also
        /// first post-processed when encountered to update the tree accodringly.
        /// </summary>
        private readonly Dictionary<string, bool> _hasMappedDescendantsByQueryReferenceRefId;

        #region [ List view } Run time setup info }. All members should be lazy built having access to model if loaded first time

        /// <summary>
        /// Caches null results too, so a query item with no row definition is looked up in the view
        /// definition only once.
        /// </summary>
        private readonly Dictionary<string, TreeRowDefinition> _treeRowDefinitionByQueryItemRefId;
        private readonly Dictionary<TreeRowDefinition, TgvFlatXmlMapOption> _mapOptionByTRD;
        private readonly Dictionary<TreeRowDefinition, HashSet<TreeRowDefinition>> _parentTypeJoinTreeRowDefinitionsByTRD;
        private readonly Dictionary<TreeRowDefinition, HashSet<TreeRowDefinition>> _parentTypeChildTreeRowDefinitionsByTRD;

        #endregion [ List view } End run time setup info }

        #endregion [ List view } End Static setup info }

        internal TgvFlatXmlCache(TreeGridViewDefinition viewDefinition)
        {
            _viewDefinition = viewDefinition;
            _treeRowDefinitionByQueryItemRefId = [];
            _mapOptionByTRD = [];
            _parentTypeJoinTreeRowDefinitionsByTRD = [];
            _parentTypeChildTreeRowDefinitionsByTRD = [];

            _hasMappedDescendantsByQueryReferenceRefId = [];
        }

        /// <summary>
        /// Classifies a query item: TopOrChild if any reference to its row definition has no parent
        /// or is a Child reference, else Join if a Join reference exists, else None. TopOrChild
        /// wins when both kinds of reference exist.
        /// </summary>
        internal TgvFlatXmlMapOption GetMapOption(string queryItemRefId)
        {
            TreeRowDefinition rowDefinition = GetTreeRowDefinition(queryItemRefId);

            // Query items without a row definition are never cached here; the null lookup itself
            // is cached in GetTreeRowDefinition.
            if (rowDefinition == null) return TgvFlatXmlMapOption.None;

            if (_mapOptionByTRD.TryGetValue(rowDefinition, out TgvFlatXmlMapOption mapOption)) // Already known ?
            {
                return mapOption;
            }
            if (_viewDefinition.TreeRowReferences.Any(r => r.ChildRefId == rowDefinition.RefId &&
                (string.IsNullOrEmpty(r.ParentRefId) || r.ReferenceType == ReferenceType.Child)))
            {
                _mapOptionByTRD[rowDefinition] = TgvFlatXmlMapOption.TopOrChild;
            }
            else
            {
                bool isJoinNode = _viewDefinition.TreeRowReferences.Any(r => r.ChildRefId == rowDefinition.RefId &&
                    r.ReferenceType == ReferenceType.Join);

                _mapOptionByTRD[rowDefinition] = isJoinNode ? TgvFlatXmlMapOption.Join : TgvFlatXmlMapOption.None;
            }

            return _mapOptionByTRD[rowDefinition];
        }

        /// <summary>
        /// Both out sets are computed and cached together, so a hit in the join dictionary
        /// guarantees an entry in the child dictionary.
        /// </summary>
        internal void GetParentRowDefinitions(TreeRowDefinition rowDefinition,
            out HashSet<TreeRowDefinition> parentTypeJoinTRDefinitions,
            out HashSet<TreeRowDefinition> parentTypeChildTRDefinitions)
        {
            if (_parentTypeJoinTreeRowDefinitionsByTRD.TryGetValue(rowDefinition, out parentTypeJoinTRDefinitions)) // Already known ?
            {
                parentTypeChildTRDefinitions = _parentTypeChildTreeRowDefinitionsByTRD[rowDefinition];
                return;
            }

            HashSet<TreeRowDefinition> joinTreeRowDefinitions = [];
            PopulateJoinTreeRowDefinitions(rowDefinition, joinTreeRowDefinitions);

            HashSet<TreeRowDefinition> childTreeRowDefinitions = [];
            // Child definitions are gathered from the row itself and from every join reachable
            // from it, so a child hung under a join still counts as a child of this row.
            foreach (TreeRowDefinition parentTRD in joinTreeRowDefinitions.Union(new[] { rowDefinition }))
            {
                childTreeRowDefinitions.UnionWith(_viewDefinition.GetRelatedTreeRowDefinitions(parentTRD, ReferenceType.Child));
            }

            _parentTypeJoinTreeRowDefinitionsByTRD[rowDefinition] = joinTreeRowDefinitions;
            _parentTypeChildTreeRowDefinitionsByTRD[rowDefinition] = childTreeRowDefinitions;

            parentTypeJoinTRDefinitions = joinTreeRowDefinitions;
            parentTypeChildTRDefinitions = childTreeRowDefinitions;
        }

        /// <summary>
        /// Recursively collects all Join definitions reachable from the row. The recursion has no
        /// visited check and relies on the view definition having no cycle of Join references.
        /// </summary>
        private void PopulateJoinTreeRowDefinitions(TreeRowDefinition parentRow, HashSet<TreeRowDefinition> result)
        {
            HashSet<TreeRowDefinition> parentJoinTreeRowDefinitions = _viewDefinition.GetRelatedTreeRowDefinitions(parentRow, ReferenceType.Join).ToHashSet();
            result.UnionWith(parentJoinTreeRowDefinitions);

            foreach (TreeRowDefinition parentJoinTreeRowDefinition in parentJoinTreeRowDefinitions)
            {
                PopulateJoinTreeRowDefinitions(parentJoinTreeRowDefinition, result);
            }
        }

        internal TreeRowDefinition GetTreeRowDefinition(string queryItemRefId)
        {
            if (_treeRowDefinitionByQueryItemRefId.TryGetValue(queryItemRefId, out TreeRowDefinition treeRowDefinition))
            {
                return treeRowDefinition;
            }

            // SingleOrDefault throws if two row definitions share the same query item ref id, so
            // that id must be unique within the view definition.
            treeRowDefinition = _viewDefinition.TreeRowDefinitions.SingleOrDefault(def => string.Equals(queryItemRefId, def.QueryItemRefId, StringComparison.Ordinal));
            _treeRowDefinitionByQueryItemRefId[queryItemRefId] = treeRowDefinition;
            return treeRowDefinition;
        }

        /// <summary>
        /// Result is cached per incoming reference ref id, not per query item, since the nearest
        /// mapped ancestor depends on which reference the item was reached through.
        /// </summary>
        internal bool HasMappedDescendants(string incomingQueryReferenceRefId, QueryItem unmappedQueryItem)
        {
            if (_hasMappedDescendantsByQueryReferenceRefId.TryGetValue(incomingQueryReferenceRefId, out bool hasMappedDescendants))
            {
                return hasMappedDescendants;
            }

            HashSet<string> visitedQueryItemRefIds = new HashSet<string>([unmappedQueryItem.RefId]);
            // First throws if the item has no incoming reference with this ref id. The visited set
            // is shared with the descendant search below, so ancestors are not walked again as
            // descendants.
            TreeRowDefinition ancestor = GetAncestor(unmappedQueryItem.IncomingReferences.First(qr => qr.RefId == incomingQueryReferenceRefId), visitedQueryItemRefIds);
            HashSet<TreeRowDefinition> ancestorJoinsOrChilds = null;

            if (ancestor != null)
            {
                GetParentRowDefinitions(ancestor, out HashSet<TreeRowDefinition>? ancestorJoins, out HashSet<TreeRowDefinition>? ancestorChilds);
                ancestorJoinsOrChilds = new HashSet<TreeRowDefinition>(ancestorJoins.Union(ancestorChilds));
            }

            hasMappedDescendants = HasMappedDescendants(unmappedQueryItem, ancestor, ancestorJoinsOrChilds, visitedQueryItemRefIds);
            // Add rather than indexer: a second result for the same key would throw, which cannot
            // happen because of the early return above.
            _hasMappedDescendantsByQueryReferenceRefId.Add(incomingQueryReferenceRefId, hasMappedDescendants);
            return hasMappedDescendants;
        }

        /// <summary>
        /// Depth-first search that stops at the first mapped descendant on each branch. With an
        /// ancestor, only that first hit's membership in the ancestor's joins or children decides
        /// the result; later outgoing references are not examined.
        /// </summary>
        private bool HasMappedDescendants(QueryItem queryItem, TreeRowDefinition ancestorTreeRowDefinition, HashSet<TreeRowDefinition> ancestorJoinsOrChilds, HashSet<string> visitedQueryItemRefIds)
        {
            foreach (QueryReference outgoingReference in queryItem.OutgoingReferences)
            {
                TreeRowDefinition rowDefinition = GetTreeRowDefinition(outgoingReference.ChildQueryItem.RefId);

                if (rowDefinition != null)
                {
                    if (ancestorTreeRowDefinition == null)
                    {
                        return true;
                    }
                    return ancestorJoinsOrChilds.Contains(rowDefinition);
                }

                if (!visitedQueryItemRefIds.Contains(outgoingReference.ChildQueryItem.RefId))
                {
                    visitedQueryItemRefIds.Add(outgoingReference.ChildQueryItem.RefId);
                    if (HasMappedDescendants(outgoingReference.ChildQueryItem, ancestorTreeRowDefinition, ancestorJoinsOrChilds, visitedQueryItemRefIds))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks up incoming references to the nearest query item mapped as TopOrChild. Join-mapped
        /// and unmapped parents are passed through, and already visited items yield null to break
        /// cycles.
        /// </summary>
        private TreeRowDefinition GetAncestor(QueryReference queryReference, HashSet<string> visitedQueryItemRefIds)
        {
            if (queryReference.ParentQueryItem == null)
            {
                return null;
            }
            if (visitedQueryItemRefIds.Contains(queryReference.ParentQueryItem.RefId)) { return null; }

            visitedQueryItemRefIds.Add(queryReference.ParentQueryItem.RefId);
            TreeRowDefinition rowDefinition = GetTreeRowDefinition(queryReference.ParentQueryItem.RefId);

            /*
              If Parent-Child relationship is intended - find TRD that is Top parent (or Parent node of Child node):
              Because of edit single item enhancements - Join nodes have to be parents during db query (Join node needs to be a parent of child node but cannot be a top or parent of top) - collapsable tree support.
             */
            if (rowDefinition != null && GetMapOption(queryReference.ParentQueryItem.RefId) == TgvFlatXmlMapOption.TopOrChild)
            {
                return rowDefinition;
            }

            // The first incoming reference that yields a non-null ancestor wins; the rest are not
            // evaluated because FirstOrDefault is lazy.
            rowDefinition = queryReference.ParentQueryItem.IncomingReferences
                .Select(qr => GetAncestor(qr, visitedQueryItemRefIds))
                .FirstOrDefault(trd => trd != null);

            return rowDefinition;
        }
    }
} 
