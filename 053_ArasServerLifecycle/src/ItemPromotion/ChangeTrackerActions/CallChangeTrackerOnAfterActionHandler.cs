/*
 * Reports the end of a promotion to the change tracker. It uses the same 'Promote' name,
 * ChangeType.Promote, item type and id list as the before-call in
 * CallChangeTrackerOnBeforeActionHandler, and passes the action's state on unchanged.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.ChangeTrackerActions
{
    internal sealed class CallChangeTrackerOnAfterActionHandler : IActionHandler<CallChangeTrackerOnAfterAction>
    {
        private readonly IChangeTracker _changeTracker;

        public CallChangeTrackerOnAfterActionHandler(IChangeTracker changeTracker)
        {
            _changeTracker = changeTracker;
        }

        public void Invoke(CallChangeTrackerOnAfterAction action)
        {
            var comments = action.Comments;
            var itemTypeInfo = action.ItemTypeInfo;
            var idList = action.IdList;
            var actionState = action.ActionState;

            // The promote comment is the only changed property, under the key 'comments'. A null
            // comment is still added as the value.
            var changedProperties = new Dictionary<string, string>(1)
            {
                { "comments", comments }
            };
            _changeTracker.AfterAction(
                "Promote",
                ChangeType.Promote,
                itemTypeInfo,
                idList,
                changedProperties,
                actionState);
        }
    }
}
