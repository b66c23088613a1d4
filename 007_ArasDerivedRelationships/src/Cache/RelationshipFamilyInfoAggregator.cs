/*
 * Assembles RelationshipFamily objects of one persistence type from several caches.
 * GetRelationshipFamilies reads the family list, query items, family elements and event handlers
 * once each. For every matching family it picks the related rows by id, resolves the query
 * definition and lifecycle state, and builds the result. Nothing is stored between calls; each
 * call rebuilds every object from what the caches return.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.DataModel;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Cache.QueryDefinition;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Cache
{
  internal class RelationshipFamilyInfoAggregator : IRelationshipFamilyInfoAggregator
  {
    private readonly ICacheRelationshipFamily _relationshipFamilyCache;
    private readonly ICacheRelationshipFamilyEventHandler _relationshipFamilyEventHandlerCache;
    private readonly ICacheLifecycle _lifecycle;
    private readonly IQueryDefinitionCacheHelper _queryDefinitionCacheHelper;
    private readonly ICacheQueryItem _queryItemCacheHelper;
    private readonly ICacheFamilyElement _familyElementCache;
    /// <summary>
    /// Maps the enum to the strings stored in drs_persistent_type; the family filter compares with
    /// ==, so the match is exact and case-sensitive.
    /// </summary>
    private readonly IReadOnlyDictionary<PersistentType, string> _persistentTypesDictionary = new Dictionary<PersistentType, string>
    {
      { PersistentType.Persistent, "Persistent" }, 
      { PersistentType.NonPersistent, "Non-Persistent" }
    };

    internal RelationshipFamilyInfoAggregator(ICacheRelationshipFamily relationshipFamilyCache,
                                              ICacheRelationshipFamilyEventHandler relationshipFamilyEventHandlerCache,
                                              ICacheLifecycle lifecycle,
                                              IQueryDefinitionCacheHelper queryDefinitionCacheHelper,
                                              ICacheQueryItem queryItemCacheHelper,
                                              ICacheFamilyElement familyElementCache)
    {
      _relationshipFamilyCache = relationshipFamilyCache;
      _relationshipFamilyEventHandlerCache = relationshipFamilyEventHandlerCache;
      _lifecycle = lifecycle;
      _queryDefinitionCacheHelper = queryDefinitionCacheHelper;
      _queryItemCacheHelper = queryItemCacheHelper;
      _familyElementCache = familyElementCache;
    }

    public IReadOnlyCollection<RelationshipFamily> GetRelationshipFamilies(PersistentType persistentType)
    {
      // The return value is ignored: for a PersistentType not in the dictionary,
      // persistentTypeString stays null, and only families whose PersistentType is null pass the
      // filter, as produced when reading drs_persistent_type falls back to its null default.
      _persistentTypesDictionary.TryGetValue(persistentType, out var persistentTypeString);
      var relationshipFamilies = new List<RelationshipFamily>();
      var relationshipFamilyInfosInCache = _relationshipFamilyCache.GetRelationshipFamilyList();
      // The four collections are fetched before the loop so each cache is asked once per call, not
      // once per family.
      IReadOnlyCollection<QueryItem> queryItemInfosInCache = _queryItemCacheHelper.GetQueryItems();
      IReadOnlyCollection<FamilyElement> familyElementItemInfosInCache = _familyElementCache.GetFamilyElements();
      IReadOnlyCollection<RelationshipFamilyEventHandler> relationshipFamilyEventHandlers = _relationshipFamilyEventHandlerCache.GetRelationshipFamiliesEventHandlers();
      foreach (var info in relationshipFamilyInfosInCache.Where(rf => rf.PersistentType == persistentTypeString))
      {
        // Query items link through the family's QueryDefinitionId, while family elements and event
        // handlers link through the family's own Id; each is a full scan of its list per family.
        IReadOnlyCollection<QueryItem> queryItems = queryItemInfosInCache.Where(queryItem => queryItem.SourceId == info.QueryDefinitionId).ToList();
        IReadOnlyCollection<FamilyElement> familyElements = familyElementItemInfosInCache.Where(item => item.SourceId == info.Id).ToList();
        QueryDefinition queryDefinition = _queryDefinitionCacheHelper.GetQueryDefinition(info.QueryDefinitionId);
        var queryDefinitionItemReference = new DrQueryDefinition(info.QueryDefinitionId, queryDefinition);
        // Looked up by the family's current_state value.
        var lifecycleState = _lifecycle.GetLCSInfo(info.StateId);
        var eventHandlers = relationshipFamilyEventHandlers.Where(item => item.SourceId == info.Id).ToList();
        var relationshipFamily = new RelationshipFamily(info.Name, queryDefinitionItemReference, queryItems: queryItems, familyElements: familyElements, id: info.Id, 
          state: lifecycleState, modifiedOn: info.ModifiedOn, persistentType: persistentType, eventHandlers: eventHandlers);

        relationshipFamilies.Add(relationshipFamily);
      }

      return relationshipFamilies;
    }
  }
}
