/*
 * Builds FamilyElement objects for derived relationships from cached database rows.
 * FamilyElementCommon supplies the SQL that pairs each dr_FamilyElement with its dr_Relationship,
 * and FamilyElementInfo holds one row of that result. FamilyElementCache reads the cached rows,
 * groups the family element query items by SourceId, and attaches to each element the query items
 * whose SourceId equals the element's id. Every call builds fresh FamilyElement and Relationship
 * objects from the cached rows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.DerivedRelationships.DataModel;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Cache
{
  [CacheDependency(CacheSegmentType.DB, typeof(FamilyElementList), nameof(FamilyElementList.GetItemTypeDependencies))]
  internal class FamilyElementCache : ICacheFamilyElement
  {
    private readonly ICache _cache;
    private readonly IDatabase _database;
    private readonly ICacheFamilyElementQueryItem _familyElementQueryItemCache;

    public FamilyElementCache(ICache cache, IDatabase database, ICacheFamilyElementQueryItem familyElementQueryItemCache)
    {
      _cache = cache;
      _database = database;
      _familyElementQueryItemCache = familyElementQueryItemCache;
    }

    public IReadOnlyCollection<FamilyElement> GetFamilyElements()
    {
      var cacheItem = _cache.CacheDriver(FamilyElementList.GetKey(), list => FamilyElementList.GetInstance(_database.InnDatabase));
      // A lookup returns an empty sequence for a missing key, so an element with no query items
      // gets an empty list instead of an exception.
      var queryItemsByFamilyElementId = _familyElementQueryItemCache.GetFamilyElementQueryItems().ToLookup(i => i.SourceId);
      return cacheItem.Select(i => new FamilyElement(i.Id, i.SourceId,
          new Relationship(i.RelationshipId, i.RelationshipName, i.DepartureItemTypeId, i.DestinationItemTypeId),
          queryItemsByFamilyElementId[i.Id].ToList())).ToList();
    }
  }

  internal static class FamilyElementCommon
  {
    /// <summary>
    /// The isolation hint fills {2} after both table aliases. The inner join leaves out any family
    /// element whose dr_relationship_id has no matching dr_Relationship row.
    /// </summary>
    internal static string GetSelectStatement(IInnovatorDatabase connection)
    {
      // Each family element comes with the dr_Relationship it stands for.
      return string.Format(CultureInfo.InvariantCulture,
        "SELECT fe.id, fe.source_id, fe.dr_relationship_id, r.name, r.departure_itemtype_id, r.destination_itemtype_id FROM [{0}] fe {2} INNER JOIN [{1}] r {2} ON r.id = fe.dr_relationship_id",
        "dr_FamilyElement", "dr_Relationship", connection.GetIsolationLevelSqlHintsForCacheQueries(true));
    }
  }

  internal class FamilyElementInfo
  {
    /// <summary>
    /// The column names read here must be the ones GetSelectStatement selects, including name,
    /// which comes from the joined dr_Relationship.
    /// </summary>
    internal FamilyElementInfo(IInnovatorDataSet rs)
    {
      Id = Utils.GetStringPropertyFromDb("id", rs);
      SourceId = Utils.GetStringPropertyFromDb("source_id", rs);
      RelationshipId = Utils.GetStringPropertyFromDb("dr_relationship_id", rs);
      RelationshipName = Utils.GetStringPropertyFromDb("name", rs);
      DepartureItemTypeId = Utils.GetStringPropertyFromDb("departure_itemtype_id", rs);
      DestinationItemTypeId = Utils.GetStringPropertyFromDb("destination_itemtype_id", rs);
    }

    internal string Id { get; }
    internal string SourceId { get; }
    internal string RelationshipId { get; }
    internal string RelationshipName { get; }
    internal string DepartureItemTypeId { get; }
    internal string DestinationItemTypeId { get; }
  }
}
