/*
 * A node identified by its Key, which the node container uses as its dictionary key.
 */
namespace Aras.Server.DirectedGraph
{
    internal interface IGraphNode<TKey>
    {
        TKey Key { get; }
    }
}
