/*
 * Caches the rows of dr_FamilyEventHandler and turns them into RelationshipFamilyEventHandler
 * objects with a parsed event type. RelationshipFamilyEventHandlerCache asks the cache for a
 * RelationshipFamilyEventHandlerList under its key. When loading, GetInstance builds a select with
 * every identifier passed through QuoteName, walks the data set row by row and creates one
 * RelationshipFamilyEventHandlerInfo per row. Event types stay as raw strings in the cache and are
 * parsed only when handlers are handed out, so a row with an unrecognized type stays cached but is
 * dropped from the results.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Aras.DerivedRelationships.DataModel;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.DerivedRelationships.Cache
{
  [CacheDependency(CacheSegmentType.DB, typeof(RelationshipFamilyEventHandlerList), nameof(RelationshipFamilyEventHandlerList.GetItemTypeDependencies))]
  internal class RelationshipFamilyEventHandlerCache : ICacheRelationshipFamilyEventHandler
  {
    private readonly ICache _cache;
    private readonly IDatabase _database;

    public RelationshipFamilyEventHandlerCache(ICache cache, IDatabase database)
    {
      _cache = cache;
      _database = database;
    }

    private RelationshipFamilyEventHandlerList GetRelationshipFamilyEventHandlerListFromCache()
    {
      var key = RelationshipFamilyEventHandlerList.GetKey();
      // The lambda's argument is unused; the loader reads from _database.InnDatabase.
      return _cache.CacheDriver(key, list => RelationshipFamilyEventHandlerList.GetInstance(_database.InnDatabase));
    }

    public IReadOnlyCollection<RelationshipFamilyEventHandler> GetRelationshipFamiliesEventHandlers()
    {
      var cacheItem = GetRelationshipFamilyEventHandlerListFromCache();
      // Capacity is the cached row count, which is an upper bound because rows can be skipped
      // below.
      var eventHandlers = new List<RelationshipFamilyEventHandler>(cacheItem.Count);

      foreach (var item in cacheItem)
      {
        // Parsing ignores case, and a value that fails to parse, including the empty string
        // produced for a DBNull column, silently omits that handler; as with any Enum.TryParse, a
        // numeric string also parses even when no member has that value.
        if (Enum.TryParse(item.RelationshipFamilyEventType, true, out RelationshipFamilyEventType eventType))
        {
          var eventHandler = new RelationshipFamilyEventHandler(item.Id, item.SourceId, item.EventHandlerId, eventType, item.EventData, item.SortOrder);
          eventHandlers.Add(eventHandler);
        }
      }

      return eventHandlers;
    }
  }

  internal class RelationshipFamilyEventHandlerInfo
  {
    /// <summary>
    /// These names are used both to build the select and to read each row, so one change here
    /// updates both places.
    /// </summary>
    internal const string EventHandlerIdDbPropertyName = "event_handler_id";
    internal const string EventTypeDbPropertyName = "event_type";
    internal const string EventDataDbPropertyName = "event_data";

    internal RelationshipFamilyEventHandlerInfo(string id, string sourceId, string eventHandlerId, string relationshipFamilyEventType, string eventData, int sortOrder)
    {
      Id = id;
      SourceId = sourceId;
      EventHandlerId = eventHandlerId;
      RelationshipFamilyEventType = relationshipFamilyEventType;
      EventData = eventData;
      SortOrder = sortOrder;
    }

    internal string Id { get; }
    internal string SourceId { get; }
    internal string EventHandlerId { get; }
    internal string RelationshipFamilyEventType { get; }
    internal string EventData { get; }
    internal int SortOrder { get; }

    /// <summary>
    /// Reads only the current row and doesn't advance the data set; the caller moves to the next
    /// row.
    /// </summary>
    internal static RelationshipFamilyEventHandlerInfo GetInstance(IInnovatorDataSet rs)
    {
      var id = Utils.GetStringPropertyFromDb(Utils.DbColumnNameId, rs);
      var sourceId = Utils.GetStringPropertyFromDb("source_id", rs);
      var eventHandlerId = Utils.GetStringPropertyFromDb(EventHandlerIdDbPropertyName, rs);
      var eventType = Utils.GetStringPropertyFromDb(EventTypeDbPropertyName, rs);
      var eventData = Utils.GetStringPropertyFromDb(EventDataDbPropertyName, rs);
      // sort_order is read with GetValue<int> directly, not through the DBNull-to-empty handling
      // used for the string columns.
      var sortOrder = rs.GetValue<int>("sort_order");
      
      return new RelationshipFamilyEventHandlerInfo(id, sourceId, eventHandlerId, eventType, eventData, sortOrder);
    }
  }

  internal class RelationshipFamilyEventHandlerList : ReadOnlyCollection<RelationshipFamilyEventHandlerInfo>, ICacheable
  {
    public RelationshipFamilyEventHandlerList(IList<RelationshipFamilyEventHandlerInfo> list) : base(list) { }
    /// <summary>
    /// Ids of every cached handler row, in list order.
    /// </summary>
    public string[] GetGuidsItemDependsOn() => this.Select(x => x.Id).ToArray();

    private const string RegionId = "FF082038C7764A67A8F379FE1BD4CBC3";

    internal static CacheItemTypeRegion GetItemTypeDependencies()
    {
      // Dependencies are declared on the family type and the handler type, so the handler snapshot
      // is rebuilt when families or handlers change.
      var region = new CacheItemTypeRegion(new[] { "dr_RelationshipFamily", "dr_FamilyEventHandler" }, RegionId);
      return region;
    }

    internal static ArrayList GetKey() => new(2) { "RelationshipFamilyEventHandlerListKey", RegionId };

    internal static RelationshipFamilyEventHandlerList GetInstance(IInnovatorDatabase connection)
    {
      // Each column and the table name go through connection.QuoteName, so the quoting follows the
      // connection; the isolation hints are appended after the table name.
      string selectStatement = string.Format(CultureInfo.InvariantCulture, 
        "SELECT {0}, {1}, {2}, {3}, {4}, {5} FROM {6} {7}", connection.QuoteName(Utils.DbColumnNameId),
                                                            connection.QuoteName("source_id"),
                                                            connection.QuoteName("sort_order"),
                                                            connection.QuoteName(RelationshipFamilyEventHandlerInfo.EventHandlerIdDbPropertyName),
                                                            connection.QuoteName(RelationshipFamilyEventHandlerInfo.EventTypeDbPropertyName),
                                                            connection.QuoteName(RelationshipFamilyEventHandlerInfo.EventDataDbPropertyName),
                                                            connection.QuoteName("dr_FamilyEventHandler"),
                                                            connection.GetIsolationLevelSqlHintsForCacheQueries(true));
      InnovatorDataSet rs = connection.ExecuteSelectCommand(selectStatement, new InnovatorDBCommandParameterCollection());
      // Preallocated to the data set's row count.
      var eventHandlers = new List<RelationshipFamilyEventHandlerInfo>(rs.RowsNumber);
      // Each row is read before MoveNext; reversing the two would skip the first row, and leaving
      // MoveNext out would never reach Eof.
      while (!rs.Eof)
      {
        var eventHandler = RelationshipFamilyEventHandlerInfo.GetInstance(rs);
        eventHandlers.Add(eventHandler);
        rs.MoveNext();
      }

      return new RelationshipFamilyEventHandlerList(eventHandlers);
    }
  }
}
