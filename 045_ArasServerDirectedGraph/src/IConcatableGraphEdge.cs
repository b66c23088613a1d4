/*
 * Lets an edge be joined with an adjacent edge on its incoming or outgoing side into one edge
 * spanning both.
 */
namespace Aras.Server.DirectedGraph
{
    internal interface IConcatableGraphEdge<TKey, TEdge>
        where TEdge : IGraphEdge<TKey>
    {
        TEdge ConcatWithOutcomingEdge(TEdge outcomingEdge);

        TEdge ConcatWithIncomingEdge(TEdge incomingEdge);
    }
}
