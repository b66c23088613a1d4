/*
 * Keeps nodes in a dictionary keyed by their Key. AddNode throws on a duplicate key, GetNode
 * throws KeyNotFoundException for an unknown key, RemoveNode ignores an absent key, and
 * enumeration yields the stored nodes.
 */
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.DirectedGraph
{
    internal class GraphNodesContainer<TKey, TNode> : IGraphNodesContainer<TKey, TNode>
        where TNode : IGraphNode<TKey>
    {
        private readonly Dictionary<TKey, TNode> _nodes = new Dictionary<TKey, TNode>();

        public void AddNode(TNode node) => _nodes.Add(node.Key, node);

        public void RemoveNode(TNode node) => _nodes.Remove(node.Key);

        public TNode GetNode(TKey key) => _nodes[key];

        public bool HasNode(TKey key) => _nodes.ContainsKey(key);

        public IEnumerator<TNode> GetEnumerator() => _nodes.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
