using System.Collections;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// The server events of the item types: the Methods of an item type's Server Event
    /// relationships whose server_event names the event (onBeforeAdd, onAfterGet, ...), run in their
    /// sort order with the event's input document as their context and its event data; each
    /// answers into the event's output document, and the first fault is thrown.
    /// </summary>
    [CacheDependency(CacheSegmentType.Item, typeof(ServerEventsInfo), nameof(ServerEventsInfo.GetItemTypeDependencies))]
    internal sealed class ServerEventsInternal : IServerEvents
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;
        private readonly Lazy<IMethodEvaluator> _methodEvaluator;

        public ServerEventsInternal(ICache cache, IDatabase database, Lazy<IMethodEvaluator> methodEvaluator)
        {
            _cache = cache;
            _database = database;
            _methodEvaluator = methodEvaluator;
        }

        /// <summary>
        /// The event kind is the one named like the event (onAfterSyncAdd), else none; each entry's
        /// value is handed to the methods as their event data. A fault stops the action unless the
        /// method result is ignored.
        /// </summary>
        public void ExecuteSyncEvents(ItemTypeInfo itemType, IDictionary<XmlDocument, object> eventParams, string eventName, ServerEventOptions options)
        {
            var eventSpecificData = Enum.TryParse(eventName, true, out EventSpecificData kind) ? kind : EventSpecificData.None;
            foreach (var eventParam in eventParams)
            {
                Execute(itemType, eventParam.Key, BaseXml.CreateNewXMLDocument(), eventName, eventSpecificData, eventParam.Value,
                    !options.HasFlag(ServerEventOptions.IgnoreMethodResult));
            }
        }

        /// <summary>False when the item type has no method for the event.</summary>
        internal bool Execute(ItemTypeInfo itemType, XmlDocument inDom, XmlDocument outDom, string eventName, EventSpecificData eventSpecificData, object eventData, bool throwFault)
        {
            var methodIds = _cache.CacheDriver(ServerEventsInfo.GetKey(itemType.Id), key => ServerEventsInfo.GetInstance(itemType.Id, _database.InnDatabase))[eventName];
            foreach (var methodId in methodIds)
            {
                _methodEvaluator.Value.ExecuteMethodById(methodId, inDom, outDom, eventSpecificData, eventData);
                if (throwFault && outDom.HasAnyFault())
                {
                    throw new InnovatorServerException(outDom);
                }
            }

            return methodIds.Length > 0;
        }
    }

    /// <summary>The Methods of one item type's server events and of those of the polymorphic item types it is a Morphae of, by event name (in any case), in their sort order.</summary>
    internal sealed class ServerEventsInfo : ICacheable
    {
        private readonly string _itemTypeId;
        private readonly ILookup<string, string> _methodIds;

        private ServerEventsInfo(string itemTypeId, ILookup<string, string> methodIds)
        {
            _itemTypeId = itemTypeId;
            _methodIds = methodIds;
        }

        public string[] this[string eventName] => _methodIds[eventName].ToArray();

        public string[] GetGuidsItemDependsOn() => new[] { "Server Event", _itemTypeId };

        internal static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(new[] { "Server Event", "Morphae" }, "Server Event");

        internal static ArrayList GetKey(string itemTypeId) => new ArrayList { "GetServerEventsFromCache", itemTypeId };

        internal static ServerEventsInfo GetInstance(string itemTypeId, InnovatorDatabase database)
        {
            var events = new List<(string Event, string MethodId)>();
            using (var rows = database.ExecuteSelectCommand("SELECT [SERVER_EVENT],[RELATED_ID] FROM " + database.GetTableName("Server Event")
                + " WHERE [SOURCE_ID]=@item_type_id OR [SOURCE_ID] IN (SELECT [SOURCE_ID] FROM " + database.GetTableName("Morphae") + " WHERE [RELATED_ID]=@item_type_id) ORDER BY [SORT_ORDER]",
                new InnovatorDBCommandParameterCollection { { "@item_type_id", InnovatorDataType.Id, itemTypeId } }))
            {
                for (; !rows.Eof; rows.MoveNext())
                {
                    events.Add((rows.GetValue<string>("SERVER_EVENT"), rows.GetValue<string>("RELATED_ID")));
                }
            }

            return new ServerEventsInfo(itemTypeId, events.ToLookup(e => e.Event, e => e.MethodId, StringComparer.OrdinalIgnoreCase));
        }
    }
}

namespace Aras.Server.Core.MetaData.ItemType.Events.Default
{
    /// <summary>
    /// Runs the item type's server methods for the event the record names, with its input document
    /// as their context and their answers in its output document; false when no method ran.
    /// </summary>
    internal sealed class ExecuteOnXxxServerEventHandler : IActionHandler<ExecuteOnXxxServerEvent, bool>
    {
        private readonly ServerEventsInternal _serverEvents;

        public ExecuteOnXxxServerEventHandler(ServerEventsInternal serverEvents)
        {
            _serverEvents = serverEvents;
        }

        public bool Invoke(ExecuteOnXxxServerEvent action) =>
            _serverEvents.Execute(action.ItemType, action.InDom, action.OutDom, action.EventName, action.EventSpecificData, action.EventData, true);
    }
}
