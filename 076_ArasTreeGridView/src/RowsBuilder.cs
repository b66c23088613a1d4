/*
 * Turns a tree of PathNode query results into nested TreeRow objects. BuildRows wraps the root
 * node in a synthetic PathRow, and CreateChildren then expands it recursively. For each node that
 * has to be expanded, RowsBuilderTupleCreator yields tuples, and each tuple becomes a child
 * PathRow that keeps only the nodes with a map option other than None. GetChildTopOrChildNodes
 * decides which descendants become the next level. It passes through None nodes, stops at
 * TopOrChild nodes not already in the parent's row, and follows Join nodes only where they match
 * the parent's joined node. CreateRow then converts the PathRow tree into TreeRows.
 */
#region Using

using Aras.QueryBuilder;
using Aras.TreeGridView.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

#nullable enable

#endregion

namespace Aras.TreeGridView
{
  internal class RowsBuilder
  {
    #region Fields
    private readonly TgvFlatXmlCache _metaInfoCache;
    private readonly RowsBuilderTupleCreator _tuplesCreator;
    /// <summary>
    /// Cache of each node's children grouped into segments, so a node reached again is not
    /// regrouped.
    /// </summary>
    private readonly Dictionary<PathNode, List<PathNodeSegment>> _childsAsSegmentsByPathNode;
    /// <summary>
    /// Cache, per node, of hash sets of Join children sharing a reference RefId. It is used only
    /// for segments of three or more children.
    /// </summary>
    private readonly Dictionary<PathNode, List<HashSet<PathNode>>> _childsAsHashSetListByPathNode;
    #endregion Fields

    #region Constructors
    internal RowsBuilder(TgvFlatXmlCache metaInfoCache, int? fetchPlusOffset)
    {
      _metaInfoCache = metaInfoCache;
      _tuplesCreator = new RowsBuilderTupleCreator(fetchPlusOffset);
      _childsAsSegmentsByPathNode = new Dictionary<PathNode, List<PathNodeSegment>>();
      _childsAsHashSetListByPathNode = new Dictionary<PathNode, List<HashSet<PathNode>>>();
    }
    #endregion Constructors

    #region Methods
    internal IEnumerable<TreeRow> BuildRows(PathNode rootNode)
    {
      // Synthetic root whose only mapped node is the query root. It has no row definition of its
      // own.
      PathRow pathRoot = new PathRow(new[] { rootNode });

      CreateChildren(pathRoot);
      TreeRow treeRoot = CreateRow(pathRoot, isRoot: true);
      // The synthetic root row is dropped, and its children are the top-level rows.
      return treeRoot.ChildRows;
    }

    private TreeRow CreateRow(PathRow pathRow, bool isRoot)
    {
      TreeRow treeRow;
      if (isRoot)
      {
        treeRow = new TreeRow(null, null);
      }
      else
      {
        List<TreeRowItem> treeRowItems = new List<TreeRowItem>(pathRow.MappedPathNodes.Count);

        foreach (PathNode pathNode in pathRow.MappedPathNodes)
        {
          TreeRowDefinition treeRowDefinition = _metaInfoCache.GetTreeRowDefinition(pathNode.QueryItemRefId);

          Aras.QueryBuilder.QueryResultItem qitem = pathNode.QueryResultItem;
          TreeRowItem treeRowItem = new TreeRowItem(treeRowDefinition, pathNode.QueryResultItemContainer, pathNode.ItemId, pathNode.QueryItemRefId,
            qitem.ExecutionPath.GetPath(), qitem.QueryItem.Alias);

          treeRowItems.Add(treeRowItem);
        }

        // The row definition comes from the first mapped node. At this point the PathRow holds at
        // least one node, because CreateRow skips empty child rows.
        treeRow = new TreeRow(_metaInfoCache.GetTreeRowDefinition(pathRow.MappedPathNodes.First().QueryItemRefId), treeRowItems);
      }

      foreach (PathRow childPathRow in pathRow.Childs)
      {
        // A PathRow whose tuple held only None nodes has no mapped nodes. It produces no TreeRow,
        // and none of its descendants appear either.
        if (childPathRow.MappedPathNodes.Count == 0)
        {
          continue;
        }

        TreeRow childTreeRow = CreateRow(childPathRow, isRoot: false);
        treeRow.ChildRows.Add(childTreeRow);
      }
      
      return treeRow;
    }

    private void CreateChildren(PathRow pathRow)
    {
      List<PathNodeSegment> mappedPathNodesSegments = CreateSegments(pathRow.MappedPathNodes);
      // Distinct removes a node reached from two mapped nodes of the same row, so its tuples are
      // not created twice.
      IEnumerable<PathNode> pathNodesJoinedSelfOrDescendant = pathRow.MappedPathNodes.SelectMany(n => GetChildTopOrChildNodes(n, mappedPathNodesSegments)).Distinct();
      
      foreach (PathNode pathNode in pathNodesJoinedSelfOrDescendant)
      {
        IEnumerable<PathNodeTuple> nodeTuples = _tuplesCreator.CreateTuples(pathNode);
        foreach (PathNodeTuple tuple in nodeTuples)
        {
          // None nodes stay in the tuple for expansion but are not shown as row items.
          PathRow childPathRow = new PathRow(tuple.AllPathNodes.Where(pn => pn.MapOption != TgvFlatXmlMapOption.None));
          pathRow.AddChild(childPathRow);
        }
      }

      // Recursion runs only after all children of this row exist, so each child row is expanded in
      // the order it was added.
      foreach (PathRow childPathRow in pathRow.Childs)
      {
        CreateChildren(childPathRow);
      }
    }

