/*
 * Reads family element rows and family-element query-item rows from the database into read-only
 * lists that the server cache can hold under fixed keys. FamilyElementQueryItemCache asks the
 * cache for a FamilyElementQueryItemList and passes GetInstance as the loader. GetInstance runs
 * the select built by FamilyElementQueryItemCommon and wraps each row in a
 * FamilyElementQueryItemInfo. The cached rows are then copied into FamilyElementQueryItem objects
 * for callers. FamilyElementList follows the same pattern, with its select statement and row type
 * coming from FamilyElementCommon and FamilyElementInfo.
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
  internal class FamilyElementList : ReadOnlyCollection<FamilyElementInfo>, ICacheable
  {
    internal const string RegionId = "F2EAD775A83D4E4FB10D1564917309F4";
    internal FamilyElementList(IList<FamilyElementInfo> list) : base(list) { }

    internal static CacheItemTypeRegion GetItemTypeDependencies()
    {
      // Both dr_FamilyElement and dr_Relationship are listed, so the region is tied to either item
      // type, not only the type whose rows are loaded.
      var cacheItemTypeRegion = new CacheItemTypeRegion(new[] { "dr_FamilyElement", "dr_Relationship" }, RegionId);
      return cacheItemTypeRegion;
    }

    public string[] GetGuidsItemDependsOn() => this.Select(r => r.Id).ToArray();

    /// <summary>
    /// The two entries together form the lookup key, so the name and RegionId must stay distinct
    /// from the other lists' keys.
    /// </summary>
    internal static ArrayList GetKey() => new(2) { "FamilyElementListKey", RegionId };

    internal static FamilyElementList GetInstance(IInnovatorDatabase connection)
    {
      string familyElementStatement = FamilyElementCommon.GetSelectStatement(connection);
      var familyElementInfoDataSet = connection.ExecuteSelectCommand(familyElementStatement, new InnovatorDBCommandParameterCollection());
      var familyElementListQuery =
        from s in familyElementInfoDataSet.Enumerate()
        select new FamilyElementInfo(s);

      // ToList enumerates the data set once here, so the list holds materialized FamilyElementInfo
      // objects rather than a deferred query over the data set.
      return new FamilyElementList(familyElementListQuery.ToList());
    }
  }

  /// <summary>
  /// The attribute names FamilyElementQueryItemList.GetItemTypeDependencies through nameof, so
  /// renaming that method keeps the link compiling.
  /// </summary>
  [CacheDependency(CacheSegmentType.DB, typeof(FamilyElementQueryItemList), nameof(FamilyElementQueryItemList.GetItemTypeDependencies))]
  internal class FamilyElementQueryItemCache : ICacheFamilyElementQueryItem
  {
    private readonly ICache _cache;
    private readonly IDatabase _database;

    public FamilyElementQueryItemCache(ICache cache, IDatabase database)
    {
      _cache = cache;
      _database = database;
    }

    private FamilyElementQueryItemList GetFamilyElementQueryItemListFromCache()
    {
      var key = FamilyElementQueryItemList.GetKey();
      // The lambda ignores its argument and rebuilds the list from _database.InnDatabase; it is
      // handed to CacheDriver as the loader for this key.
      return _cache.CacheDriver(key, list => FamilyElementQueryItemList.GetInstance(_database.InnDatabase));
    }

    /// <summary>
    /// Copies each cached row into a new FamilyElementQueryItem in a fresh list on every call, so
    /// callers never receive the cached FamilyElementQueryItemList itself.
    /// </summary>
    public IReadOnlyCollection<FamilyElementQueryItem> GetFamilyElementQueryItems()
    {
      var cacheItem = GetFamilyElementQueryItemListFromCache();
      var familyElementQueryItems = new List<FamilyElementQueryItem>();
      foreach (var i in cacheItem)
      {
        // The constructor takes ParentQueryReferenceRefId, Id, SourceId in that order, which
        // differs from the Info property order.
        var familyElementQueryItem = new FamilyElementQueryItem(i.ParentQueryReferenceRefId, i.Id, i.SourceId);
        familyElementQueryItems.Add(familyElementQueryItem);
      }
      return familyElementQueryItems;
    }
  }

  internal static class FamilyElementQueryItemCommon
  {
    internal const string DbColumnNameParentQueryReferenceRefId = "parent_query_reference_ref_id";
    internal const string DbColumnNameSourceId = "source_id";
    private static readonly string Properties = Utils.GetPropertyNamesForSqlSelect(new List<string>
    {
      "id",
      DbColumnNameParentQueryReferenceRefId,
      DbColumnNameSourceId
    });

    internal static string GetSelectStatement(IInnovatorDatabase connection)
    {
      // Produces "SELECT id, parent_query_reference_ref_id, source_id FROM
      // [dr_FamilyElement_qry_QueryItem] " followed by the connection's isolation-level hints; the
      // table name is bracket-quoted inline rather than passed through QuoteName.
      string queryItemSelectStatement = string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}] {2}", Properties, "dr_FamilyElement_qry_QueryItem", connection.GetIsolationLevelSqlHintsForCacheQueries(true));
      return queryItemSelectStatement;
    }
  }

  internal class FamilyElementQueryItemInfo
  {
    internal FamilyElementQueryItemInfo(IInnovatorDataSet rs)
    {
      // Each column goes through Utils.GetStringPropertyFromDb, so a DBNull value becomes an empty
      // string.
      Id = Utils.GetStringPropertyFromDb("id", rs);
      ParentQueryReferenceRefId = Utils.GetStringPropertyFromDb(FamilyElementQueryItemCommon.DbColumnNameParentQueryReferenceRefId, rs);
      SourceId = Utils.GetStringPropertyFromDb(FamilyElementQueryItemCommon.DbColumnNameSourceId, rs);
    }
    internal string Id { get; }
    internal string ParentQueryReferenceRefId { get; }
    internal string SourceId { get; }
  }

  internal class FamilyElementQueryItemList: ReadOnlyCollection<FamilyElementQueryItemInfo>, ICacheable
  {
    internal const string RegionId = "C4589EA5EDE54205BCD3F1855271FBFF";
    internal FamilyElementQueryItemList(IList<FamilyElementQueryItemInfo> list) : base(list) { }

    internal static CacheItemTypeRegion GetItemTypeDependencies()
    {
      var cacheItemTypeRegion = new CacheItemTypeRegion(new [] { "dr_FamilyElement qry_QueryItem" }, RegionId);
      return cacheItemTypeRegion;
    }

    public string[] GetGuidsItemDependsOn() => this.Select(x => x.Id).ToArray();

    internal static ArrayList GetKey() => new(2) { $"FamilyElementQueryItemListKey", RegionId };

    internal static FamilyElementQueryItemList GetInstance(IInnovatorDatabase connection)
    {
      string familyElementQueryItemStatement = FamilyElementQueryItemCommon.GetSelectStatement(connection);
      var familyElementQueryItemInfoDataSet = connection.ExecuteSelectCommand(familyElementQueryItemStatement, new InnovatorDBCommandParameterCollection());
      var familyElementQueryItemListQuery =
        from s in familyElementQueryItemInfoDataSet.Enumerate()
        select new FamilyElementQueryItemInfo(s);

      return new FamilyElementQueryItemList(familyElementQueryItemListQuery.ToList());
    }
  }
}
