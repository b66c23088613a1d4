/*
 * An edge between two flat ids that carries nothing else. Concatenation joins two edges end to end
 * and keeps only the outer keys: an incoming edge 1→2 combined with this edge 2→3 gives 1→3, and
 * this edge 1→2 combined with an outgoing edge 2→3 also gives 1→3.
 */
using Aras.Server.DirectedGraph;

namespace Aras.QueryBuilder.Formatters;

internal class FlatXmlEdge : IGraphEdge<int>, IConcatableGraphEdge<int, FlatXmlEdge>
{
    internal FlatXmlEdge(int parentKey, int childKey)
    {
        ParentKey = parentKey;
        ChildKey = childKey;
    }

    public int ParentKey { get; }

    public int ChildKey { get; }

    FlatXmlEdge IConcatableGraphEdge<int, FlatXmlEdge>.ConcatWithIncomingEdge(FlatXmlEdge incomingEdge)
    {
        if (incomingEdge == null)
        {
            throw new ArgumentNullException(nameof(incomingEdge));
        }

        return new FlatXmlEdge(incomingEdge.ParentKey, ChildKey);
    }

    FlatXmlEdge IConcatableGraphEdge<int, FlatXmlEdge>.ConcatWithOutcomingEdge(FlatXmlEdge outcomingEdge)
    {
        if (outcomingEdge == null)
        {
            throw new ArgumentNullException(nameof(outcomingEdge));
        }

        return new FlatXmlEdge(ParentKey, outcomingEdge.ChildKey);
    }
}
