/*
 * Computes where a reset to the start state of the default lifecycle map leads for one group of
 * items. The old map is found from the current state through the lifecycle cache. The new map
 * comes from a GetDefaultLcMap action keyed by item type and classification, so the old and new
 * lifecycle ids can differ.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.Common;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo.ResetTypes;

namespace Aras.Server.Lifecycle.Reseting.ResetInfo.ResetTypes;

[ActionHandler]
internal sealed class GetResetLifecycleInfoToStartStateOfDefaultMapHandler
  : IActionHandler<GetResetLifecycleInfoToStartStateOfDefaultMap, ResetDefaultLifecycleInfo>
{
  private readonly IActionProcessor _actionProcessor;
  private readonly ICacheLifecycle _cacheLifecycle;

  public GetResetLifecycleInfoToStartStateOfDefaultMapHandler(
    IActionProcessor actionProcessor,
    ICacheLifecycle cacheLifecycle)
  {
    _actionProcessor = actionProcessor;
    _cacheLifecycle = cacheLifecycle;
  }

  public ResetDefaultLifecycleInfo Invoke(GetResetLifecycleInfoToStartStateOfDefaultMap action)
  {
    var itemType = action.ItemTypeInfo;
    var classification = action.Classification;
    var oldLifecycleStateId = action.CurrentStateId;

    LifeCycleMapInfo currentLifecycleMap = null;
    // The current map is used only for the returned OldLifecycleId and as the fallback for
    // NewLifecycleId.
    var lifeCycleStateInfo = _cacheLifecycle.GetLCSInfo(oldLifecycleStateId);
    if (lifeCycleStateInfo != null)
    {
      currentLifecycleMap = _cacheLifecycle.GetLcMap(lifeCycleStateInfo.SourceId);
    }

    LifeCycleStateInfo newLifecycleState = null;
    var defaultLifecycleMap = _actionProcessor.Process(
      new GetDefaultLcMap(itemType, classification));
    // Unlike the current-map case, StartStateID is passed to the cache without an empty check.
    if (defaultLifecycleMap != null)
    {
      newLifecycleState = _cacheLifecycle.GetLCSInfo(defaultLifecycleMap.StartStateID);
    }

    // With no default map, NewLifecycleStateId stays empty while NewLifecycleId falls back to the
    // current map. For example, no default map and a known current map M give NewLifecycleId M and
    // an empty new state id.
    return new ResetDefaultLifecycleInfo
    {
      OldLifecycleStateId = oldLifecycleStateId,
      OldLifecycleId = currentLifecycleMap != null ? currentLifecycleMap.Id : string.Empty,
      NewLifecycleStateId = newLifecycleState != null ? newLifecycleState.Id : string.Empty,
      NewLifecycleId = defaultLifecycleMap != null ? defaultLifecycleMap.Id : currentLifecycleMap != null ? currentLifecycleMap.Id : string.Empty
    };
  }
}
