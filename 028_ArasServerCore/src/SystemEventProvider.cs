/*
 * Runs the server methods registered for a system event, looked up by the text name of the event
 * kind each time the event fires. The provider hands out a fresh SystemEvent on every index, and
 * nothing is cached between fires.
 */
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// The server's system events: a SystemEvent item named after the event kind, whose
    /// SystemEventHandler relationships name the server methods that handle it, in their order.
    /// Firing the event runs them with its arguments; the first fault is thrown.
    /// </summary>
    internal sealed class SystemEventProvider : ISystemEventProvider
    {
        private readonly IDatabase _database;
        private readonly Lazy<IMethodEvaluator> _methodEvaluator;

        public SystemEventProvider(IDatabase database, Lazy<IMethodEvaluator> methodEvaluator)
        {
            _database = database;
            _methodEvaluator = methodEvaluator;
        }

        public ISystemEvent this[EventSpecificData eventType] => new SystemEvent(this, eventType);

        private sealed class SystemEvent : ISystemEvent
        {
            private readonly SystemEventProvider _provider;
            private readonly EventSpecificData _eventType;

            public SystemEvent(SystemEventProvider provider, EventSpecificData eventType)
            {
                _provider = provider;
                _eventType = eventType;
            }

            public void Fire(object sender, object eventArgs)
            {
                var db = _provider._database.InnDatabase;
                var methodIds = new List<string>();
                // All handler ids are read and the result set is closed before any method runs, so
                // the handlers' own database work never overlaps this open reader.
                using (var handlers = db.ExecuteSelectCommand("SELECT h.[RELATED_ID] FROM " + db.GetTableName("SystemEventHandler") + " h INNER JOIN " + db.GetTableName("SystemEvent")
                    + " e ON e.[ID]=h.[SOURCE_ID] WHERE e.[NAME]=@name ORDER BY h.[SORT_ORDER]",
                    new InnovatorDBCommandParameterCollection { { "@name", InnovatorDataType.String, _eventType.ToString() } }))
                {
                    for (; !handlers.Eof; handlers.MoveNext())
                    {
                        methodIds.Add(handlers.GetValue<string>("RELATED_ID"));
                    }
                }

                foreach (var methodId in methodIds)
                {
                    var outDom = BaseXml.CreateNewXMLDocument();
                    // Each handler gets a new empty Item as input and its own output document. The
                    // evaluator is only created here, so an event with no handlers never resolves
                    // it.
                    _provider._methodEvaluator.Value.ExecuteMethodById(methodId, BaseXml.CreateNewXMLDocument("<Item/>"), outDom, _eventType, eventArgs);
                    if (Soap.HasAnyFault(outDom))
                    {
                        // The first faulting handler stops the loop, and handlers after it do not
                        // run.
                        throw new InnovatorServerException(outDom);
                    }
                }
            }
        }
    }
}
