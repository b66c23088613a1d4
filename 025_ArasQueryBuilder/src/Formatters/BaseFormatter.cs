/*
 * Base for output formatters. Execute runs a query item through IGetItem and wraps each returned
 * Item element as a QueryResultItem, together with its key property values. BeforeFlush,
 * FlushRoot, FlushChildsOf and CompleteFlush are the hooks in which subclasses write out results.
 * Join queries go straight to IGetItem, and by default a formatter adds no properties and reports
 * no loops.
 */
using System.Xml;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core;
using Aras.Server.Core.QueryBuilder;


namespace Aras.QueryBuilder.Formatters;

internal abstract class BaseFormatter
{
    private readonly IGetItem _getItem;

    internal BaseFormatter(IGetItem getItem)
    {
        _getItem = getItem;
    }

    /// <summary>
    /// Selects Item elements two levels below the document element, for example an Item inside a
    /// Result element inside the root.
    /// </summary>
    protected static XmlNodeList SelectItemNodes(XmlDocument getItemResult) =>
        getItemResult.DocumentElement.SelectNodes("*/*/Item");

    internal virtual List<XmlElement> Import(XmlDocument getItemResult) => SelectItemNodes(getItemResult)
        .OfType<XmlElement>()
        .ToList();

    /// <summary>
    /// Because this is an iterator, nothing runs until the caller enumerates the result, not even
    /// the GetItem call.
    /// </summary>
    internal virtual IEnumerable<QueryResultItem> Execute(QueryItem queryItem,
        Expression condition,
        GetItemFetchConfiguration fetchConfiguration,
        QueryItem originalQueryItem,
        ExecutionPathVariable executionPath,
        List<QueryItemProperty> keyProperties,
        bool isRoot,
        IEnumerable<string> childIds)
    {
        // For a filtering non-root item keyed only by id, no query is sent; instead one
        // placeholder result is yielded for each distinct child id.
        if (!isRoot && queryItem.IsFiltering &&
            keyProperties.Count == 1 && keyProperties[0].Name == "id")
        {
            // Removes duplicate ids: child ids "a", "b", "a" yield two results.
            var fakeItemIds = new HashSet<string>();
            // All placeholders share this one empty Item element, which belongs to a throwaway
            // document.
            var emptyItem = new XmlDocument().CreateElement("Item");
            
            foreach (var id in childIds)
            {
                if (fakeItemIds.Contains(id))
                    continue;
			
                fakeItemIds.Add(id);
			
                var keyPropertyValueByName = new Dictionary<string, string> { { "id", id } };
			
                // Placeholders carry queryItem, whereas real results below carry
                // originalQueryItem.
                yield return new QueryResultItem(
                    emptyItem,
                    queryItem,
                    executionPath,
                    new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(keyPropertyValueByName));
            }
        }
        else
        {
            var getItemResult = _getItem.Execute(queryItem, condition, fetchConfiguration);
            var items = Import(getItemResult);
            foreach (var itemNode in items)
            {
                // Each key property value is read from the Item by name; ToDictionary throws if
                // two key properties share a name.
                var keyPropertyValueByName = keyProperties.ToDictionary(p => p.Name, p => BaseXml.GetNodeElement(itemNode, p.Name));
                yield return new QueryResultItem(
                    itemNode,
                    originalQueryItem,
                    executionPath,
                    new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(keyPropertyValueByName));
            }
        }
    }

    internal virtual JoinInfo ExecuteJoinQuery(VariableStorage variableStorage, QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration, Expression externalRestriction) => _getItem.ExecuteJoinQuery(queryItem, condition, fetchConfiguration, externalRestriction);

    internal abstract void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds);

    internal virtual void BeforeFlush(QueryItem queryItem)
    {
    } 

    internal abstract void FlushRoot(QueryResultItem rootItemWithoutChilds);

    internal virtual void CompleteFlush()
    {
    }

    /// <summary>
    /// Null means this formatter has no properties of its own; FlatXml returns its flat id
    /// properties.
    /// </summary>
    internal virtual IEnumerable<QueryItemPropertyModel> GetSpecificProperties()
    {
        return null;
    }

    internal virtual LoopKind GetLoopKind(QueryResultItem parentQueryResultItem, QueryResultItem childQueryResultItem)
    {
        return LoopKind.NoLoop;
    }
}
