/*
 * Answers a request for the properties available to a query item. The request's item_type and
 * ref_id form a QueryItemModel, and a properties provider built from the server's property cache
 * lists its properties. Each property is then written into the result element as a
 * qry_QueryItemAvailableProperty item. The public Execute only assembles these inputs; the
 * internal overload, which accepts any IPropertiesProvider, does the mapping and the output.
 */
using Aras.IOM;
using Aras.QueryBuilder.DataModel;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Xml;

namespace Aras.QueryBuilder;

internal class GetAvailableProperties : ItemMethod
{

    public GetAvailableProperties(IErrorLookup errorLookup,
        IServerConnection serverConnection,
        IGuidModule guidModule,
        Aras.Server.Core.Abstractions.Internal.IGetItem getItem,
        IDatabase dbInnDatabase,
        ICacheItemType cacheItemType,
        ICacheProperties cacheProperties,
        II18NHelper i18NHelper,
        IPermissions permissions,
        IXProperties xProperties,
        IInnovatorVariables variables,
        ILoggerFactory loggerFactory)
        : base(errorLookup, getItem, new GetItemProxy.ServerCoreObjects(
            dbInnDatabase,
            cacheItemType,
            cacheProperties,
            i18NHelper,
            permissions,
            xProperties), serverConnection, variables, loggerFactory)
    {
        // The GUID module is kept only to build the properties provider in Execute.
        this._guid = guidModule;
    }

    private const string QueryItemAvailablePropertyTypeName = "qry_QueryItemAvailableProperty";
    private readonly IGuidModule _guid;

    public override void Execute(Item item,
        XmlElement resultElement,
        BaseFormatter formatter,
        VariableStorage variableStorage,
        object eventData,
        IInnovatorVariables variables)
    {
        var itemType = item.getProperty("item_type");
        var refId = item.getProperty("ref_id");
        var queryItemModel = new QueryItemModel(itemType, refId);
        var propertiesProvider = new PropertyInfoPropertiesProvider(_serverCoreObjects.CacheProperties,
            this._guid,
            this._errorLookup,
            _serverCoreObjects.XProperties);
        this.Execute(queryItemModel, resultElement, propertiesProvider);
    }

    internal void Execute(QueryItemModel queryItemModel,
        XmlElement resultElement,
        IPropertiesProvider propertiesProvider)
    {
        var availableProperties = propertiesProvider.GetAvailableProperties(queryItemModel);
        // Aggregate starts from a blank item made by newItem() and appends each mapped item to it,
        // so that blank seed sits at index 0 of the collection.
        var resultItem = availableProperties
            .Select(p => this.MapQueryItemAvailableProperty(p))
            .Aggregate(this.Innovator.newItem(), (Item a, Item c) =>
            {
                a.appendItem(c);
                return a;
            });
        
        // Drops the seed so only mapped properties are copied out.
        resultItem.removeItem(resultItem.getItemByIndex(0));
        var count = resultItem.getItemCount();
        for (var i = 0; i < count; i++)
        {
            // The items belong to the IOM's own XmlDocument, so each node is imported deeply into
            // the result's document before it can be appended.
            var importedNode = resultElement.OwnerDocument.ImportNode(resultItem.getItemByIndex(i).node, deep: true);
            resultElement.AppendChild(importedNode);
        }
    }

    private Item MapQueryItemAvailableProperty(QueryItemPropertyModel propertyModel)
    {
        var mappedItem = this.Innovator.newItem(QueryItemAvailablePropertyTypeName);
        mappedItem.setID(propertyModel.Id);
        mappedItem.setProperty("name", propertyModel.Name);
        mappedItem.setProperty("label", propertyModel.Label);
        mappedItem.setProperty("data_type", propertyModel.DataType);
        // Booleans are written as "1" or "0".
        mappedItem.setProperty("is_federated", propertyModel.IsFederated ? "1" : "0");
        mappedItem.setProperty("ref_id", propertyModel.RefId);
        mappedItem.setProperty("query_item_ref_id", propertyModel.QueryItemRefId);
        return mappedItem;
    }
}
