using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;
using Aras.TreeGridView.Model;

namespace Aras.TreeGridView
{
    /// <summary>
    /// Keeps the tree of path nodes made from flushed query results, under one fake root node,
    /// and refuses to grow past the maximum count of fetched items.
    /// </summary>
    internal class PathManager
    {
        private readonly IErrorLookup _errorLookup;
        private readonly int _maxFetchItemsCount;
        private readonly Dictionary<QueryResultItem, List<PathNode>> _pathNodesByQueryResultItem = new Dictionary<QueryResultItem, List<PathNode>>();

        internal PathManager(IErrorLookup errorLookup, int maxFetchItemsCount)
        {
            _errorLookup = errorLookup;
            _maxFetchItemsCount = maxFetchItemsCount;
            SingleFakeRootPathNode = new PathNode(null, null, null, TgvFlatXmlMapOption.None);
        }

        internal PathNode SingleFakeRootPathNode { get; }

        internal int PathNodesCount { get; private set; }

        internal PathNode NewPathNode(PathNode parent, QueryResultItem queryResultItem, TreeRowDefinition masterTreeRowDefinition, TgvFlatXmlMapOption mapOption)
        {
            if (_maxFetchItemsCount >= 0 && PathNodesCount >= _maxFetchItemsCount)
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0} More than {1} items are fetched (tgv_MaxFetchItemsCount).", _errorLookup.Lookup("rb_TGVError"), _maxFetchItemsCount));
            }

            PathNode pathNode = new PathNode(parent, queryResultItem, masterTreeRowDefinition, mapOption);
            parent.Childs.Add(pathNode);
            if (!_pathNodesByQueryResultItem.TryGetValue(queryResultItem, out List<PathNode> pathNodes))
            {
                pathNodes = new List<PathNode>();
                _pathNodesByQueryResultItem.Add(queryResultItem, pathNodes);
            }
            pathNodes.Add(pathNode);
            PathNodesCount++;
            return pathNode;
        }

        internal IEnumerable<PathNode> GetPathNodes(QueryResultItem queryResultItem)
        {
            return _pathNodesByQueryResultItem.TryGetValue(queryResultItem, out List<PathNode> pathNodes) ? pathNodes.ToArray() : Array.Empty<PathNode>();
        }
    }

    /// <summary>
    /// One query result item at one place in the result tree. The item's XML is kept here because
    /// the executor releases it once the item is flushed.
    /// </summary>
    internal class PathNode
    {
        internal PathNode(PathNode parent, QueryResultItem queryResultItem, TreeRowDefinition masterTreeRowDefinition, TgvFlatXmlMapOption mapOption)
        {
            Parent = parent;
            QueryResultItem = queryResultItem;
            QueryResultItemContainer = queryResultItem?.ItemContainer;
            MasterTreeRowDefinition = masterTreeRowDefinition;
            MapOption = mapOption;
            if (queryResultItem != null && queryResultItem.KeyPropertyValueByName.TryGetValue("id", out string itemId))
            {
                ItemId = itemId;
            }
            QueryItemRefId = queryResultItem?.QueryItem.RefId;
            QueryReferenceRefId = queryResultItem?.ExecutionPath.GetPathSegments().LastOrDefault();
        }

        internal PathNode Parent { get; }
        internal List<PathNode> Childs { get; } = new List<PathNode>();
        internal QueryResultItem QueryResultItem { get; }
        internal XmlElement QueryResultItemContainer { get; }
        internal TreeRowDefinition MasterTreeRowDefinition { get; }
        internal TgvFlatXmlMapOption MapOption { get; }
        internal string ItemId { get; }
        internal string QueryItemRefId { get; }

        /// <summary>
        /// The ref id of the query reference the item was reached through; null for root items.
        /// </summary>
        internal string QueryReferenceRefId { get; }
    }

    /// <summary>
    /// The path nodes that make up one display row, and the rows below it.
    /// </summary>
    internal class PathRow
    {
        internal PathRow(IEnumerable<PathNode> mappedPathNodes)
        {
            MappedPathNodes = mappedPathNodes.ToList();
        }

        internal List<PathNode> MappedPathNodes { get; }
        internal List<PathRow> Childs { get; } = new List<PathRow>();

        internal void AddChild(PathRow child)
        {
            Childs.Add(child);
        }
    }

    /// <summary>
    /// One combination of a node with one alternative of each of its joins.
    /// </summary>
    internal class PathNodeTuple
    {
        internal PathNodeTuple(IEnumerable<PathNode> allPathNodes)
        {
            AllPathNodes = allPathNodes.ToList();
        }

        internal List<PathNode> AllPathNodes { get; }
    }

    /// <summary>
    /// Nodes that share one map option and one incoming query reference.
    /// </summary>
    internal class PathNodeSegment
    {
        internal PathNodeSegment(string queryReferenceRefId, TgvFlatXmlMapOption mapOption)
        {
            QueryReferenceRefId = queryReferenceRefId;
            MapOption = mapOption;
        }

        internal string QueryReferenceRefId { get; }
        internal TgvFlatXmlMapOption MapOption { get; }
        internal List<PathNode> Childs { get; } = new List<PathNode>();
    }
}
