using System;
using System.Collections;
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Abstractions.Internal
{
  /// <summary>
  /// Cached list of the transitions of one lifecycle map, invalidated through the listed transition
  /// ids or the "Life Cycle Transition" item type.
  /// </summary>
  [Serializable]
  public class LCTransitionsList : ICacheable, IEnumerable<LifeCycleTransitionInfo>
  {
    private readonly List<LifeCycleTransitionInfo> _list;
    public LifeCycleTransitionInfo this[int index] => _list[index];
    internal int Count => _list.Count;

    internal static CacheItemTypeRegion GetItemTypeDependencies() =>
      new CacheItemTypeRegion(["Life Cycle Transition"]);

    /// <summary>
    /// Key is the fixed method name, the source id and the logged-on user, so each user gets their own entry.
    /// </summary>
    internal static ArrayList GetKey(string sourceId, ILogonUserInfo logonUserInfo) =>
      new ArrayList(3) { "GetLCTransitionsFromCache", sourceId, logonUserInfo.ArasUserId };

    internal LCTransitionsList(List<LifeCycleTransitionInfo> list)
    {
      _list = list;
    }

    public IEnumerator<LifeCycleTransitionInfo> GetEnumerator() => _list.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public string[] GetGuidsItemDependsOn()
    {
      var items = new string[_list.Count];
      for (int i = 0; i < _list.Count; i++)
      {
        items[i] = _list[i].Id;
      }

      return items;
    }
  }
}
