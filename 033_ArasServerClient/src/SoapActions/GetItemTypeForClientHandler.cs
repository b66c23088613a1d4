/*
 * Returns full item type information for the first `Item` with type "ItemType" in the request,
 * found by its id or, failing that, by its name. With neither present, the method writes a
 * "Criteria is not specified" SOAP fault. It returns when no such item exists and throws
 * InnovatorServerException when both id and name are empty. The item type XML comes from
 * processing GetItemTypeForClientImplementation through the action processor. Its class_structure
 * property is then replaced with XML built from the cached class structure and the item type's
 * label. The result is imported into OutDom under the borders element.
 */
using System.Xml;
using System.Xml.XPath;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions;

/// <summary>
/// GetItemTypeForClient action. 
/// The action is responsible for getting all item type system information.
/// An item type is specified by 'id' or 'name' and 'type' from input XML DOM
/// to method Execute (e.g. <Item type="ItemType" id="3698764859358473658"/>).
/// </summary>
internal sealed class GetItemTypeForClientHandler : IActionHandler<GetItemTypeForClient>
{
    #region Fields

    private readonly IErrorLookup _errorLookup;
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheLifecycle _cacheLifecycle;
    private readonly IGetItem _getItem;
    private readonly ISecurityPermissions _secPermissions;
    private readonly IActionProcessor _actionProcessor;

    #endregion

    #region Properties

    #endregion

    #region Constructors

    public GetItemTypeForClientHandler(
        IErrorLookup errorLookup,
        ICacheItemType cacheItemType,
        ICacheLifecycle cacheLifecycle,
        IGetItem getItem,
        ISecurityPermissions secPermissions,
        IActionProcessor actionProcessor)
    {
        _errorLookup = errorLookup;
        _cacheItemType = cacheItemType;
        _cacheLifecycle = cacheLifecycle;
        _getItem = getItem;
        _secPermissions = secPermissions;
        _actionProcessor = actionProcessor;
    }
    #endregion

    #region Methods

    public void Invoke(GetItemTypeForClient action)
    {
        var OutDom = action.OutDom;
        // The XPath searches the whole request and takes the first matching Item in document
        // order.
        var ItemNodeOpt = (XmlElement)action.InDom.SelectSingleNode("//Item[@type='ItemType']");
        if (ItemNodeOpt is null)
        {
            Soap.SetErrorMessage(OutDom, FaultCodes.Aras_GeneralServerFault, "Criteria is not specified");
            return;
        }

        ItemTypeInfo objType;
        string tmpId = BaseXml.GetNodeElement(ItemNodeOpt, "id");
        string itemTypeId;
        // id takes precedence; name is read only when id is empty. Example: <Item type="ItemType"
        // name="X"/> resolves the type through the cache by name and uses its cached Id from then
        // on.
        if (string.IsNullOrEmpty(tmpId))
        {
            string tmpName = BaseXml.GetNodeElement(ItemNodeOpt, "name");
            if (string.IsNullOrEmpty(tmpName))
            {
                // DEF-13421
                Soap.SetErrorMessage(OutDom, FaultCodes.Aras_GeneralServerFault, "Criteria is not specified");
                // Unlike the missing-item case above, this path raises an exception carrying
                // OutDom instead of returning normally.
                throw new InnovatorServerException(OutDom);
            }
            objType = _cacheItemType.GetItemType(CriteriaType.Name, tmpName);
            itemTypeId = objType.Id;
        }
        else
        {
            itemTypeId = tmpId;
            objType = _cacheItemType.GetItemType(CriteriaType.Id, itemTypeId);
        }

        // The item XML always comes from the action processor keyed by id, while objType, used
        // below for the class structure, comes from the cache.
        var result = _actionProcessor.Process<XmlElement>(
            new GetItemTypeForClientImplementation(itemTypeId)
            );

        var BordersElm = Soap.MakeBordersImplementation(OutDom);
        var ItemTypeElm = (XmlElement)OutDom.ImportNode(result, deep: true);
        //Class structure
        var classStructureDom = BaseXml.CreateNewXMLDocument();
        string ItmTypeLabel = BaseXml.GetNodeElement(ItemTypeElm, "label");
        // Uses the label read from the imported result, so the class structure XML reflects the
        // label of the item being returned.
        var ToXmlEx = ClassStructureLegacy.ToXml(objType.ClassStructure, classStructureDom, objType, ItmTypeLabel, _cacheLifecycle, _getItem, _errorLookup, _secPermissions);
        XmlItem.SetItemProperty(ItemTypeElm, "class_structure", ToXmlEx.OuterXml);

        //Write the result to message
        _ = BordersElm.AppendChild(ItemTypeElm);
    }

    #endregion
}
