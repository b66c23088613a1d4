/*
 * Writes results as a flat list of Item elements under one result element instead of nesting them.
 * Each distinct result is imported into the result document once, when its node is created.
 * CompleteFlush then appends every node's Item in graph node order and adds QB_flat_id and
 * QB_flat_parent_ids children when the query item selects them. That choice is recorded per ref id
 * as each result passes ProcessQueryResultIntoGraphAsNode, so it is known for every node before
 * CompleteFlush reads it.
 */
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core;
using Aras.Server.DirectedGraph;

namespace Aras.QueryBuilder.Formatters;

internal class FlatXml : BaseFlatFormatter<FlatXmlItem, FlatXmlEdge>
{
    protected readonly System.Xml.XmlElement _resultElement;

    /// <summary>
    /// Maps each ref id to a pair that says whether the flat id and whether the flat parent ids
    /// were selected.
    /// </summary>
    private readonly Dictionary<string, (bool, bool)>
        _needFlatPropertiesByQueryItemRefId;
    private const string FlatIdPropertyName = "QB_flat_id";
    private const string FlatParentIdsPropertyName = "QB_flat_parent_ids";

    internal FlatXml(System.Xml.XmlElement resultElement, IGraph<int, FlatXmlItem, FlatXmlEdge> graph, IFlatXmlIdCreator idCreator, IGetItem getItem) : base(graph, idCreator, getItem)
    {
        _resultElement = resultElement;
        _needFlatPropertiesByQueryItemRefId = new Dictionary<string, (bool, bool)>();
    }

    protected static System.Xml.XmlElement CreateResultElement()
    {
        var resultDoc = new System.Xml.XmlDocument();
        resultDoc.LoadXml("<r/>");
        return resultDoc.DocumentElement;
    }

    protected virtual System.Xml.XmlElement ImportItemIntoResultXml(System.Xml.XmlElement itemContainer)
    {
        // This makes a deep copy owned by the result document; AppendChild would throw for an
        // element from another document.
        itemContainer = (System.Xml.XmlElement)_resultElement.OwnerDocument.ImportNode(itemContainer, true);

        return itemContainer;
    }

    internal override void CompleteFlush()
    {
        base.CompleteFlush();

        foreach (var node in _graph.Nodes)
        {
            // The indexer would throw for an unknown ref id; every node passed
            // PopulateFlatPropertiesNecessity before it was added.
            var (shouldSetFlatId, shouldSetFlatParentIds) = _needFlatPropertiesByQueryItemRefId[node.QueryItemRefId];

            var flatId = shouldSetFlatId
                ? node.FlatId.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : null;
            // The parent keys of all incoming edges are joined with commas: a node with edges from
            // 0 and 2 gives "0,2", and a root with no edges gives "".
            var flatParentIds = shouldSetFlatParentIds
                ? string.Join(",", _graph.GetEdgesByChildKey(node.FlatId).Select(x => x.ParentKey))
                : null;

            AppendToResultXml(node.Item, flatId, flatParentIds);
        }
    }

    protected virtual FlatXmlItem CreateFlatXmlItem( int flatId, QueryResultItem queryResultItem)
    {
        return new FlatXmlItem(flatId, queryResultItem.ItemContainer, queryResultItem.QueryItem.RefId);
    }

    protected virtual void AppendToResultXml(System.Xml.XmlElement item, string flatId, string flatParentIds)
    {
        // A null value means the property was not selected, and nothing is written; new properties
        // go after the Item's existing children.
        if (flatId != null)
        {
            SetItemNewProperty(item, FlatIdPropertyName, flatId);
        }

        if (flatParentIds != null)
        {
            SetItemNewProperty(item, FlatParentIdsPropertyName, flatParentIds);
        }

        _resultElement.AppendChild(item);
    }

    /// <summary>
    /// Describes the two flat properties as non-required string properties so that queries can
    /// select them.
    /// </summary>
    internal override IEnumerable<QueryItemPropertyModel> GetSpecificProperties()
    {
        var empty = string.Empty;
            
        return new List<QueryItemPropertyModel>
        {
            new QueryItemPropertyModel(empty, FlatIdPropertyName, empty, "string", false,
                "EF68082E196E479BBC8915637492E08E", empty),
            new QueryItemPropertyModel(empty, FlatParentIdsPropertyName, empty, "string", false,
                "16EBECA5A87F4C72B552BD49D5766F33", empty)
        };
    }

    protected override int ProcessQueryResultIntoGraphAsNode(QueryResultItem item)
    {
        // This runs for every result, including ones already in the graph, but it does work only
        // for the first result of each ref id.
        PopulateFlatPropertiesNecessity(item);

        return base.ProcessQueryResultIntoGraphAsNode(item);
    }

    protected override FlatXmlItem CreateGraphNode(int nodeKey, QueryResultItem item)
    {
        // The prepared container is imported and stored back on the result, so the node holds the
        // copy in the result document.
        PrepareQueryResultItemForXml(item);

        return CreateFlatXmlItem(nodeKey, item);
    }

    protected override FlatXmlEdge CreateGraphEdge(int parentKey, int childKey, ExecutionPathVariable executionPath)
    {
        return new FlatXmlEdge(parentKey, childKey);

    }

    private void PrepareQueryResultItemForXml(QueryResultItem item)
    {
        var itemContainer = item.PrepareForXml();
        itemContainer = ImportItemIntoResultXml(itemContainer);
        item.ItemContainer = itemContainer;
    }

    private static void SetItemNewProperty(System.Xml.XmlElement item, string propertyName, string value)
    {
        var newElement = item.OwnerDocument.CreateElement(propertyName);
        newElement.InnerText = value;

        item.AppendChild(newElement);
    }
		
    private void PopulateFlatPropertiesNecessity(QueryResultItem item)
    {
        var queryItem = item.QueryItem;
        if (_needFlatPropertiesByQueryItemRefId.ContainsKey(queryItem.RefId))
        {
            return;
        }

        // Property names are compared case-insensitively, so "qb_FLAT_id" also turns the flat id
        // on.
        var shouldSetFlatId = queryItem.SelectProperties.Any(x => x.Name.Equals(FlatIdPropertyName, StringComparison.OrdinalIgnoreCase));
        var shouldSetFlatParentIds = queryItem.SelectProperties.Any(x => x.Name.Equals(FlatParentIdsPropertyName, StringComparison.OrdinalIgnoreCase));

        _needFlatPropertiesByQueryItemRefId.Add(queryItem.RefId, (shouldSetFlatId, shouldSetFlatParentIds));
    }
}
