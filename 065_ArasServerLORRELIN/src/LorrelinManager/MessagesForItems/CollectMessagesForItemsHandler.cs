/*
 * Gathers the messages attached to a set of items into one XML document. The items are first
 * passed through a permission check and then turned into ItemForMessages entries. Each entry's
 * messages are fetched either across all generations or for its own version. Those fetches run
 * under the SecureMessageReaderWriter identity. The combined list then goes to a final step that
 * drops erased messages and duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed class CollectMessagesForItemsHandler : IActionHandler<CollectMessagesForItems, System.Xml.XmlDocument>
{
    private readonly ISecurityPermissions _secPermissions;
    private readonly IActionProcessor _actionProcessor;

    public CollectMessagesForItemsHandler(ISecurityPermissions secPermissions, IActionProcessor actionProcessor)
    {
        _secPermissions = secPermissions;
        _actionProcessor = actionProcessor;
    }

    public System.Xml.XmlDocument Invoke(CollectMessagesForItems action)
    {
        var items = action.Items;
        var filter = action.Filter;
        var orderBy = action.OrderBy;
        var isGetAllGenerations = action.AllGenerations;

        // With no items, an empty document given SOAP borders is returned, skipping validation,
        // permission checks and queries.
        if (items.Count == 0)
        {
            var emptyResult = BaseXml.CreateNewXMLDocument();
            Soap.MakeBordersImplementation(emptyResult);

            return emptyResult;
        }

        var hasFilter = filter != null;

        if (hasFilter)
        {
            _actionProcessor.Process(new ValidateFilter(filter));
        }

        // Items are replaced by the permission check's result, so later steps see only what it
        // returns.
        items = _actionProcessor.Process<System.Xml.XmlNodeList>(new CheckPermissionsForItems(items));

        var itemsForNotificationsList = _actionProcessor.Process<List<ItemForMessages>>(new GetItemsForMessagesList(items));

        var allMessages = new List<System.Xml.XmlNode>();
        var id = Identity.GetByName("SecureMessageReaderWriter");

        // The using block bounds the grant, so only the message queries run under that identity.
        using (_secPermissions.GrantIdentity(id))
        {
            if (isGetAllGenerations)
            {
                foreach (var itemForNotification in itemsForNotificationsList)
                {
                    var messages = _actionProcessor.Process<System.Xml.XmlNodeList>(new GetMessagesForAllGenerations(itemForNotification, filter, orderBy));

                    // A null result from a query adds nothing, so one item without messages does
                    // not fail the whole collection.
                    if (messages != null)
                    {
                        allMessages.AddRange(messages.Cast<System.Xml.XmlElement>());
                    }
                }
            }
            else
            {
                foreach (var itemForNotification in itemsForNotificationsList)
                {
                    var messages = _actionProcessor.Process<System.Xml.XmlNodeList>(new GetMessagesForVersion(itemForNotification, filter, orderBy));

                    if (messages != null)
                    {
                        allMessages.AddRange(messages.Cast<System.Xml.XmlElement>());
                    }
                }
            }
        }

        return _actionProcessor.Process<System.Xml.XmlDocument>(new RemoveErasedSecureMessagesAndDuplicates(allMessages, hasFilter));
    }
}
