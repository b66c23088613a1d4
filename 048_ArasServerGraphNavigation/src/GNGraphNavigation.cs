/*
 * Answers graph navigation requests by loading a graph view definition and returning graph data
 * serialized as JSON in the SOAP response. Main requires item_type and item_ids, then dispatches
 * on case: GetGraph builds the graph for the given items to the requested level, and GetNeighbors
 * expands one node along selected connectors. GetNodeConnectorKeys supplies the keys of all
 * incoming or all outgoing connectors of the node's graph view node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.MethodInvocation.Compilers;

namespace Aras.Server.GraphNavigation
{
	internal class GnGraphNavigation : IInternalMethod
	{
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheMethod _cacheMethod;
		private readonly IServerMethodTypeCompiler _methodTypeCompiler;
		private readonly IServerConnection _serverConnection;

		public GnGraphNavigation(ICacheItemType cacheItemType, ICacheMethod cacheMethod, IServerMethodTypeCompiler methodTypeCompiler, IServerConnection serverConnection)
		{
			_cacheItemType = cacheItemType;
			_cacheMethod = cacheMethod;
			_methodTypeCompiler = methodTypeCompiler;
			_serverConnection = serverConnection;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var innovator = new Innovator(_serverConnection);
			var item = innovator.getItemInDom(inDom);

			var itemType = item.getProperty("item_type");
			if (string.IsNullOrEmpty(itemType))
			{
				throw new InnovatorServerException("Item type has to be defined.");
			}

			var itemIdsString = item.getProperty("item_ids");
			if (string.IsNullOrEmpty(itemIdsString))
			{
				throw new InnovatorServerException("Item IDs have to be defined.");
			}

			var expandedCase = item.getProperty("case");

			int level;
			// A missing or non-numeric level becomes 0.
			level = int.TryParse(item.getProperty("level"), out level) ? level : 0;

			var dataAccess = new DataAccessLayer(innovator);
			var definition = item.getProperty("definition");
			var graphViewDefinition = GraphViewDefinitionLoader.LoadFromDatabase(innovator, _cacheItemType, _methodTypeCompiler, _cacheMethod, definition);
			var businessLogic = new BusinessLogic(dataAccess, _methodTypeCompiler, _cacheMethod, _cacheItemType);
			Graph graph;
			switch (expandedCase)
			{
				case "GetGraph":
					graph = businessLogic.GetNodes(graphViewDefinition, itemType, itemIdsString, level);
					break;
				case "GetNeighbors":
					// In this case item_ids holds a JSON node key, not a list of ids.
					var nodeKey = NodeKey.FromJson(itemIdsString);
					var inputNodes = item.node.SelectNodes("Relationships/Item[@type='outgoing_connector']/key[@is_null='1']");
					var outputNodes = item.node.SelectNodes("Relationships/Item[@type='incoming_connector']/key[@is_null='1']");
					// A null key on a connector element means every connector of that kind: both
					// kinds pass null, only outgoing passes all of the node's outgoing connectors,
					// only incoming passes all incoming ones.
					if (inputNodes.Count > 0 && outputNodes.Count > 0)
					{
						graph = businessLogic.GetDescendantNodes(graphViewDefinition, nodeKey, null);
					}
					else if (inputNodes.Count > 0)
					{
						graph = businessLogic.GetDescendantNodes(graphViewDefinition, nodeKey, GetNodeConnectorKeys(graphViewDefinition, nodeKey, false));
					}
					else if (outputNodes.Count > 0)
					{
						graph = businessLogic.GetDescendantNodes(graphViewDefinition, nodeKey, GetNodeConnectorKeys(graphViewDefinition, nodeKey, true));
					}
					else
					{
						// Otherwise explicit keys from both kinds are parsed and combined in
						// document order.
						var connectorKeys = item.node
							.SelectNodes("Relationships/Item[(@type='outgoing_connector' or @type='incoming_connector')]/key")
							.OfType<XmlNode>()
							.Select(keyNode => ConnectorKey.FromJson(keyNode.InnerText)).ToList();
						graph = businessLogic.GetDescendantNodes(graphViewDefinition, nodeKey, connectorKeys);
					}
					break;
				default:
					// Any other case value, including a missing one, is rejected.
					throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" case is not supported.", expandedCase));
			}
			GraphToJsonSerializer.Serialize(Soap.MakeBordersImplementation(outDom), graph);
		}

		private IList<ConnectorKey> GetNodeConnectorKeys(GraphViewDefinition gvd, NodeKey expandingNodeKey, bool isIncomingConnectors)
		{
			if (gvd.QueryDefinition == null)
			{
				// A definition without a query definition yields null, which is the same value the
				// both-directions case passes.
				return null;
			}

			// GVN may not exist, so make a default
			var expendedNode = gvd.Nodes.FirstOrDefault((definition => definition.Id == expandingNodeKey.GraphViewNodeId)) ?? GraphNodeDefinition.CreateDefault(_methodTypeCompiler, _cacheMethod);
			var connectorKeys = (isIncomingConnectors ? expendedNode.IncomingConnectors : expendedNode.OutgoingConnectors)
				.Select((connector => new ConnectorKey { GraphViewConnectorId = connector.Id })).ToList();
			return connectorKeys;
		}
	}
}
