/*
 * Builds an in-memory graph of QueryBuilderNode objects from query results instead of XML output.
 * Execute drops any result whose flat id is already a node. ExecuteJoinQuery adds an edge from
 * each join record's parent to the joined item. Nodes built for the same ref id share one
 * QueryItem copy. GetResult returns the first _rootsCount nodes in the graph's node order; these
 * are the roots only if the graph keeps insertion order and every root is flushed before any
 * child.
 */
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.QueryBuilder;
using Aras.Server.DirectedGraph;

namespace Aras.QueryBuilder.Formatters;

internal class DataModelFormatter : BaseFlatFormatter<QueryBuilderNode, QueryBuilderEdge>, IFormatterResultProvider<QueryBuilderNode>
{
    /// <summary>
    /// Caches one slimmed QueryItem per ref id, so that all nodes from one query item share the
    /// same instance.
    /// </summary>
    private readonly Dictionary<string, Aras.Server.Core.QueryBuilder.QueryItem> _queryItemsByRefId;

    /// <summary>
    /// Incremented in FlushRoot and read by GetResult to take that many nodes.
    /// </summary>
    private int _rootsCount;
    private readonly string _qbSpecialPropertiesErrorMessage;

    public DataModelFormatter(IGraph<int, QueryBuilderNode, QueryBuilderEdge> graph, IFlatXmlIdCreator idCreator, IGetItem getItem, IErrorLookup errorLookup) : base(graph, idCreator, getItem)
    {
        _queryItemsByRefId = new Dictionary<string, Aras.Server.Core.QueryBuilder.QueryItem>();

        // The message is built once and handed to the properties container of every node.
        _qbSpecialPropertiesErrorMessage = CreateSystemPropertiesAreNotAllowedErrorMessage(errorLookup);
    }
    
    private static string CreateSystemPropertiesAreNotAllowedErrorMessage(IErrorLookup errorLookup)
    {
        var referencePath = errorLookup.Lookup("qry_QueryReferencePathPropertyLabel");
        var referenceRefId = errorLookup.Lookup("qry_QueryReferenceRefIdPropertyLabel");

        return errorLookup.Lookup("qry_ForbiddenPropertyUsageErrorMessage", referencePath, referenceRefId);
    }
    
    internal override void FlushRoot(QueryResultItem rootItemWithoutChilds)
    {
        base.FlushRoot(rootItemWithoutChilds);

        _rootsCount++;
    }
    
    internal override IEnumerable<QueryResultItem> Execute(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration, QueryItem originalQueryItem, ExecutionPathVariable executionPath, List<QueryItemProperty> keyProperties, bool isRoot, IEnumerable<string> childIds)
    {
        // The filter is lazy and checks the graph when each item is enumerated; GetFlatId assigns
        // a new int even to items that pass and are not yet added.
        return base.Execute(queryItem, condition, fetchConfiguration, originalQueryItem, executionPath, keyProperties, isRoot, childIds)
            .Where(x => !_graph.HasNode(_idCreator.GetFlatId(x)));
    }

    internal override JoinInfo ExecuteJoinQuery(VariableStorage variableStorage, QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration, Expression externalRestriction)
    {
        var result = base.ExecuteJoinQuery(variableStorage, queryItem, condition, fetchConfiguration, externalRestriction);

        var variable = variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
        // The parent path is the first GetCurrentLevel() - 1 segments, and the last segment is the
        // ref id of the reference that led to this item.
        var parentSegments = variable.GetPathSegments().Take(variable.GetCurrentLevel() - 1);
        var parentExecutionPath = new ExecutionPathVariable(parentSegments);
        var incomingReferenceRefId = variable.GetPathSegments().Last();
        // Single throws if no incoming reference, or more than one, has that ref id.
        var incomingReference = queryItem.IncomingReferences.Single(x => x.RefId == incomingReferenceRefId);
        var parentRefId = incomingReference.ParentQueryItem.RefId;
        foreach (var joinRecord in result.JoinMap)
        {
            // The parent key uses the parent's ref id and path and the child key uses this item's,
            // so they match the keys those results get as nodes.
            var parentKey = _idCreator.GetFlatId(joinRecord.ParentId, parentRefId, parentExecutionPath);
            var childKey = _idCreator.GetFlatId(joinRecord.ItemId, queryItem.RefId, variable);

            ProcessQueryResultIntoGraphAsEdge(parentKey, childKey, variable);
        }

        return result;
    }

    protected override QueryBuilderNode CreateGraphNode(int nodeKey, QueryResultItem item)
    {
        var itemId = GetItemId(item);
        var itemPropertiesContainer = item.CreateItemPropertiesContainer(_qbSpecialPropertiesErrorMessage);
        var queryItem = CreateOrGetExistingQueryItem(item);

        return new QueryBuilderNode(itemId, queryItem, itemPropertiesContainer, nodeKey, _graph);
    }

    protected override QueryBuilderEdge CreateGraphEdge(int parentKey, int childKey, ExecutionPathVariable executionPath)
    {
        if (executionPath == null)
        {
            throw new ArgumentNullException(nameof(executionPath));
        }

        // The last segment names the relationship; a path with no segments gives null.
        var relationshipRefId = executionPath.GetPathSegments().LastOrDefault();

        return new QueryBuilderEdge(parentKey, childKey, relationshipRefId, _graph);
    }

    private static string GetItemId(QueryResultItem item)
    {
        // Throws KeyNotFoundException if the key properties contain no "id".
        return item.KeyPropertyValueByName["id"];
    }

    private Aras.Server.Core.QueryBuilder.QueryItem CreateOrGetExistingQueryItem(QueryResultItem queryResultItem)
    {
        var queryItem = queryResultItem.QueryItem;

        if (!_queryItemsByRefId.TryGetValue(queryItem.RefId, out Aras.Server.Core.QueryBuilder.QueryItem graphQueryItem))
        {
            graphQueryItem = new Aras.Server.Core.QueryBuilder.QueryItem(queryItem.RefId, queryItem.Alias,
                queryItem.ItemTypeId);
            _queryItemsByRefId[queryItem.RefId] = graphQueryItem;
        }

        return graphQueryItem;
    }

    IEnumerable<QueryBuilderNode> IFormatterResultProvider<QueryBuilderNode>.GetResult()
    {
        // Only the first _rootsCount nodes are returned; children are reached through the graph
        // that each node holds.
        return _graph.Nodes.Take(_rootsCount);
    }
}
