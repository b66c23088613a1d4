/*
 * Stores edges in two mirrored indexes, parent key to child key to edge and child key to parent
 * key to edge, so lookups from either end are dictionary hits. Each ordered pair holds at most one
 * edge, and AddEdge and RemoveEdge update both indexes together.
 */
using System;
using System.Collections.Generic;

namespace Aras.Server.DirectedGraph
{
    internal class GraphEdgesContainer<TKey, TEdge> : IGraphEdgesContainer<TKey, TEdge>
        where TEdge : IGraphEdge<TKey>
    {
        private readonly Dictionary<TKey, Dictionary<TKey, TEdge>> _outcomingEdges =
            new Dictionary<TKey, Dictionary<TKey, TEdge>>();

        private readonly Dictionary<TKey, Dictionary<TKey, TEdge>> _incomingEdges =
            new Dictionary<TKey, Dictionary<TKey, TEdge>>();

        public void AddEdge(TEdge edge)
        {
            if (edge == null)
            {
                throw new ArgumentNullException(nameof(edge));
            }

            EnsureKeyPresence(_outcomingEdges, edge.ParentKey);
            EnsureKeyPresence(_incomingEdges, edge.ChildKey);

            // Dictionary.Add throws ArgumentException when an edge for the same parent and child
            // is already stored.
            _outcomingEdges[edge.ParentKey].Add(edge.ChildKey, edge);
            _incomingEdges[edge.ChildKey].Add(edge.ParentKey, edge);
        }

        public void RemoveEdge(TEdge edge)
        {
            // Matches on keys only, so it removes whatever edge holds that pair. An absent edge is
            // ignored, and inner dictionaries that become empty are kept.
            if (_outcomingEdges.TryGetValue(edge.ParentKey, out var outcomingEdgeStorage))
            {
                outcomingEdgeStorage.Remove(edge.ChildKey);
            }

            if (_incomingEdges.TryGetValue(edge.ChildKey, out var incomingEdgeStorage))
            {
                incomingEdgeStorage.Remove(edge.ParentKey);
            }
        }

        public IEnumerable<TEdge> GetByParentKey(TKey key)
        {
            // An unknown key gets an empty entry, so the result is empty rather than an exception.
            // The returned Values is a live view of that entry.
            EnsureKeyPresence(_outcomingEdges, key);
            return _outcomingEdges[key].Values;
        }

        public IEnumerable<TEdge> GetByChildKey(TKey key)
        {
            EnsureKeyPresence(_incomingEdges, key);
            return _incomingEdges[key].Values;
        }

        public bool HasEdge(TKey parentKey, TKey childKey) => _outcomingEdges.TryGetValue(parentKey, out var outcomingEdgesStorage)
            && outcomingEdgesStorage.ContainsKey(childKey)
            && _incomingEdges.TryGetValue(childKey, out var incomingEdgesStorage)
            && incomingEdgesStorage.ContainsKey(parentKey);

        private static void EnsureKeyPresence(Dictionary<TKey, Dictionary<TKey, TEdge>> edges, TKey key)
        {
            if (!edges.ContainsKey(key))
            {
                edges[key] = new Dictionary<TKey, TEdge>();
            }
        }
    }
}
