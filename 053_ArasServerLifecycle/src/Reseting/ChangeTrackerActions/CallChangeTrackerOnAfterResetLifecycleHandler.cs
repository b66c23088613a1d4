/*
 * Records a lifecycle reset in change-tracking history after the items have been reset. The
 * handler picks an action name from the reset type. It asks the action processor for history
 * parameters built from the old and new state and lifecycle ids. It then passes the name, the
 * parameters, the item ids and the state captured before the reset to the change tracker's
 * AfterAction call.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.History;

namespace Aras.Server.Lifecycle.Reseting.ChangeTrackerActions;

[ActionHandler]
internal sealed class CallChangeTrackerOnAfterResetLifecycleHandler
  : IActionHandler<CallChangeTrackerOnAfterResetLifecycle>
{
  private readonly IActionProcessor _actionProcessor;
  private readonly IChangeTracker _changeTracker;

  public CallChangeTrackerOnAfterResetLifecycleHandler(
    IActionProcessor actionProcessor,
    IChangeTracker changeTracker)
  {
    _actionProcessor = actionProcessor;
    _changeTracker = changeTracker;
  }

  public void Invoke(CallChangeTrackerOnAfterResetLifecycle action)
  {
    var itemType = action.ItemType;
    var idlist = action.Idlist;
    var resetInfo = action.ResetInfo;
    var resetType = action.ResetType;
    var lifeCycleActionState = action.LifeCycleActionState;

    var isResetLifecycleToStartState = resetType == ResetDefaultLifecycleInfo.LifecycleResetType.ToStartStateOfCurrentMap;
    // Only a reset to the start state of the current map is logged as "ResetLifeCycleState"; every
    // other reset type is logged as "SetDefaultLifecycle".
    var actionName = isResetLifecycleToStartState ? "ResetLifeCycleState" : "SetDefaultLifecycle";

    // ReSharper disable once InconsistentNaming
    var actionParams = _actionProcessor.Process(
      new GetActionParams4History(
        isResetLifecycleToStartState,
        resetInfo.OldLifecycleStateId,
        resetInfo.NewLifecycleStateId,
        resetInfo.OldLifecycleId,
        resetInfo.NewLifecycleId));

    // lifeCycleActionState is the value the caller got back from the before-reset tracker call,
    // which ties the before and after history entries together.
    _changeTracker.AfterAction(actionName, ChangeType.LifeCycle, itemType, idlist.ToArray(), actionParams, lifeCycleActionState);
  }
}
