/*
 * Opens change tracking for a promotion by calling BeforeAction with the name 'Promote' and
 * ChangeType.Promote for the given item type and ids. It returns the resulting IActionState for
 * the matching after-action call.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.ChangeTrackerActions
{
    internal sealed class CallChangeTrackerOnBeforeActionHandler : IActionHandler<CallChangeTrackerOnBeforeAction, IActionState>
    {
        private readonly IChangeTracker _changeTracker;

        public CallChangeTrackerOnBeforeActionHandler(IChangeTracker changeTracker)
        {
            _changeTracker = changeTracker;
        }

        public IActionState Invoke(CallChangeTrackerOnBeforeAction action)
        {
            var itemTypeInfo = action.ItemTypeInfo;
            var idList = action.IdList;
            return _changeTracker.BeforeAction("Promote", ChangeType.Promote, itemTypeInfo, idList);
        }
    }
}
