using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Core
{
  /// <summary>
  /// Lifecycle maps, states and transitions through the server cache.
  /// </summary>
  public interface ICacheLifecycle
  {
    /// <summary>The state with that id; null for a null or empty id.</summary>
    LifeCycleStateInfo GetLCSInfo(string id);

    LifeCycleMapInfo GetLcMap(string id);

    /// <summary>The transitions of the lifecycle map with that id, as the current user's cache holds them.</summary>
    LCTransitionsList GetLcTransitions(string sourceId);
  }
}
