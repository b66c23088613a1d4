/*
 * Opens a change-tracker action for a lifecycle reset that covers every item in the reset
 * dictionary and returns the state the tracker hands back.
 */
using System.Linq;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Reseting.ChangeTrackerActions {
    internal sealed class CallChangeTrackerOnBeforeResetLifecycleHandler : IActionHandler<CallChangeTrackerOnBeforeResetLifecycle, IActionState> {
        private readonly IChangeTracker _changeTracker;

        public CallChangeTrackerOnBeforeResetLifecycleHandler(IChangeTracker changeTracker) {
            _changeTracker = changeTracker;
        }

        public IActionState Invoke(CallChangeTrackerOnBeforeResetLifecycle action) {
            ItemTypeInfo itemType = action.ItemType;
            Dictionary<string, ResetDefaultLifecycleInfo> resetInfoDictByItem = action.ResetInfoDictByItem;
            // Resets of type HasNoActiveRelatedItem or ToStartStateOfCurrentMap are tracked as a state reset,
            // and every other type as setting the default lifecycle.
            string eventName = action.ResetType == ResetDefaultLifecycleInfo.LifecycleResetType.HasNoActiveRelatedItem
                || action.ResetType == ResetDefaultLifecycleInfo.LifecycleResetType.ToStartStateOfCurrentMap ? "ResetLifeCycleState" : "SetDefaultLifecycle";
            // The dictionary's keys are passed as the item id array, so each item appears once.
            return _changeTracker.BeforeAction(eventName, ChangeType.Reset, itemType, resetInfoDictByItem.Keys.ToArray());
        }
    }
}
