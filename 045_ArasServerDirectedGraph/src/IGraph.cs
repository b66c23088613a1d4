/*
 * Contract for a keyed directed graph that finds nodes by key and edges by parent or child key. In
 * the implementation, RemoveNode bridges the removed node's incoming edges to its outgoing ones.
 */
using System.Collections.Generic;

namespace Aras.Server.DirectedGraph
{
    internal interface IGraph<TKey, TNode, TEdge>
        where TNode : IGraphNode<TKey>
        where TEdge : IGraphEdge<TKey>
    {
        IEnumerable<TNode> Nodes { get; }

        void AddNode(TNode node);

        void RemoveNode(TNode node);

        TNode GetNode(TKey key);

        bool HasNode(TKey key);

        void AddEdge(TEdge edge);

        void RemoveEdge(TEdge edge);

        IEnumerable<TEdge> GetEdgesByParentKey(TKey key);

        IEnumerable<TEdge> GetEdgesByChildKey(TKey key);

        bool HasEdge(TKey parentKey, TKey childKey);
    }
}
