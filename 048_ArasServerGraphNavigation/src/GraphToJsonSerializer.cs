/*
 * Writes a graph as one JSON object into the text of an XML element: the name and view definition
 * id, then a node array and a connector array. The JSON is built by hand in a StringBuilder. Node
 * and connector keys are written unquoted, so their string forms must already be valid JSON
 * values, while data-binding values are escaped.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Linq;
using System.Web;

namespace Aras.Server.GraphNavigation
{
    internal static class GraphToJsonSerializer
    {
        public static void Serialize(XmlElement resultNode, Graph graph)
        {
            if(graph == null)
            {
                throw new ArgumentNullException("graph");
            }
            if(resultNode == null)
            {
                throw new ArgumentNullException("resultNode");
            }
            var resultJson = new StringBuilder("{ ");
            // Name and view definition id are escaped, so a quote or backslash in them keeps
            // the JSON valid.
            resultJson.AppendFormat(CultureInfo.InvariantCulture, "\"name\": \"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(graph.Name, CultureInfo.InvariantCulture)));
            resultJson.AppendFormat(CultureInfo.InvariantCulture, "\"gvdId\": \"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(graph.GraphViewDefinitionId, CultureInfo.InvariantCulture)));
            resultJson.Append("\"nodes\": [ ");
            WriteNodes(resultJson, graph.Nodes);
            resultJson.Append(" ], \"connectors\": [");
            WriteConnectors(resultJson, graph.Connectors);
            resultJson.Append(" ] }");
            // Setting InnerText stores the JSON as text, so characters such as < and & are escaped
            // when the element is written out as XML.
            resultNode.InnerText = resultJson.ToString();
        }

        private static void WriteNodes(StringBuilder resultJson, System.Collections.Generic.IEnumerable<GraphNode> nodes)
        {
            // A comma goes before every element but the first, so an empty sequence writes an
            // empty array.
            bool isFirst = true;
            foreach(var node in nodes)
            {
                if(isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    resultJson.Append(',');
                }
                // A state of NoState is written as an empty string; any other state is written as
                // its integer value, unquoted.
                string incomingState = node.connectorsStateIncoming != GraphNode.ConnectorsStates.NoState ? ((int)node.connectorsStateIncoming).ToString(CultureInfo.InvariantCulture) : "\"\"";
                string outgoingState = node.connectorsStateOutgoing != GraphNode.ConnectorsStates.NoState ? ((int)node.connectorsStateOutgoing).ToString(CultureInfo.InvariantCulture) : "\"\"";
                // Doubled braces in the format are literal JSON braces. A node without a
                // definition gets an empty template_id, and data_bindings is always written, as {}
                // when there are no properties.
                resultJson.AppendFormat(CultureInfo.InvariantCulture, "{{\"node_key\":{0},\"template_id\":\"{1}\",\"incoming_connectors\":{{\"connectors_state\":{2},\"connector_keys\":[{3}]}},\"outgoing_connectors\":{{\"connectors_state\":{4},\"connector_keys\":[{5}]}},\"data_bindings\":{{{6}}} }}",
                                        node.Key,
                                        node.Definition?.ViewCardId,
                                        incomingState,
                                        string.Join(",", node.IncomingConnectors.Select(connectorKey => connectorKey.ToString())),
                                        outgoingState,
                                        string.Join(",", node.OutgoingConnectors.Select(connectorKey => connectorKey.ToString())),
                                        string.Join(",", node.Properties.Select(property => string.Format(CultureInfo.InvariantCulture, "\"{0}\":\"{1}\"", property.Key, HttpUtility.JavaScriptStringEncode(property.Value)))));
            }
        }

        private static void WriteConnectors(StringBuilder resultJson, System.Collections.Generic.IEnumerable<GraphConnector> connectors)
        {
            var isFirst = true;
            foreach(var connector in connectors)
            {
                if(isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    resultJson.Append(',');
                }
                // Unlike a node, a connector writes template_id only when its definition has a
                // non-empty view card id, and data_bindings only when it has at least one
                // property.
                resultJson.Append(string.Format(CultureInfo.InvariantCulture, "{{\"connector_key\": {0}, \"source_node_key\": {1}, \"target_node_key\": {2}",
                    connector.Key, connector.From.Key, connector.To.Key));
                if(!string.IsNullOrEmpty(connector.Definition?.ViewCardId))
                { 
                    resultJson.Append(string.Format(CultureInfo.InvariantCulture, ", \"template_id\": \"{0}\"", connector.Definition.ViewCardId));
                }
                string properties = string.Join(",", connector.Properties.Select(property => string.Format(CultureInfo.InvariantCulture, "\"{0}\":\"{1}\"", property.Key, HttpUtility.JavaScriptStringEncode(property.Value))));
                if(!string.IsNullOrEmpty(properties))
                { 
                    resultJson.Append(", \"data_bindings\": {" + properties + "}");
                }
                // Closes the connector object opened at the start of the format string above.
                resultJson.Append('}');
            }
        }
    }
}
