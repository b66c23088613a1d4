/*
 * Finds a default identity for the request item by running the server method
 * VCMV_GetDefaultMVIdentity with the item's config id, classification and item type. The first
 * identity returned is given back only when the UserIsMemberOfIdentity action reports true for it,
 * and it is then tagged with visibility_role "Default". In every other case the result is null.
 */
using Innovator = Aras.IOM.Innovator;
using Item = Aras.IOM.Item;
using IServerConnection = Aras.IOM.IServerConnection;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetDefaultIdentityHandler : IActionHandler<GetDefaultIdentity, Item>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;
        private readonly IActionProcessor _actionProcessor;

        public GetDefaultIdentityHandler(
            IErrorLookup errorLookup,
            IServerConnection serverConnection,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
            _actionProcessor = actionProcessor;
        }

        public Item Invoke(GetDefaultIdentity action)
        {
            var mElmRequestItem = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);
            var inn = new Innovator(_serverConnection);
            var itGetDefaultMVIdentity = inn.newItem("Method", "VCMV_GetDefaultMVIdentity");
            itGetDefaultMVIdentity.setProperty("config_id", mElmRequestItem.GetItemProperty("config_id"));
            itGetDefaultMVIdentity.setProperty("classification", mElmRequestItem.GetItemProperty("classification"));
            // The request's itemtype value is sent under the name item_type_id.
            itGetDefaultMVIdentity.setProperty("item_type_id", mElmRequestItem.GetItemProperty("itemtype"));
            var itResGetDefaultMVIdentity = itGetDefaultMVIdentity.apply();
            // Only the first returned item is considered and any further items are ignored. An
            // empty result falls through to null.
            if (itResGetDefaultMVIdentity.getItemCount() > 0)
            {
                Item mItmIdentityResult = itResGetDefaultMVIdentity.getItemByIndex(0);
                bool canUseIdentity = _actionProcessor.Process(new UserIsMemberOfIdentity(mItmIdentityResult));
                if (canUseIdentity)
                {
                    // The label is set on the returned item itself, so it travels with the item
                    // when the list handler adds it as a relationship.
                    mItmIdentityResult.setProperty("visibility_role", "Default");
                    return mItmIdentityResult;
                }
            }

            return null;
        }
    }
}
