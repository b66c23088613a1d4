/*
 * Computes where a reset to the start state of an item's current lifecycle map leads. The current
 * state is looked up in the lifecycle cache, and its source id gives the map. The map's start
 * state id gives the new state. The old and new lifecycle ids therefore always name the same map.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo.ResetTypes;

namespace Aras.Server.Lifecycle.Reseting.ResetInfo.ResetTypes;

[ActionHandler]
internal sealed class GetResetLifecycleInfoToStartStateOfCurrentMapHandler
  : IActionHandler<GetResetLifecycleInfoToStartStateOfCurrentMap, ResetDefaultLifecycleInfo>
{
  private readonly ICacheLifecycle _cacheLifecycle;

  public GetResetLifecycleInfoToStartStateOfCurrentMapHandler(ICacheLifecycle cacheLifecycle)
  {
    _cacheLifecycle = cacheLifecycle;
  }

  public ResetDefaultLifecycleInfo Invoke(GetResetLifecycleInfoToStartStateOfCurrentMap action)
  {
    var oldLifecycleStateId = action.CurrentStateId;
    LifeCycleMapInfo lifeCycleMapInfo = null;
    var lifeCycleStateInfo = _cacheLifecycle.GetLCSInfo(oldLifecycleStateId);
    // An unknown state id leaves the map null, so both lifecycle ids and the new state id come
    // back empty.
    if (lifeCycleStateInfo != null)
    {
      lifeCycleMapInfo = _cacheLifecycle.GetLcMap(lifeCycleStateInfo.SourceId);
    }

    LifeCycleStateInfo newLifeCycleState = null;
    // A map without a start state id yields an empty new state id but still returns the map's id
    // as old and new lifecycle.
    if (lifeCycleMapInfo != null && !string.IsNullOrEmpty(lifeCycleMapInfo.StartStateID))
    {
      newLifeCycleState = _cacheLifecycle.GetLCSInfo(lifeCycleMapInfo.StartStateID);
    }

    // Missing values become empty strings rather than null, and the old state id is returned as
    // given even when the cache does not know it.
    return new ResetDefaultLifecycleInfo
    {
      OldLifecycleStateId = oldLifecycleStateId,
      OldLifecycleId = lifeCycleMapInfo != null ? lifeCycleMapInfo.Id : string.Empty,
      NewLifecycleStateId = newLifeCycleState != null ? newLifeCycleState.Id : string.Empty,
      NewLifecycleId = lifeCycleMapInfo != null ? lifeCycleMapInfo.Id : string.Empty
    };
  }
}
