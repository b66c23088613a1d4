/*
 * Answers a request for the properties that a policy query item can use, and writes them to the
 * output document as qry_QueryItemAvailableProperty items. Main reads item_type and ref_id from
 * the request item and passes them to a MacPolicyPropertiesProvider built from the injected
 * caches. Each returned property model goes through MapQueryItemAvailableProperty, and the results
 * are folded into one collection item.
 */
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core;

internal class GetAvailableProperties(
    IServerConnection serverConnection,
    ICacheProperties cacheProperties,
    IXProperties xProperties,
    ICachePermissions permissionsCache,
    IErrorLookup errorLookup) : IInternalMethod
{
    private const string QueryItemAvailablePropertyTypeName = "qry_QueryItemAvailableProperty";
    private readonly Innovator _innovator = new(serverConnection);
    private readonly ICacheProperties _cacheProperties = cacheProperties;
    private readonly IErrorLookup _errorLookup = errorLookup;
    private readonly IXProperties _xProperties = xProperties;
    private readonly ICachePermissions _permissionsCache = permissionsCache;

    /// <summary>
    /// Main method of AML to get available for policy query item properties.
    /// </summary>
    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        var propertiesProvider = new MacPolicyPropertiesProvider(
            _cacheProperties, _xProperties, _permissionsCache);
        
        var requestItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);

        var item = _innovator.newItem();
        // The request node is attached to a fresh item so that getProperty reads values straight
        // from the incoming request.
        item.dom = inDom;
        item.node = requestItem;

        string targetItemType = item.getProperty("item_type");
        string targetRefId = item.getProperty("ref_id");

        var queryItem = new QueryItemModel(targetItemType, targetRefId);

        // Aggregate is seeded with an empty item, and every mapped property is appended onto that
        // same accumulator.
        var propertiesItem = propertiesProvider.GetAvailableProperties(queryItem)
            .Select(MapQueryItemAvailableProperty)
            .Aggregate(_innovator.newItem(), (a, c) =>
            {
                a.appendItem(c);
                return a;
            });
        // Removes the first entry, which is the empty seed from Aggregate rather than a mapped
        // property.
        propertiesItem.removeItem(propertiesItem.getItemByIndex(0));

        // If outDom or the collection's dom is null, the output document is left as it was.
        if (outDom != null && propertiesItem.dom != null)
        {
            outDom.LoadXml(propertiesItem.dom.OuterXml);
        }
    }

    /// <summary>
    /// Copies the model's id and its name, label, data type and both reference ids onto a new
    /// qry_QueryItemAvailableProperty item.
    /// </summary>
    private Item MapQueryItemAvailableProperty(QueryItemPropertyModel propertyModel)
    {
        var queryItemProperty = _innovator.newItem(QueryItemAvailablePropertyTypeName);
        queryItemProperty.setID(propertyModel.Id);
        queryItemProperty.setProperty("name", propertyModel.Name);
        queryItemProperty.setProperty("label", propertyModel.Label);
        queryItemProperty.setProperty("data_type", propertyModel.DataType);
        queryItemProperty.setProperty("ref_id", propertyModel.RefId);
        queryItemProperty.setProperty("query_item_ref_id", propertyModel.QueryItemRefId);

        return queryItemProperty;
    }
}
