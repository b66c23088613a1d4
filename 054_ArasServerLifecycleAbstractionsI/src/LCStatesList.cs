/*
 * Wraps life cycle state records as a serializable cacheable object, keyed by a fixed tag plus a
 * source id, with the Life Cycle State item type as its cache region.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Aras.IOME;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal
{
  [Serializable]
  public class LCStatesList : ICacheable
  {
    private readonly List<LifeCycleStateInfo> _list;
    public LifeCycleStateInfo this[int index] => _list[index];
    internal int Count => _list.Count;

    internal static CacheItemTypeRegion GetItemTypeDependencies() =>
      new CacheItemTypeRegion(["Life Cycle State"]);

    internal static ArrayList GetKey(string sourceId) =>
      new ArrayList(2 + 1) { "GetLCStatesFromCache", sourceId };

    internal LCStatesList(List<LifeCycleStateInfo> list)
    {
      _list = list;
    }

    /// <summary>
    /// Collects the Id of every state in list order, with one array slot per entry.
    /// </summary>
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
