/*
 * Bundles what one method execution needs (server connection, method instance, event data, request
 * and response XML documents), all fixed at construction through read-only properties.
 */
using System.Xml;

using Aras.IOM;

namespace Aras.Server.MethodEvaluation.MethodExecution
{
    internal class MethodExecutionContext
    {
        internal IServerConnection ServerConnection { get; }
        internal object MethodInstance { get; }
        internal object EventData { get; }
        internal XmlDocument InDom { get; }
        internal XmlDocument OutDom { get; }

        internal MethodExecutionContext(IServerConnection serverConnection, object methodInstance, object eventData, XmlDocument inDom, XmlDocument outDom)
        {
            ServerConnection = serverConnection;
            MethodInstance = methodInstance;
            EventData = eventData;
            InDom = inDom;
            OutDom = outDom;
        }
    }
}
