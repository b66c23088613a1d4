/*
 * A graph node for flat output: it holds the Item element to write, the ref id used to look up
 * which flat properties to add, and the flat id that serves as its graph key.
 */
using Aras.Server.DirectedGraph;

namespace Aras.QueryBuilder.Formatters;

internal class FlatXmlItem : IGraphNode<int>
{
    internal System.Xml.XmlElement Item { get; }

    internal string QueryItemRefId { get; }

    internal int FlatId { get; }

    int IGraphNode<int>.Key => FlatId;
    
    internal FlatXmlItem(int flatId, System.Xml.XmlElement item, string queryItemRefId)
    {
        FlatId = flatId;
        Item = item;
        QueryItemRefId = queryItemRefId;
    }
}