    /// <summary>
    /// Returns the nodes under currentPathNode that should start new child rows. Children of
    /// TopOrChild segments become results unless the parent row's matching segment already holds
    /// them, in which case the walk continues below them. None children are transparent and are
    /// always descended into. A Join segment is followed only through the node the parent row's
    /// segment joined on.
    /// </summary>
    private IEnumerable<PathNode> GetChildTopOrChildNodes(PathNode currentPathNode, IEnumerable<PathNodeSegment> parentSegments)
    {
      List<PathNode> resultNodes = new List<PathNode>();
      if (!_childsAsSegmentsByPathNode.TryGetValue(currentPathNode, out List<PathNodeSegment>? childSegments))
      {
        childSegments = CreateSegments(currentPathNode.Childs);
        _childsAsSegmentsByPathNode.Add(currentPathNode, childSegments);
      }

      foreach (PathNodeSegment childSegment in childSegments)
      {
        // A parent segment matches when both the map option and the query reference RefId are
        // equal.
        PathNodeSegment? parentSegment = parentSegments.FirstOrDefault(s => s.MapOption == childSegment.MapOption
          && s.QueryReferenceRefId == childSegment.QueryReferenceRefId);

        PathNode? joinedParentNode = null;
        switch (childSegment.MapOption)
        {
          case TgvFlatXmlMapOption.TopOrChild:
            {
              foreach (PathNode currentChildNode in childSegment.Childs)
              {
                if (parentSegment != null && parentSegment.Childs.Contains(currentChildNode))
                {
                  IEnumerable<PathNode> childResultNodes = GetChildTopOrChildNodes(currentChildNode, parentSegments);
                  resultNodes.AddRange(childResultNodes);
                }
                else
                {
                  resultNodes.Add(currentChildNode);
                }
              }
              break;
            }

          case TgvFlatXmlMapOption.None:
            {
              foreach (PathNode currentChildNode in childSegment.Childs)
              {
                IEnumerable<PathNode> childResultNodes = GetChildTopOrChildNodes(currentChildNode, parentSegments);
                resultNodes.AddRange(childResultNodes);
              }

              break;
            }

          case TgvFlatXmlMapOption.Join:
            {
              if (parentSegment != null)
              {
                // Single requires the parent's Join segment to hold exactly one node, and it
                // throws otherwise.
                joinedParentNode = parentSegment.Childs.Single();
                // For fewer than three children a linear Contains is used. From three on, a
                // HashSet is built once per node and reference RefId and is then reused from the
                // cache.
                if (childSegment.Childs.Count < 3)
                {
                  if (!childSegment.Childs.Contains(joinedParentNode))
                  {
                    joinedParentNode = null;
                  }
                }
                else
                {
                  if (!_childsAsHashSetListByPathNode.TryGetValue(currentPathNode, out List<HashSet<PathNode>>? childrenWithSameReferenceRefIds))
                  {
                    childrenWithSameReferenceRefIds = new List<HashSet<PathNode>>(childSegments.Count);
                    _childsAsHashSetListByPathNode.Add(currentPathNode, childrenWithSameReferenceRefIds);
                  }

                  // Each cached set came from a non-empty segment, so First() always has an
                  // element.
                  HashSet<PathNode>? pathNodesHashSet = childrenWithSameReferenceRefIds.FirstOrDefault(c => c.First().QueryReferenceRefId == childSegment.QueryReferenceRefId);
                  if (pathNodesHashSet == null)
                  {
                    pathNodesHashSet = new HashSet<PathNode>(childSegment.Childs);
                    childrenWithSameReferenceRefIds.Add(pathNodesHashSet);
                  }

                  // If the parent's joined node is not among these children, this Join branch adds
                  // nothing.
                  if (!pathNodesHashSet.Contains(joinedParentNode))
                  {
                    joinedParentNode = null;
                  }
                }

                if (joinedParentNode != null)
                {
                  IEnumerable<PathNode> childResultNodes = GetChildTopOrChildNodes(joinedParentNode, parentSegments);
                  resultNodes.AddRange(childResultNodes);
                }
              }
              break;
            }

          default:
            {
              // Any map option other than TopOrChild, None or Join stops the build.
              throw new InvalidOperationException("Unsupported case");
            }
        }
      }

      return resultNodes;
    }

    /// <summary>
    /// Groups nodes by the pair of map option and query reference RefId, keeping first-seen order.
    /// Nodes (Join,"r1"), (None,"r2") and (Join,"r1") give two segments, the first holding two
    /// nodes.
    /// </summary>
    static private List<PathNodeSegment> CreateSegments(IEnumerable<PathNode> pathNodes)
    {
      List<PathNodeSegment> resultSegments = new List<PathNodeSegment>();
      foreach (PathNode pathNode in pathNodes)
      {
        PathNodeSegment? segment = resultSegments.FirstOrDefault(s => s.MapOption == pathNode.MapOption && s.QueryReferenceRefId == pathNode.QueryReferenceRefId);
        if (segment == null)
        {
          segment = new PathNodeSegment(pathNode.QueryReferenceRefId, pathNode.MapOption);
          resultSegments.Add(segment);
        }

        segment.Childs.Add(pathNode);
      }

      return resultSegments;
    }
    #endregion Methods
  }
}
