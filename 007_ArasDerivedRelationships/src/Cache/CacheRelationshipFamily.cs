/*
 * Serves the relationship family list through the server cache. CacheDriver is given the list's
 * key and a loader that builds the list from the Innovator database with GetInstance. The
 * attribute ties the entry to the DB cache segment and to the item types that
 * RelationshipFamilyList reports as its dependencies.
 */
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Cache
{
  [CacheDependency(CacheSegmentType.DB, typeof(RelationshipFamilyList), nameof(RelationshipFamilyList.GetItemTypeDependencies))]
  internal class CacheRelationshipFamily : ICacheRelationshipFamily
  {
    private readonly ICache _cache;
    private readonly IDatabase _database;

    public CacheRelationshipFamily(ICache cache, IDatabase database)
    {
      _cache = cache;
      _database = database;
    }

    public RelationshipFamilyList GetRelationshipFamilyList()
    {
      return _cache.CacheDriver(RelationshipFamilyList.GetKey(), list => RelationshipFamilyList.GetInstance(_database.InnDatabase));
    }
  }
}
