/*
 * Fires an item type's onAfterPromote server event for a batch of promoted items. It wraps the
 * transitions keyed by item id in OnAfterPromoteEventArgs, gets the event action from the
 * lifecycle events factory and runs it through the action processor.
 */
using Aras.Mediator;
using Aras.Server.Lifecycle.Abstractions.Internal.Events;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.ItemPromotion.ItemTypeEvents
{
    internal sealed class CallItemTypeOnAfterPromoteHandler :
        IActionHandler<CallItemTypeOnAfterPromote>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IItemTypeLifecycleEventsActionFactory _itemTypeLifecycleEventsActionFactory;

        public CallItemTypeOnAfterPromoteHandler(
            IActionProcessor actionProcessor,
            IItemTypeLifecycleEventsActionFactory itemTypeLifecycleEventsActionFactory)
        {
            _actionProcessor = actionProcessor;
            _itemTypeLifecycleEventsActionFactory = itemTypeLifecycleEventsActionFactory;
        }

        public void Invoke(CallItemTypeOnAfterPromote action)
        {
            var transitionsByItemId = action.TransitionsByItemId;
            var eventContextDom = action.EventContextDom;
            var itemTypeInfo = action.ItemTypeInfo;

            // The event context document is passed on as received. Unlike the before-promote
            // handler, this one does not reload it with an item list.
            var eventArgsData = new OnAfterPromoteEventArgs(transitionsByItemId);
            var eventAction = _itemTypeLifecycleEventsActionFactory.CreateOnAfterPromoteAction(
                itemTypeInfo,
                eventContextDom,
                Core.Abstractions.Internal.EventSpecificData.OnAfterPromote,
                eventArgsData);
            // The bool produced by the event action is discarded, so the event's result does not
            // change what this handler does.
            _actionProcessor.Process(eventAction);
        }
    }
}
