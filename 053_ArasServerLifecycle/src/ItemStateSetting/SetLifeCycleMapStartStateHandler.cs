/*
 * Puts a single item into the start state of its default lifecycle map, or clears its state when
 * no default map is given, and records the change for history. It builds history parameters from
 * the old and new state and map ids, then opens a change-tracker action. It hands the state change
 * to SetItemState and closes the tracker action with those parameters and the state returned when
 * it was opened.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting;
using Aras.Server.Lifecycle.Abstractions.Internal.History;

namespace Aras.Server.Lifecycle.ItemStateSetting {
    internal sealed class SetLifeCycleMapStartStateHandler : IActionHandler<SetLifeCycleMapStartState> {
        private readonly IActionProcessor _actionProcessor;
        private readonly IChangeTracker _changeTracker;

        public SetLifeCycleMapStartStateHandler(IActionProcessor actionProcessor, IChangeTracker changeTracker) {
            _actionProcessor = actionProcessor;
            _changeTracker = changeTracker;
        }

        public void Invoke(SetLifeCycleMapStartState action) {
            LifeCycleMapInfo defaultLifeCycleMap = action.DefaultLifeCycleMap;
            bool setIsReleased = action.SetIsReleased;
            ItemTypeInfo itemType = action.ItemType;
            string itemId = action.ItemId;

            // Without a default map the state id stays empty, which SetItemState turns into
            // clearing the state, and the map id stays null.
            string newLifeCycleStateId = string.Empty;
            string newLifeCycleMapId = null;
            if (defaultLifeCycleMap != null) {
                newLifeCycleStateId = defaultLifeCycleMap.StartStateID;
                newLifeCycleMapId = defaultLifeCycleMap.Id;
            }

            // The released flag picks the event name, and the same name is used for both tracker
            // calls.
            string eventName = setIsReleased ? "ResetLifeCycleState" : "SetDefaultLifecycle";
            Dictionary<string, string> historyParameters = _actionProcessor.Process<Dictionary<string, string>>(new GetActionParams4History(
                setIsReleased, action.CurrentState, newLifeCycleStateId, action.DefaultLcMapOldId, newLifeCycleMapId));

            IActionState changeTrackerState = _changeTracker.BeforeAction(eventName, ChangeType.Reset, itemType, new[] { itemId });

            // No transition id is passed, and the item is wrapped in a one-element id list.
            _actionProcessor.Process(new SetItemState(itemType, new[] { itemId }, null, newLifeCycleStateId, new SetItemStateInstructions(false)));

            _changeTracker.AfterAction(eventName, ChangeType.Reset, itemType, new[] { itemId }, historyParameters, changeTrackerState);
        }
    }
}
