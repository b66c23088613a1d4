/*
 * Fetches several ItemType items by id in one request, selecting their name and versionable flag.
 * Each type comes back with its JavaScript presentation configuration as a relationship. The
 * response is then split so that each requested id maps to its own item.
 */
using System.Collections.Generic;
using System.Globalization;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator;

internal sealed class GetItemTypeItemsHandler(IServerConnection serverConnection) : IActionHandler<GetItemTypeItems, Dictionary<string, Item>>
{
    private readonly Innovator _innovator = new(serverConnection);

    public Dictionary<string, Item> Invoke(GetItemTypeItems action)
    {
        var itemTypeIds = action.ItemIds;
        var result = new Dictionary<string, Item>();

        var itemType = _innovator.newItem("ItemType", "get");
        // The ids are joined into one comma-separated idlist, so ids A and B become "A,B".
        itemType.setAttribute("idlist", string.Join(",", itemTypeIds));
        itemType.setAttribute("select", "name, is_versionable");
        var itPresentationConfigQuery = _innovator.newItem("ITPresentationConfiguration", "get");
        itPresentationConfigQuery.setAttribute("select", "related_id");
        itPresentationConfigQuery.setProperty("client", "js");
        // Asks for each type's JavaScript presentation configuration along with the type itself,
        // in the same request; not as a criterion, so a type without one is answered too.
        itPresentationConfigQuery.setAttribute("isCriteria", "0");
        itemType.addRelationship(itPresentationConfigQuery);
        itemType = itemType.apply();

        // The loop walks the requested ids, not the response, so the dictionary's keys are exactly
        // the input ids. Add throws if the same id appears twice, so the ids must be distinct.
        foreach (var itemTypeId in itemTypeIds)
        {
            var itemByItemTypeIdQuery = itemType.getItemsByXPath(string.Format(CultureInfo.InvariantCulture, "//Item[@id='{0}']", itemTypeId));
            result.Add(itemTypeId, itemByItemTypeIdQuery);
        }

        return result;
    }
}
