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

    /// <summary>
    /// Reads the transitions of the lifecycle map sourceId, with their states from the lifecycle
    /// cache, their role identity and their pre and post methods. Whether a user may take one is
    /// decided per item when promoting.
    /// </summary>
    internal static LCTransitionsList GetInstance(string sourceId, IInnovatorDatabase database, ICacheIdentity cacheIdentity,
      ICacheLifecycle cacheLifecycle, ICacheMethod cacheMethod, ILogonUserInfo logonUserInfo)
    {
      var sql = "SELECT [id], [from_state], [to_state], [role], [get_comment], [pre_method], [post_method], [execute_post_in_txn] " +
        "FROM [LIFE_CYCLE_TRANSITION]" + database.GetIsolationLevelSqlHintsForCacheQueries(true) + " WHERE [source_id] = @source_id";
      var parameters = new InnovatorDBCommandParameterCollection();
      parameters.Add("@source_id", InnovatorDataType.Id, sourceId);

      var list = new List<LifeCycleTransitionInfo>();
      var dataSet = database.ExecuteSelectCommand(sql, parameters);
      for (; !dataSet.Eof; dataSet.MoveNext())
      {
        var roleId = dataSet.GetValue<string>("role");
        list.Add(new LifeCycleTransitionInfo(
          dataSet.GetValue<string>("id"),
          cacheLifecycle.GetLCSInfo(dataSet.GetValue<string>("from_state")),
          cacheLifecycle.GetLCSInfo(dataSet.GetValue<string>("to_state")),
          string.IsNullOrEmpty(roleId) ? null : cacheIdentity.GetIdentityInfo(CriteriaType.Id, roleId, true),
          IsSet(dataSet["get_comment", null]),
          GetMethod(cacheMethod, dataSet.GetValue<string>("pre_method")),
          GetMethod(cacheMethod, dataSet.GetValue<string>("post_method")),
          IsSet(dataSet["execute_post_in_txn", null])));
      }

      return new LCTransitionsList(list);
    }

    private static CacheMethodInfo GetMethod(ICacheMethod cacheMethod, string methodId) =>
      string.IsNullOrEmpty(methodId) ? null : cacheMethod.GetMethodInfo(methodId);

    private static bool IsSet(object flag) => flag != null && Convert.ToString(flag, System.Globalization.CultureInfo.InvariantCulture) is "1" or "True";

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
