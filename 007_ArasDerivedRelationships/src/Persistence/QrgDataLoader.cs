/*
 * Builds graph nodes (QrgNodeBase) for items qualified by a query item id, each carrying the
 * departure ids recorded for it in UnidrRecord entries. The qualifier maps between query item ids
 * and derived relationship ids, tells departure query items apart and supplies query definitions.
 * The executor runs those definitions to reach leaf items, and the record provider fetches records
 * under the caller's lock mode. Each public method groups input ids by query item id, queries for
 * reached items, fetches their records and groups each record's DepartureId under its destination
 * and the query item id mapped from its relationship.
 */
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.QueryBuilder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships.Persistence
{
  internal class QrgDataLoader : IQrgDataLoader
  {
    /// <summary>
    /// Record source; every node-building method passes its own lock mode to Fetch.
    /// </summary>
    private readonly UnidrRecordProvider _unidrRecordProvider;
    private readonly QueryBuilderQualifier _qualifier;
    private readonly IQbExecutor _qbExecutor;

    internal QrgDataLoader(QueryBuilderQualifier qualifier, IQbExecutor qbExecutor, UnidrRecordProvider unidrRecordProvider)
    {
      _unidrRecordProvider = unidrRecordProvider;
      _qualifier = qualifier;
      _qbExecutor = qbExecutor;
    }

    /// <summary>
    /// Produces one node per input item, in input order, with an empty departure list when no
    /// record matches. The returned sequence is lazy, so each enumeration rebuilds the nodes from
    /// the dictionary computed here.
    /// </summary>
    public IEnumerable<QrgNodeBase> GetNodes(IEnumerable<QualifiedItem> items, QrgLockMode lockMode)
    {
      // One filter record per item, built from its ItemId and the relationship id mapped from its
      // QueryItemId, with the first constructor value left null.
      var unidrRecords = _unidrRecordProvider.Fetch(items.Select(i =>
        new UnidrRecord(null, i.ItemId, _qualifier.GetDerivedRelationshipId(i.QueryItemId))), lockMode);
      // Keys are QualifiedItems built from DestinationId and the query item id mapped back from
      // RelationshipId; the lookup below relies on QualifiedItem equality to pair them with input
      // items. Example: records with departures D1 and D2, destination X and relationship r mapped
      // to q give X/q → [D1, D2].
      var departureIdsByQualifiedItem = unidrRecords
        .Select(u => new
        {
          QualifiedItem = new QualifiedItem(u.DestinationId, _qualifier.GetQueryItemId(u.RelationshipId)),
          u.DepartureId
        })
        .GroupBy(ug => ug.QualifiedItem)
        .ToDictionary(ug => ug.Key, ug => ug.Select(u => u.DepartureId));

      return items.Select(i => new QrgNodeBase(i, !departureIdsByQualifiedItem.ContainsKey(i) ? new string[0] : departureIdsByQualifiedItem[i],
        lockMode));
    }

    /// <summary>
    /// Get nodes of derived relationships only
    /// </summary>
    public IEnumerable<QrgNodeBase> GetExistingNodes(IEnumerable<ItemInfo> inputItems, QrgLockMode lockMode)
    {
      // Mapped groups (query items with a derived relationship id) become candidates directly;
      // unmapped groups are only starting points for the successor search. Departure query items
      // are left out of both.
      var inputItemIdsByMappedQueryItemId = GroupItemIdsByQueryItemId(inputItems, true);
      var inputItemIdsByQueryItemId = GroupItemIdsByQueryItemId(inputItems, false);
      var queryItemIdByQueryItemRefId = _qualifier.GetQueryItemIdByQueryItemRefId();

      IEnumerable<LeafItem> ids = new LeafItem[] { };

      // Runs one successors query per unmapped query item from that group's item ids; a group
      // whose definition is null adds nothing.
      foreach (var kv in inputItemIdsByQueryItemId)
      {
        var queryDefinition = _qualifier.GetSuccessorsQueryDefinition(kv.Value, kv.Key);
        if (queryDefinition != null)
        {
          var foundIds = _qbExecutor.Execute(queryDefinition, queryItemIdByQueryItemRefId, kv.Value);
          ids = ids.Concat(foundIds);
        }
      }

      // Candidates are the mapped input items plus every leaf reached by the successor queries;
      // Union drops repeats as judged by LeafItem equality.
      var allCandidateItems = inputItemIdsByMappedQueryItemId.Keys
        .SelectMany(qiId => inputItemIdsByMappedQueryItemId[qiId]
          .Select(itemId => new LeafItem(itemId, qiId)))
        .Union(ids);

      IEnumerable<QrgNodeBase> nodes = new QrgNodeBase[] { };
      // With no candidates no records are fetched, and only departure nodes are returned.
      if (allCandidateItems.Any())
      {
        // Unlike GetCandidateNodes, only destinations named by at least one record become nodes,
        // which is what limits the result to existing derived relationships.
        var derivedRelationships = _unidrRecordProvider.Fetch(allCandidateItems.Select(i => i.Id), lockMode);
        var departureIdsByQualifiedItem = new Dictionary<QualifiedItem, List<string>>();
        foreach (var record in derivedRelationships)
        {
          var queryItemId = _qualifier.GetQueryItemId(record.RelationshipId);
          var qi = new QualifiedItem(record.DestinationId, queryItemId);
          if (!departureIdsByQualifiedItem.ContainsKey(qi))
          {
            departureIdsByQualifiedItem.Add(qi, new List<string>());
          }
          // Departure ids keep record order, repeats included.
          departureIdsByQualifiedItem[qi].Add(record.DepartureId);
        }

        nodes = departureIdsByQualifiedItem.Select(kv => new QrgNodeBase(kv.Key, kv.Value, lockMode));
      }

      // Departure nodes are added for input items whose type has departure query items, whether or
      // not records exist for them.
      var departureNodes = GetDepartureNodes(inputItems, lockMode);
      nodes = nodes.Union(departureNodes);
      return nodes;
    }

    /// <summary>
    /// Keys are departure query item ids, values the ids of all input items of an item type that
    /// has that query item. Example: items A and B of type T, whose query items are q1 (departure)
    /// and q2, give {q1: [A, B]}. ToDictionary throws if two item types report the same departure
    /// query item id.
    /// </summary>
    private Dictionary<string, IEnumerable<string>> GroupDepartureItemIdsByDepartureQueryItemId(IEnumerable<ItemInfo> itemsWithPossibleDepartures)
    {
      // key is Departure QueryItemId, value is sourceItemId of this Departure. Source it's source of relationship, which may be departure
      var result = itemsWithPossibleDepartures
        .GroupBy(i => i.ItemTypeId)
        .SelectMany(ig => _qualifier.GetQueryItemIds(ig.Key)
          .Where(qiId => _qualifier.IsDeparture(qiId))
          .Select(qiId => new { qiId, itemIds = ig.Select(x => x.ItemId) })
        )
        .ToDictionary(obj => obj.qiId, obj => obj.itemIds);
      return result;
    }

    /// <summary>
    /// Get Departures
    /// </summary>
    private IEnumerable<QrgNodeBase> GetDepartureNodes(IEnumerable<ItemInfo> itemsWithPossibleDepartures, QrgLockMode lockMode)
    {
      // One departure query runs per departure query item, starting from all of its item ids.
      var departuresByItemId = GroupDepartureItemIdsByDepartureQueryItemId(itemsWithPossibleDepartures);

      IEnumerable<QrgNodeBase> nodes = new QrgNodeBase[] { };
      var queryItemIdByQueryItemRefId = _qualifier.GetQueryItemIdByQueryItemRefId();
      foreach (var (departureQueryItemId, departureItemIds) in departuresByItemId)
      {
        var qd = _qualifier.GetDepartureQueryDefinition(departureItemIds, departureQueryItemId);
        IEnumerable<LeafItem> departuresFromQdCondition = _qbExecutor.Execute(qd, queryItemIdByQueryItemRefId, departureItemIds);
        // Only ids returned by the departure query count as meeting its condition; the set keeps
        // the per-item check below cheap.
        var departureItemIdsFromQdCondition = new HashSet<string>(departuresFromQdCondition.Select(i => i.Id));
        nodes = nodes.Union(departureItemIds.Select(departureItemId =>
          CreateQrgNodeBaseForDeparture(departureItemId, departureQueryItemId, departureItemIdsFromQdCondition, lockMode)));
      }

      return nodes;
    }

    /// <summary>
    /// A departure whose id met the query condition is its own single source, otherwise it has
    /// none. Example: ids A and B with the query returning only A give A → [A] and B → [].
    /// </summary>
    private static QrgNodeBase CreateQrgNodeBaseForDeparture(string departureItemId, string departureQueryItemId,
      HashSet<string> departureItemIdsFromQdCondition, QrgLockMode lockMode)
    {
      var qi = new QualifiedItem(departureItemId, departureQueryItemId);
      string[] sourceIds = departureItemIdsFromQdCondition.Contains(departureItemId) ? new[] { departureItemId } : new string[] { };
      return new QrgNodeBase(qi, sourceIds, lockMode);
    }

    /// <summary>
    /// Get all possible candidates
    /// </summary>
    public IEnumerable<QrgNodeBase> GetCandidateNodes(IEnumerable<ItemInfo> inputItems, QrgLockMode lockMode)
    {
      // An iterator: nothing here runs, including the record fetch under lockMode, until the
      // caller enumerates, and every new enumeration repeats all queries.
      if (inputItems == null || !inputItems.Any())
      {
        yield break;
      }
      var inputItemIdsByMappedQueryItemId = GroupItemIdsByQueryItemId(inputItems, true);
      var inputItemIdsByQueryItemId = GroupItemIdsByQueryItemId(inputItems, false);
      // Ids of inputs with departure query items; they join the fetched candidates below, but
      // their nodes come from GetDepartureNodes.
      var departureItemIds = GroupDepartureItemIdsByDepartureQueryItemId(inputItems).SelectMany(kv => kv.Value);

      // Get nodes for successor or predecessors
      if (!inputItemIdsByMappedQueryItemId.Any() && !inputItemIdsByQueryItemId.Any() && !departureItemIds.Any())
      {
        // Stops when no input item type has any usable query item.
        yield break;
      }
      var queryItemIdByQueryItemRefId = _qualifier.GetQueryItemIdByQueryItemRefId();

      IEnumerable<LeafItem> ids = new LeafItem[] { };

      // Same successor search as in GetExistingNodes.
      foreach (var kv in inputItemIdsByQueryItemId)
      {
        var queryDefinition = _qualifier.GetSuccessorsQueryDefinition(kv.Value, kv.Key);
        if (queryDefinition != null)
        {
          var foundIds = _qbExecutor.Execute(queryDefinition, queryItemIdByQueryItemRefId, kv.Value);
          ids = ids.Concat(foundIds);
        }
      }

      var allCandidateItems = inputItemIdsByMappedQueryItemId.Keys
        .SelectMany(qiId => inputItemIdsByMappedQueryItemId[qiId]
          .Select(itemId => new LeafItem(itemId, qiId)))
        .Union(ids);

      // Departures

      var candidates = allCandidateItems.Select(i => i.Id).Union(departureItemIds).Distinct();
      // With no candidates, even departure nodes are not yielded.
      if (!candidates.Any())
      {
        yield break;
      }
      var derivedRelationships = _unidrRecordProvider.Fetch(candidates, lockMode);
      // ToDictionary throws if two relationship ids map to the same query item id for one
      // destination.
      var departureIdsByQualifiedItem = derivedRelationships.GroupBy(u => new { u.DestinationId, u.RelationshipId })
        .ToDictionary(u => new QualifiedItem(u.Key.DestinationId, _qualifier.GetQueryItemId(u.Key.RelationshipId)),
          u => u.Select(unidr => unidr.DepartureId).ToArray());

      // Departure nodes are yielded first and their qualified items recorded, so this loop must
      // come before the candidate loop that skips those items.
      var nodeForDepartures = GetDepartureNodes(inputItems, lockMode);
      var departureQualifiedItems = new HashSet<QualifiedItem>();
      foreach (var n in nodeForDepartures)
      {
        departureQualifiedItems.Add(n.QualifiedItem);
        yield return n;
      }

      // Unlike GetExistingNodes, every candidate becomes a node, with an empty departure list when
      // no record names it as destination.
      foreach (var item in allCandidateItems)
      {
        var qi = new QualifiedItem(item.Id, item.QueryItemId);
        if (departureQualifiedItems.Contains(qi))
        {
          continue;
        }
        var departureIds = departureIdsByQualifiedItem.ContainsKey(qi) ? departureIdsByQualifiedItem[qi] : new string[] { };
        yield return new QrgNodeBase(qi, departureIds, lockMode);
      }
    }

    /// <summary>
    /// Lists, per non-departure query item id, the distinct ids of input items whose type has that
    /// query item; useMappedQueryItems picks query items with a derived relationship id (true) or
    /// without one (false). Example: type T with mapped q1 and unmapped q2, items X and Y of type
    /// T: true gives {q1: [X, Y]}, false gives {q2: [X, Y]}.
    /// </summary>
    private Dictionary<string, IEnumerable<string>> GroupItemIdsByQueryItemId(IEnumerable<ItemInfo> items,
      bool useMappedQueryItems)
    {
      var queryItemsByItemTypeId = items
        .Select(i => i.ItemTypeId)
        .Distinct()
        .ToDictionary(itemTypeId => itemTypeId, itemTypeId => _qualifier
          .GetQueryItemIds(itemTypeId)
          .Where(qiId => !_qualifier.IsDeparture(qiId))
          .Select(qiId => new { qiId, IsMapped = _qualifier.GetDerivedRelationshipId(qiId) != null }));

      return items
        .Where(i => queryItemsByItemTypeId.ContainsKey(i.ItemTypeId))
        .SelectMany(i => queryItemsByItemTypeId[i.ItemTypeId]
          .Where(qi => qi.IsMapped == useMappedQueryItems)
          .Select(qi => new { qiId = qi.qiId, itemId = i.ItemId }))
        .GroupBy(i => i.qiId)
        .Where(ig => ig.Any())
        .ToDictionary(ig => ig.Key, ig => ig.Select(i => i.itemId).Distinct());
    }

    /// <summary>
    /// Maps each start item to the nodes reached from it; start items whose query finds nothing are
    /// absent.
    /// </summary>
    public Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>> GetSuccessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode)
    {
      return GetSuccessorsOrPredecessors(nodes, (startItemIds, qiId) => _qualifier.GetSuccessorsQueryDefinition(startItemIds, qiId), false, lockMode);
    }

    public Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>> GetPredecessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode)
    {
      // Departure query items use the departure query definition, all others the predecessors
      // definition.
      return GetSuccessorsOrPredecessors(nodes, (startItemIds, qiId) =>
        _qualifier.IsDeparture(qiId)
          ? _qualifier.GetDepartureQueryDefinition(startItemIds, qiId)
          : _qualifier.GetPredecessorsQueryDefinition(startItemIds, qiId), true, lockMode);
    }

    private Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>> GetSuccessorsOrPredecessors(IEnumerable<QualifiedItem> nodes,
      Func<IEnumerable<string>, string, QueryDefinition> getQueryDefinition, bool isPredecessors, QrgLockMode lockMode)
    {
      // Start items are grouped by query item id so that one query runs per query item.
      var nodesByQueryItemId = nodes
        .GroupBy(n => n.QueryItemId)
        .ToDictionary(ng => ng.Key, ng => ng.Select(n => n).AsEnumerable());

      IEnumerable<LeafItem> ids = new LeafItem[] { };
      var queryItemIdByQueryItemRefId = _qualifier.GetQueryItemIdByQueryItemRefId();
      foreach (var kv in nodesByQueryItemId)
      {
        string qiId = kv.Key;
        var itemIds = kv.Value.Select(item => item.ItemId);

        QueryDefinition qd = getQueryDefinition(itemIds, qiId);
        if (qd != null)
        {
          var foundIds = _qbExecutor.Execute(qd, queryItemIdByQueryItemRefId, itemIds);
          ids = ids.Concat(foundIds);
        }
      }

      var res = new Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>>();
      // Nothing reached: returns the empty map without fetching records.
      if (!ids.Any())
      {
        return res;
      }

      // Departure ids are grouped by destination and by the query item id mapped from the
      // relationship id, as in GetCandidateNodes.
      var nodeIdsByQualifiedItem = _unidrRecordProvider.Fetch(ids.Select(i => i.Id), lockMode)
        .GroupBy(unidr => new { unidr.DestinationId, unidr.RelationshipId })
        .ToDictionary(ug => new QualifiedItem(ug.Key.DestinationId, _qualifier.GetQueryItemId(ug.Key.RelationshipId)), ug => ug.Select(unidr => unidr.DepartureId));
      foreach (var leafItem in ids)
      {
        var queryItemId = leafItem.QueryItemId;
        var qi = new QualifiedItem(leafItem.Id, queryItemId);
        var leafNodeSourceIds = !nodeIdsByQualifiedItem.ContainsKey(qi) ? new string[] { } : nodeIdsByQualifiedItem[qi];
        // For predecessors reached at a departure query item, the fetched list is replaced by the
        // leaf's own id, the same way CreateQrgNodeBaseForDeparture marks a departure as its own
        // source.
        if (isPredecessors && _qualifier.IsDeparture(queryItemId))
        {
          // Roots of predecessors are Departures
          leafNodeSourceIds = new[] { leafItem.Id };
        }
        var leafNode = new QrgNodeBase(qi, leafNodeSourceIds, lockMode);
        // Nodes are collected under the StartQualifiedItem reported for each leaf; the cast below
        // holds because every value added here is a List.
        if (!res.ContainsKey(leafItem.StartQualifiedItem))
        {
          res.Add(leafItem.StartQualifiedItem, new List<QrgNodeBase>());
        }
        ((List<QrgNodeBase>)res[leafItem.StartQualifiedItem]).Add(leafNode);
      }
      return res;
    }

    /// <summary>
    /// An item is a root exactly when its query item is a departure.
    /// </summary>
    public bool IsRoot(string queryItemId)
    {
      return _qualifier.IsDeparture(queryItemId);
    }
  }
}
