/*
 * Node store looked up by key that can also be enumerated, and Graph exposes that enumeration as
 * its Nodes property.
 */
using System.Collections.Generic;

namespace Aras.Server.DirectedGraph
{
    internal interface IGraphNodesContainer<TKey, TNode> : IEnumerable<TNode>
        where TNode : IGraphNode<TKey>
    {
        void AddNode(TNode node);

        void RemoveNode(TNode node);

        TNode GetNode(TKey key);

        bool HasNode(TKey key);
    }
}
