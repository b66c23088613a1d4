/*
 * Edge store searched by parent or child key. Graph checks HasEdge before adding because the store
 * keeps one edge per parent-child pair.
 */
using System.Collections.Generic;

namespace Aras.Server.DirectedGraph
{
    internal interface IGraphEdgesContainer<TKey, TEdge>
        where TEdge : IGraphEdge<TKey>
    {
        void AddEdge(TEdge edge);

        void RemoveEdge(TEdge edge);

        IEnumerable<TEdge> GetByParentKey(TKey key);

        IEnumerable<TEdge> GetByChildKey(TKey key);

        bool HasEdge(TKey parentKey, TKey childKey);
    }
}
