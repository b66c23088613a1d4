/*
 * Resolves the owner of a request item: it reads the owned_by_id property and, when that is
 * non-empty, forwards a GetIdentity action labelled "Owner" through the action processor.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetOwnerIdentityHandler : IActionHandler<GetOwnerIdentity, Item>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetOwnerIdentityHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public Item Invoke(GetOwnerIdentity action)
        {            
            var ownedById = XmlItem.GetItemProperty(action.RequestItem, "owned_by_id");

            if (!string.IsNullOrEmpty(ownedById))
            {
                return _actionProcessor.Process(new GetIdentity(ownedById, "Owner"));
            }

            // Null is returned when the item carries no owner id.
            return null;
        }
    }
}
