/*
 * Fires the item type's on-after-reset-lifecycle event once for all items reset in one batch. It
 * builds a query document that names the item type and carries a comma-joined idlist of the reset
 * item ids. It wraps the per-item reset info and the reset type in event args. The factory then
 * creates the event action, and the action processor runs it.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Events;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ItemTypeEvents;

namespace Aras.Server.Lifecycle.Reseting.ItemTypeEvents;

[ActionHandler]
internal sealed class CallItemTypeOnAfterResetLifecycleHandler : IActionHandler<CallItemTypeOnAfterResetLifecycle>
{
  private readonly IActionProcessor _actionProcessor;
  private readonly IItemTypeLifecycleEventsActionFactory _itemTypeLifecycleEventsActionFactory;

  public CallItemTypeOnAfterResetLifecycleHandler(
    IActionProcessor actionProcessor,
    IItemTypeLifecycleEventsActionFactory itemTypeLifecycleEventsActionFactory)
  {
    _actionProcessor = actionProcessor;
    _itemTypeLifecycleEventsActionFactory = itemTypeLifecycleEventsActionFactory;
  }

  public void Invoke(CallItemTypeOnAfterResetLifecycle action)
  {
    var itemType = action.ItemTypeInfo;
    var resetType = action.ResetType;
    var resetDefaultLifecycleInfoByItemId = action.ResetDefaultLifecycleInfoByItemId;

    var queryXmldoc = BaseXml.CreateNewXMLDocument();
    queryXmldoc.LoadXml("<Item type='" + itemType.Name + "' />");
    // Ids come from the dictionary keys, so keys A and B give idlist "A,B", in the dictionary's
    // enumeration order.
    queryXmldoc.DocumentElement.SetAttribute("idlist", string.Join(",", resetDefaultLifecycleInfoByItemId.Keys));

    var eventArgs = new OnAfterResetLifecycleEventArgs(resetDefaultLifecycleInfoByItemId, resetType);
    // The query document carries only the ids, while the event args carry the full reset info for
    // each item.
    var beforeSetLcsOnAfterEvent = _itemTypeLifecycleEventsActionFactory.CreateOnAfterResetLifecycleAction(itemType,
      queryXmldoc, BaseXml.CreateNewXMLDocument(), EventSpecificData.OnAfterResetLifecycle, eventArgs);

    _actionProcessor.Process(beforeSetLcsOnAfterEvent);
  }
}
