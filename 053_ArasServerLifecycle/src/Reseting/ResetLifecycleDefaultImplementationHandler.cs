/*
 * Runs the default lifecycle reset for a set of item groups and returns the reset info for each
 * item id. The steps run in a fixed order. First, reset targets are resolved for every group, and
 * the before-reset change-tracker entry is recorded. Then each group's items are set to their new
 * state and an after entry is recorded. Finally, the item type's after-reset event fires once for
 * all items. The temporary flag skips both change-tracker calls, but the state update and the
 * event still run.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ItemTypeEvents;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo;
using Aras.Server.Lifecycle.Reseting.ChangeTrackerActions;

namespace Aras.Server.Lifecycle.Reseting;

[ActionHandler(typeof(ResetLifecycleDefaultImplementation))]
internal sealed class ResetLifecycleDefaultImplementationHandler
  : IActionHandler<ResetLifecycleDefaultImplementation, Dictionary<string, ResetDefaultLifecycleInfo>>
{
  private readonly IActionProcessor _actionProcessor;

  public ResetLifecycleDefaultImplementationHandler(IActionProcessor actionProcessor)
  {
    _actionProcessor = actionProcessor;
  }

  public Dictionary<string, ResetDefaultLifecycleInfo> Invoke(ResetLifecycleDefaultImplementation action)
  {
    var itemType = action.ItemType;
    var itemsToProcess = action.ItemsToProcess;
    var resetType = action.ResetType;
    var temporary = action.TemporaryFlag;

    // fill Lifecycle reset info
    var itemsResetDefaultLifeCycleInfo = _actionProcessor
      .Process(new GetResetDefaultLifeCycleInfoForItems(itemType, resetType, itemsToProcess));

    var resetDefaultLifecycleInfoByListOfItemIds = itemsResetDefaultLifeCycleInfo.ResetDefaultLifecycleInfoByListOfItemIds;
    var resetDefaultLifecycleInfoByItemId = itemsResetDefaultLifeCycleInfo.ResetDefaultLifecycleInfoByItemId;

    IActionState beforeResetActionState = null;
    // The returned state is handed to every after-reset tracker call below, so it must be captured
    // before any item state changes.
    if (!temporary)
    {
      beforeResetActionState = _actionProcessor
        .Process(new CallChangeTrackerOnBeforeResetLifecycle(itemType, resetDefaultLifecycleInfoByItemId, resetType));
    }

    foreach (var lifeCycleInfo in resetDefaultLifecycleInfoByListOfItemIds)
    {
      var resetInfo = lifeCycleInfo.Value;
      var idList = lifeCycleInfo.Key;

      // Each group is updated in one call with its new state id; an empty id from the reset info
      // is passed through unchanged.
      _actionProcessor.Process(new SetItemState(
        itemType,
        idList,
        null,
        resetInfo.NewLifecycleStateId,
        new SetItemStateInstructions(LeaveNewVersionValueAsIs: false)));

      // The after entry is written per group, right after that group's state is set, using the
      // same reset info.
      if (!temporary)
      {
        _actionProcessor.Process(
          new CallChangeTrackerOnAfterResetLifecycle(itemType, idList, resetInfo, resetType, beforeResetActionState));
      }
    }

    // The event runs even for temporary resets and receives the map keyed by item id, not the
    // groups.
    _actionProcessor.Process(new CallItemTypeOnAfterResetLifecycle(itemType, resetType, resetDefaultLifecycleInfoByItemId));

    // Callers get the same dictionary the event received, keyed by single item id.
    return resetDefaultLifecycleInfoByItemId;
  }
}
