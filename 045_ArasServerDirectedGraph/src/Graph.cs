/*
 * Keeps a directed graph as a node store plus an edge store indexed by both parent and child key,
 * and each public member except RemoveNode forwards to one of them. Edges are kept apart from
 * nodes, so AddEdge does not require either key to be a node. RemoveNode reroutes paths through
 * the removed node by concatenating each incoming edge with each outgoing edge, so A->X and X->C
 * become A->C. Only after that is the node itself dropped.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.DirectedGraph
{
    internal class Graph<TKey, TNode, TEdge> : IGraph<TKey, TNode, TEdge>
        where TNode : IGraphNode<TKey>
        where TEdge : IGraphEdge<TKey>, IConcatableGraphEdge<TKey, TEdge>
    {
        private readonly IGraphNodesContainer<TKey, TNode> _nodes = new GraphNodesContainer<TKey, TNode>();
        private readonly IGraphEdgesContainer<TKey, TEdge> _edges = new GraphEdgesContainer<TKey, TEdge>();

        public IEnumerable<TNode> Nodes => _nodes;

        public void AddNode(TNode node) => _nodes.AddNode(node);

        public void RemoveNode(TNode node)
        {
            if (!_nodes.HasNode(node.Key))
            {
                return;
            }

            // ToArray takes snapshots because the edge removals below change the dictionaries
            // whose live Values these lookups return.
            var incomingEdges = _edges.GetByChildKey(node.Key).ToArray();
            var outcomingEdges = _edges.GetByParentKey(node.Key).ToArray();

            // With no incoming edge there is nothing to bridge, so the else branch only drops the
            // outgoing edges.
            if (incomingEdges.Any())
            {
                for (var i = 0; i < incomingEdges.Length; i++)
                {
                    var incomingEdge = incomingEdges[i];
                    _edges.RemoveEdge(incomingEdge);
                    for (var j = 0; j < outcomingEdges.Length; j++)
                    {
                        var outcomingEdge = outcomingEdges[j];

                        // Outgoing edges are removed once, during the first incoming edge, while
                        // the snapshot keeps them available for every later incoming edge. For
                        // example, A->X, B->X and X->C yield A->C and B->C.
                        if (i == 0)
                        {
                            _edges.RemoveEdge(outcomingEdge);
                        }

                        // A joined edge runs from the incoming edge's parent to the outgoing
                        // edge's child; an edge that already joins that pair is kept instead.
                        var joinedEdge = outcomingEdge.ConcatWithIncomingEdge(incomingEdge);
                        // This check also stops AddEdge from throwing, because the edge store
                        // holds only one edge per parent-child pair.
                        if (!HasEdge(joinedEdge.ParentKey, joinedEdge.ChildKey))
                        {
                            AddEdge(joinedEdge);
                        }
                    }
                }
            }
            else
            {
                for (var i = 0; i < outcomingEdges.Length; i++)
                {
                    var outcomingEdge = outcomingEdges[i];
                    _edges.RemoveEdge(outcomingEdge);
                }
            }

            _nodes.RemoveNode(node);
        }

        public TNode GetNode(TKey key) => _nodes.GetNode(key);

        public bool HasNode(TKey key) => _nodes.HasNode(key);

        public void AddEdge(TEdge edge) => _edges.AddEdge(edge);

        public void RemoveEdge(TEdge edge) => _edges.RemoveEdge(edge);

        public IEnumerable<TEdge> GetEdgesByParentKey(TKey key) => _edges.GetByParentKey(key);

        public IEnumerable<TEdge> GetEdgesByChildKey(TKey key) => _edges.GetByChildKey(key);

        public bool HasEdge(TKey parentKey, TKey childKey) => _edges.HasEdge(parentKey, childKey);
    }
}
