/*
 * Wraps life cycle map records as a serializable cacheable object: a static key pairs a fixed tag
 * with a source id, and a static region names the item type it depends on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Aras.IOME;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal
{
  [Serializable]
  public class LCMapsList : ICacheable
  {
    public LifeCycleMapInfo this[int index] => _list[index];
    internal int Count => _list.Count;

    internal static CacheItemTypeRegion GetItemTypeDependencies() =>
      new CacheItemTypeRegion(["ItemType Life Cycle"]);

    internal static ArrayList GetKey(string sourceId) =>
      new ArrayList(2 + 1) { "GetLifeCycleMapsFromCache", sourceId };

    private readonly List<LifeCycleMapInfo> _list = new List<LifeCycleMapInfo>(10);

    internal LCMapsList(List<LifeCycleMapInfo> list)
    {
      _list = list;
    }

    /// <summary>
    /// Returns each record's Id in list order, and an empty list gives an empty array.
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
