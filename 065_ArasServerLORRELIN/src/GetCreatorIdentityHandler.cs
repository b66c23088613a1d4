/*
 * Maps the request item's created_by_id user id to an identity id through the identity module,
 * then asks the action processor for that identity labelled with the role "Creator".
 */
using Item = Aras.IOM.Item;
using Aras.Server.Core;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetCreatorIdentityHandler : IActionHandler<GetCreatorIdentity, Item>
    {
        private readonly IIdentityModule _identity;
        private readonly IActionProcessor _actionProcessor;

        public GetCreatorIdentityHandler(
            IIdentityModule identity,
            IActionProcessor actionProcessor)
        {
            _identity = identity;
            _actionProcessor = actionProcessor;
        }

        public Item Invoke(GetCreatorIdentity action)
        {
            string mCreatedBy = action.RequestItem.GetItemProperty("created_by_id");
            // created_by_id holds a user id, so it is converted to an identity id before the
            // GetIdentity lookup.
            string idCreator = _identity.GetIdentityIdByUserId(mCreatedBy);
            return _actionProcessor.Process(new GetIdentity(idCreator, "Creator"));
        }
    }
}
