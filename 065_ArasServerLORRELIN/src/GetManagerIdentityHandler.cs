/*
 * Returns the identity named by the request item's managed_by_id, labelled with the role
 * "Manager", by delegating to GetIdentity. When that property is null or empty it returns null, so
 * callers must check the result.
 */
using Item = Aras.IOM.Item;
using Aras.Server.Core;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetManagerIdentityHandler : IActionHandler<GetManagerIdentity, Item>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetManagerIdentityHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public Item Invoke(GetManagerIdentity action)
        {
            string mManagedById = action.RequestItem.GetItemProperty("managed_by_id");
            if (!string.IsNullOrEmpty(mManagedById))
            {
                var mItmIdentityResult = _actionProcessor.Process(new GetIdentity(mManagedById, "Manager"));
                return mItmIdentityResult;
            }

            return null;
        }
    }
}
