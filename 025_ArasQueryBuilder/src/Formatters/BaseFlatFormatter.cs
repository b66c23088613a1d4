/*
 * Builds a directed graph of query results keyed by integer flat ids, so that each distinct result
 * becomes one node however many parents reach it. FlushRoot adds a root as a node. FlushChildsOf
 * adds each child as a node and links it to its parent with an edge, and the shared id creator
 * turns every result into its key. Subclasses decide what a node and an edge hold through
 * CreateGraphNode and CreateGraphEdge. Results that match IgnoreQueryResultPredicate still become
 * nodes, but they are also collected in _nodesToRemove.
 */
using Aras.Server.DirectedGraph;

namespace Aras.QueryBuilder.Formatters;

internal abstract class BaseFlatFormatter<TNode, TEdge> : BaseFormatter
    where TNode : IGraphNode<int>
    where TEdge : IGraphEdge<int>, IConcatableGraphEdge<int, TEdge>
{
    protected readonly IGraph<int, TNode, TEdge> _graph;
    protected readonly IFlatXmlIdCreator _idCreator;
    /// <summary>
    /// Holds nodes whose result matched IgnoreQueryResultPredicate; these nodes are still added to
    /// the graph like any other.
    /// </summary>
    protected readonly List<TNode> _nodesToRemove;

    protected abstract TNode CreateGraphNode(int nodeKey, QueryResultItem item);

    protected abstract TEdge CreateGraphEdge(int parentKey, int childKey, ExecutionPathVariable executionPath);

    protected BaseFlatFormatter(IGraph<int, TNode, TEdge> graph, IFlatXmlIdCreator idCreator, IGetItem getItem) :
        base(getItem)
    {
        _graph = graph;
        _idCreator = idCreator;
        _nodesToRemove = new List<TNode>();
    }

    internal override void FlushRoot(QueryResultItem rootItem)
    {
        ProcessQueryResultIntoGraphAsNode(rootItem);
    }

    internal override void FlushChildsOf(ICollection<QueryResultItem> parents)
    {
        foreach (var p in parents)
        {
            // The parent key must match the key the parent got when it was flushed; the id creator
            // returns the same int for the same id, ref id and path.
            var parentKey = _idCreator.GetFlatId(p);

            foreach (var childItem in p.ChildItems)
            {
                var childKey = ProcessQueryResultIntoGraphAsNode(childItem);

                ProcessQueryResultIntoGraphAsEdge(parentKey, childKey, childItem.ExecutionPath);
            }
        }
    }

    /// <summary>
    /// By default a result is ignored when its query item is a filtering one.
    /// </summary>
    protected virtual Predicate<QueryResultItem> IgnoreQueryResultPredicate => item => item.QueryItem.IsFiltering;

    protected virtual int ProcessQueryResultIntoGraphAsNode(QueryResultItem item)
    {
        var key = _idCreator.GetFlatId(item);

        // A result that is reached a second time returns its existing key without calling
        // CreateGraphNode, so it is not rebuilt and not added to _nodesToRemove twice.
        if (_graph.HasNode(key))
        {
            return key;
        }

        var node = CreateGraphNode(key, item);

        if (IgnoreQueryResultPredicate(item))
        {
            _nodesToRemove.Add(node);
        }

        _graph.AddNode(node);

        return key;
    }

    protected virtual void ProcessQueryResultIntoGraphAsEdge(int parentKey, int childKey,
        ExecutionPathVariable executionPath)
    {
        // A parent and child that are already linked get no second edge, even when they are
        // reached by another execution path.
        if (_graph.HasEdge(parentKey, childKey))
        {
            return;
        }

        var edge = CreateGraphEdge(parentKey, childKey, executionPath);

        _graph.AddEdge(edge);
    }
}
