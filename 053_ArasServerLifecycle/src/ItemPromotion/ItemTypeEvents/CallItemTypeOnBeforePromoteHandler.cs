/*
 * Fires an item type's onBeforePromote server event after rewriting the event context document to
 * describe the items being promoted. The ids come from the keys of ItemsToPromote, while the event
 * arguments carry TransitionsByItemId. Both go to the action built by the lifecycle events
 * factory, which the action processor then runs.
 */
using System.Globalization;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Lifecycle.Abstractions.Internal.Events;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.ItemPromotion.ItemTypeEvents
{
    internal sealed class CallItemTypeOnBeforePromoteHandler :
        IActionHandler<CallItemTypeOnBeforePromote>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IItemTypeLifecycleEventsActionFactory _itemTypeLifecycleEventsActionFactory;

        public CallItemTypeOnBeforePromoteHandler(
            IActionProcessor actionProcessor,
            IItemTypeLifecycleEventsActionFactory itemTypeLifecycleEventsActionFactory)
        {
            _actionProcessor = actionProcessor;
            _itemTypeLifecycleEventsActionFactory = itemTypeLifecycleEventsActionFactory;
        }

        public void Invoke(CallItemTypeOnBeforePromote action)
        {
            var transitionsByItemId = action.TransitionsByItemId;
            var eventContextDom = action.EventContextDom;
            var itemTypeInfo = action.ItemTypeInfo;

            var itemIds = action.ItemsToPromote.Keys.ToArray();
            // LoadXml replaces whatever the context document held. For item type Part with ids A
            // and B, it becomes <Item type='Part' idlist='A,B' />, and InvariantCulture makes the
            // formatting independent of the current culture.
            eventContextDom.LoadXml(string.Format(CultureInfo.InvariantCulture, "<Item type='{0}' idlist='{1}' />", itemTypeInfo.Name, string.Join(",", itemIds)));

            var eventArgsData = new OnBeforePromoteEventArgs(transitionsByItemId);
            var eventAction = _itemTypeLifecycleEventsActionFactory.CreateOnBeforePromoteAction(
                itemTypeInfo,
                eventContextDom,
                Core.Abstractions.Internal.EventSpecificData.OnBeforePromote,
                eventArgsData);

            // The bool returned by processing the event is ignored here.
            _actionProcessor.Process(eventAction);
        }
    }
}
