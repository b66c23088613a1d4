/*
 * Resets the lifecycle of the items named in a SOAP request. Unless the temporary flag is set, the
 * current user must hold a root or admin identity. The handler queries each matching item's
 * current state and classification, groups the item ids by that pair, and passes the groups to
 * ResetLifecycleDefaultImplementation. The keys it returns become an idlist on a new Item element.
 * That element is either run through GetItem into outDom or copied into outDom as it is.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.DataAccess;

namespace Aras.Server.Lifecycle.Entrypoints;

internal sealed class ResetLifeCycleHandler : IActionHandler<ResetLifeCycle>
{
    private readonly IPermissions _permissions;
    private readonly IErrorLookup _errorLookup;
    private readonly ICacheItemType _cacheItemType;
    private readonly IGetItem _getItem;
    private readonly IActionProcessor _actionProcessor;

    public ResetLifeCycleHandler(
        IPermissions permissions,
        IErrorLookup errorLookup,
        ICacheItemType cacheItemType,
        IGetItem getItem,
        IActionProcessor actionProcessor)
    {
        _permissions = permissions;
        _errorLookup = errorLookup;
        _cacheItemType = cacheItemType;
        _getItem = getItem;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(ResetLifeCycle action)
    {
        var inDom = action.InDom;
        var outDom = action.OutDom;
        var resetType = action.ResetType;
        var temporary = action.TemporaryFlag;
        var doGetItem = action.DoGetItem;
        
        // Check permission
        if (!temporary && !_permissions.CurrentSecurityPermissions.UserHasRootOrAdminIdentity())
        {
            throw InsufficientPermissionsException.Create(_errorLookup);
        }

        var request = Soap.GetNotNullRequestItem(inDom, _errorLookup);
        var itemTypeInfo = _cacheItemType.GetItemType(request);

        // outDom starts as an empty AML envelope for the GetItem branch, and the other branch
        // clears it again.
        outDom.LoadXml("<AML/>");
        Soap.MakeBordersImplementation(outDom);

        var databaseResults = _actionProcessor.Process(new QueryItemCurrentStateAndClassificationFromDb(itemTypeInfo, request));

        var lifecycleMapIdsByCurrentStateAndClassification
            = new Dictionary<Tuple<string, string>, HashSet<string>>();

        while (!databaseResults.Eof)
        {
            // Null states and null classifications become empty strings, so all such items fall
            // into one group. Tuple keys compare by value: rows A("Released", null), B("Released",
            // null) and C("Preliminary", "X") give two entries, ("Released", "") → {A, B} and
            // ("Preliminary", "X") → {C}.
            var itemCurrentState = databaseResults.GetValue<string>("current_state") ?? string.Empty;
            var itemId = databaseResults.GetValue<string>("id");
            var itemClassification = databaseResults.GetValue<string>("classification") ?? string.Empty;
            var criteria = Tuple.Create(itemCurrentState, itemClassification);

            if (lifecycleMapIdsByCurrentStateAndClassification.TryGetValue(criteria, out var itemIds))
            {
                // The values are HashSets, so an id that occurs twice under the same key is stored
                // once.
                itemIds.Add(itemId);
            }
            else
            {
                lifecycleMapIdsByCurrentStateAndClassification.Add(criteria, new HashSet<string>() { itemId });
            }
            
            databaseResults.MoveNext();
        }

        var promotedItems = _actionProcessor.Process(new ResetLifecycleDefaultImplementation(
            itemTypeInfo,
            lifecycleMapIdsByCurrentStateAndClassification,
            resetType,
            temporary));

        var itemToQuery = BaseXml.CreateNewXMLDocument();
        itemToQuery.LoadXml("<Item type='" + itemTypeInfo.Name + "' />");
        // The idlist joins the returned keys with commas, so an empty result gives idlist="" on
        // the Item element.
        itemToQuery.DocumentElement.SetAttribute("idlist", string.Join(",", promotedItems.Keys));

        if (doGetItem)
        {
            _getItem.GetItem(itemToQuery, outDom);
        }
        else
        {
            // Create output
            outDom.RemoveAll();
            outDom.AppendChild(outDom.ImportNode(itemToQuery.DocumentElement, true));
        }
    }
}
