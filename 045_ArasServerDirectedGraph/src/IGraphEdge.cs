/*
 * An edge identified by its parent and child node keys; the edge containers index edges by this
 * pair.
 */
namespace Aras.Server.DirectedGraph
{
    internal interface IGraphEdge<TKey>
    {
        TKey ParentKey { get; }

        TKey ChildKey { get; }
    }
}
