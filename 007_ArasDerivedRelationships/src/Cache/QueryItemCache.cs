/*
 * Loads every row of the qry_QueryItem table into a cached read-only QueryItemList and gives
 * callers QueryItem copies of it. QueryItemCache fetches the list from the cache under
 * QueryItemList's key, with QueryItemList.GetInstance as the loader. GetInstance runs
 * QueryItemCommon's select and turns each row into a QueryItemInfo.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using Aras.DerivedRelationships.DataModel;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.DerivedRelationships.Cache
{
  [CacheDependency(CacheSegmentType.DB, typeof(QueryItemList), nameof(QueryItemList.GetItemTypeDependencies))]
  internal class QueryItemCache : ICacheQueryItem
  {
    private readonly ICache _cache;
    private readonly IDatabase _database;

    public QueryItemCache(ICache cache, IDatabase database)
    {
      _cache = cache;
      _database = database;
    }

    private QueryItemList GetQueryItemListFromCache()
    {
      var key = QueryItemList.GetKey();
      // The lambda ignores its argument; when it runs, it queries _database.InnDatabase directly.
      return _cache.CacheDriver(key, list => QueryItemList.GetInstance(_database.InnDatabase));
    }

    /// <summary>
    /// Builds a new list on every call, holding one QueryItem per cached row in cached order; an
    /// empty table yields an empty collection.
    /// </summary>
    public IReadOnlyCollection<QueryItem> GetQueryItems()
    {
      var cacheItem = GetQueryItemListFromCache();
      var queryItems = new List<QueryItem>();
      for (int i = 0; i < cacheItem.Count; ++i)
      {
        QueryItemInfo item = cacheItem[i];
        // QueryItem takes SourceId, ItemTypeId, Id, RefId in that order, unlike the property order
        // of QueryItemInfo.
        var queryItem = new QueryItem(item.SourceId, item.ItemTypeId, item.Id, item.RefId);
        queryItems.Add(queryItem);
      }

      return queryItems;
    }
  }

  internal static class QueryItemCommon
  {
    internal const string DbColumnNameRefId = "ref_id";
    /// <summary>
    /// The item_type column is read into ItemTypeId.
    /// </summary>
    internal const string DbColumnNameItemTypeId = "item_type";
    internal const string DbColumnNameSourceId = "source_id";

    private static readonly string Properties = Utils.GetPropertyNamesForSqlSelect(new List<string>
    {
      "id",
      DbColumnNameRefId,
      DbColumnNameItemTypeId,
      DbColumnNameSourceId
    });

    internal static string GetSelectStatement(IInnovatorDatabase connection)
    {
      // Yields "SELECT id, ref_id, item_type, source_id FROM [qry_QueryItem] " plus the
      // connection's cache isolation hints, matching the columns QueryItemInfo reads.
      string queryItemSelectStatement = string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}] {2}", Properties, "qry_QueryItem", connection.GetIsolationLevelSqlHintsForCacheQueries(true));
      return queryItemSelectStatement;
    }
  }

  internal class QueryItemInfo
  {
    internal QueryItemInfo(IInnovatorDataSet rs)
    {
      Id = Utils.GetStringPropertyFromDb("id", rs);
      RefId = Utils.GetStringPropertyFromDb(QueryItemCommon.DbColumnNameRefId, rs);
      SourceId = Utils.GetStringPropertyFromDb(QueryItemCommon.DbColumnNameSourceId, rs);
      ItemTypeId = Utils.GetStringPropertyFromDb(QueryItemCommon.DbColumnNameItemTypeId, rs);
    }

    internal string Id { get; }
    internal string RefId { get; }
    internal string SourceId { get; }
    internal string ItemTypeId { get; }
  }

  internal class QueryItemList : ReadOnlyCollection<QueryItemInfo>, ICacheable
  {
    internal QueryItemList(IList<QueryItemInfo> list) : base(list) { }
    internal const string RegionId = "0D6FC5C9CDF14901A91C3D0FF51CB750";

    internal static CacheItemTypeRegion GetItemTypeDependencies()
    {
      // Only qry_QueryItem is listed as a dependency of this region.
      var cacheItemTypeRegion = new CacheItemTypeRegion(new[] { "qry_QueryItem" }, RegionId);
      return cacheItemTypeRegion;
    }

    public string[] GetGuidsItemDependsOn() => this.Select(x => x.Id).ToArray();

    internal static ArrayList GetKey() => new(2) { $"QueryItemListKey", RegionId };

    internal static QueryItemList GetInstance(IInnovatorDatabase connection)
    {
      string queryItemSelectStatement = QueryItemCommon.GetSelectStatement(connection);
      var queryItemInfoDataSet = connection.ExecuteSelectCommand(queryItemSelectStatement, new InnovatorDBCommandParameterCollection());
      var queryItemListQuery =
        from s in queryItemInfoDataSet.Enumerate()
        select new QueryItemInfo(s);

      return new QueryItemList(queryItemListQuery.ToList());
    }
  }
}
