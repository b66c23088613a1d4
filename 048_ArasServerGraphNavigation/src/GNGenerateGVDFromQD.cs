/*
 * Fills an empty graph view definition with nodes, connectors, an entry item type and, optionally,
 * default view cards, all derived from the query definition assigned to it. Main checks the
 * request and the definition, then GenerateGvdFromQd walks the parsed query tree breadth-first
 * from its root query item. CreateNode saves one graph view node per query item, and
 * CreateOutgoingConnectors saves a connector for each query reference leaving the current level
 * and returns the newly reached query items for the next level. The query-item-to-node-id map and
 * the connector name counters are shared across the whole walk, so each query item gets at most
 * one node and repeated connector names get distinct numeric suffixes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;

namespace Aras.Server.GraphNavigation
{
	internal class GnGenerateGVDFromQD : IInternalMethod
	{
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheProperties _cacheProperties;
		private readonly Innovator _innovator;
		public GnGenerateGVDFromQD(ICacheItemType cacheItemType, ICacheProperties cacheProperties, IServerConnection serverConnection)
		{
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
			_innovator = new Innovator(serverConnection);
		}
		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var innovator = _innovator;
			var item = innovator.getItemInDom(inDom);
			// Any value other than the exact string "0" turns these options on, so only an
			// explicit "0" disables them.
			var treatRelationshipAsConnector = item.getProperty("treat_relationship_as_connector") != "0";
			var generateDefaultViewCards = item.getProperty("generate_default_view_cards") != "0";

			var graphViewDefinitionId = item.getProperty("gvd_id");
			if (string.IsNullOrEmpty(graphViewDefinitionId))
			{
				throw new InnovatorServerException("Graph View Definition id must be specified.");
			}

			var graphViewDefinition = innovator.getItemById("gn_GraphViewDefinition", graphViewDefinitionId);
			if (graphViewDefinition == null)
			{
				throw new InnovatorServerException("Graph View Definition with id " + graphViewDefinitionId + " not found.");
			}

			var graphViewDefinitionName = graphViewDefinition.getProperty("name");
			// Generation only ever fills a definition that has no graph view nodes yet; it never
			// merges into existing ones.
			if (graphViewDefinition.getRelationships("gn_GraphViewNode").getItemCount() > 0)
			{
				throw new InnovatorServerException("Graph View Definition [" + graphViewDefinitionName + "] already has GVN(s).");
			}

			var queryDefinitionId = graphViewDefinition.getProperty("query_definition_id");
			if (string.IsNullOrEmpty(queryDefinitionId))
			{
				throw new InnovatorServerException("Graph View Definition [" + graphViewDefinitionName + "] must have QD assigned.");
			}

			GenerateGvdFromQd(innovator, queryDefinitionId, graphViewDefinitionId, graphViewDefinitionName, treatRelationshipAsConnector, generateDefaultViewCards, _cacheItemType, _cacheProperties);
			// The response carries the definition item object read at the start, not a re-read
			// that includes the generated items.
			Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(graphViewDefinition.dom.DocumentElement, true));
		}

		private static void GenerateGvdFromQd(Innovator innovator, string queryDefinitionId, string graphViewDefinitionId, string graphViewDefinitionName, bool treatRelationshipAsConnector, bool generateDefaultViewCards, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
		{
			var parsedQueryDefinition = new ParsedQueryDefinition(GetQueryDefinitionItem(innovator, queryDefinitionId));

			var queryItem = parsedQueryDefinition.RootQueryReference.ChildQueryItem;
			// Maps each query item to the id of its saved graph view node; the root is seeded
			// first so connectors from it have a source endpoint.
			var queryItemNodes = new Dictionary<QueryItem, string>
			{
				{ queryItem, CreateNode(innovator, queryItem, parsedQueryDefinition, graphViewDefinitionId, graphViewDefinitionName) }
			};

			var queryItems = new List<QueryItem>
			{
				queryItem
			};
			// Shared by every CreateOutgoingConnectors call, so connector name numbering runs
			// across the whole definition rather than per level.
			var connectorIndexes = new Dictionary<string, int>();
			// Each pass handles one level of the tree, and only query items that just received a
			// node are queued, so the loop ends even if references loop back to an earlier item.
			while (queryItems.Count > 0)
			{
				var childQueryItems = new List<QueryItem>();
				foreach (var item in queryItems)
				{
					childQueryItems.AddRange(CreateOutgoingConnectors(innovator, item, parsedQueryDefinition, queryItemNodes, graphViewDefinitionId, graphViewDefinitionName, treatRelationshipAsConnector, connectorIndexes, cacheItemType, cacheProperties));
				}
				queryItems = childQueryItems;
			}

			// Ties the definition to the root query item's item type and marks the root node as
			// the entry node.
			var graphViewItemType = innovator.newItem("gn_GraphViewItemType", "add");
			graphViewItemType.setProperty("entry_graph_view_node_id", queryItemNodes[queryItem]);
			graphViewItemType.setProperty("source_id", graphViewDefinitionId);
			graphViewItemType.setProperty("related_id", parsedQueryDefinition.RootQueryReference.ChildQueryItem.ItemTypeId);
			graphViewItemType.apply();

			if (generateDefaultViewCards)
			{
				// Select properties are gathered per item type, so several query items of the same
				// item type share one default card built from the union of their properties.
				var propertiesByItemTypeId = new Dictionary<string, HashSet<QueryItemProperty>>();
				foreach (var items in queryItemNodes)
				{
                    var item = items.Key;
                    // SelectProperties is replaced with the properties listed in the query item's
                    // qry_QueryItemSelectProperty relationships.
                    item.SelectProperties = new HashSet<QueryItemProperty>(parsedQueryDefinition.QueryItemsMapping[item].getRelationships("qry_QueryItemSelectProperty").Enumerate().Select((property) => new QueryItemProperty
                    {
                        Name = property.getProperty("property_name"),
                        QueryItem = item
                    }));
					if (propertiesByItemTypeId.ContainsKey(item.ItemTypeId))
						propertiesByItemTypeId[item.ItemTypeId].UnionWith(item.SelectProperties);
					else
						propertiesByItemTypeId.Add(item.ItemTypeId, new HashSet<QueryItemProperty>(item.SelectProperties));
				}

				foreach (var pair in propertiesByItemTypeId)
				{
					var defaultGvCard = innovator.newItem("gn_GVDefaultCard", "add");
					defaultGvCard.setProperty("source_id", graphViewDefinitionId);
					// The card name is the item type's keyed name plus the definition name, for
					// example "Part_MyGVD".
					defaultGvCard.setProperty("related_id", CreateViewCard(innovator, cacheItemType.GetItemType(CriteriaType.Id, pair.Key).KeyedName + "_" + graphViewDefinitionName, pair.Value));
					defaultGvCard.setProperty("itemtype_id", pair.Key);
                    defaultGvCard.apply();
				}
			}
		}

		/// <summary>
		/// Builds a grid template and saves it as a gn_ViewCard, returning its id. The icon sits in
		/// column 0 of row 0, and property i is bound to column 1 of row i, so the first property
		/// shares the icon's row. The rows array starts with one 16-high row and gets one more per
		/// property from colsBuilder. Height is 40 plus 16 per property, e.g. 3 properties give 88.
		/// Cells follow the set's enumeration order.
		/// </summary>
		public static string CreateViewCard(Innovator innovator, string viewCardName, HashSet<QueryItemProperty> queryItemPropertyItems)
		{
			var colsBuilder = new StringBuilder();
			var cellsBuilder = new StringBuilder();
			var length = queryItemPropertyItems.Count;
			for (var i = 0; i < length; ++i) 
			{
				var propertyName = queryItemPropertyItems.ElementAt(i).Name;
				colsBuilder.Append(",{\"height\": 16}");
				// Doubled braces are literal braces under AppendFormat; the leading comma attaches
				// each cell after the icon cell in the cells array.
				cellsBuilder.AppendFormat(CultureInfo.InvariantCulture,
				@",
				{{
					""content"": ""text"",
					""content_binding"": ""{0}"",
					""col"": 1,
					""row"": {1},
					""style"": {{
						""font"": {{
							""size"": 11,
							""family"": ""Tahoma"",
							""weight"": ""normal"",
							""color"": ""#777777""
						}}
					}}
				}}",
				propertyName, i);
			}

			var viewCardItem = innovator.newItem("gn_ViewCard", "add");
			viewCardItem.setProperty("name", viewCardName);
			viewCardItem.setProperty("template_definition", string.Format(CultureInfo.InvariantCulture,
			@"
{{
	""container"":{{
		""type"":""grid"",
		""style"":{{
			""width"":180,
			""height"":{0},
			""color"": ""#F7F7F7"",
			""padding"": 12,
			""rows"": [{{""height"": 16}}{1}],
			""cols"": [{{""width"": 22}},{{""width"": 140}}],
			""border"": {{
				""width"": 1,
				""color"": ""#555555"",
				""cornerRadius"": 2,
				""shadow"": {{
					""horizontal"": 1,
					""vertical"": 2,
					""color"": ""#000000"",
					""opacity"": 0.4
				}}
			}},
			""cells"": [
				{{
					""content"": ""image"",
					""content_binding"": ""icon"",
					""col"": 0,
					""row"": 0
				}}{2}]
		}}
	}}
}}", 40 + (length * 16), colsBuilder, cellsBuilder));
			return viewCardItem.apply().getID();
		}

		/// <summary>
		/// Saves a node type carrying "type" and "icon" properties plus one property per select
		/// property whose template is the property name in braces. It then saves a graph view node
		/// that starts and ends at the same query item, with the node type attached as a property
		/// item. Returns the node id.
		/// </summary>
		private static string CreateNode(Innovator innovator, QueryItem queryItem, ParsedQueryDefinition queryDefinition, string gvdId, string gvdName)
		{
			var nodeTypeItem = innovator.newItem("gn_NodeType", "add");
			nodeTypeItem.setProperty("name", GetNodeName(queryItem, gvdName));
			nodeTypeItem.setProperty("itemtype_id", queryItem.ItemTypeId);
			var type = innovator.newItem("gn_NodeTypeProperty", "add");
			type.setProperty("name", "type");
			type.setProperty("value_template", "{@type}");
			nodeTypeItem.addRelationship(type);
			var icon = innovator.newItem("gn_NodeTypeProperty", "add");
			icon.setProperty("name", "icon");
			icon.setProperty("value_template", "{@icon}");
			nodeTypeItem.addRelationship(icon);

			var queryItemItem = queryDefinition.QueryItemsMapping[queryItem];
			var properties = queryItemItem.getRelationships("qry_QueryItemSelectProperty");
			for (var j = 0; j < properties.getItemCount(); j++)
			{
				var propertyName = properties.getItemByIndex(j).getProperty("property_name");
				var valueTemplate = "{" + propertyName + "}";
				var item = innovator.newItem("gn_NodeTypeProperty", "add");
				item.setProperty("name", propertyName);
				item.setProperty("value_template", valueTemplate);
				nodeTypeItem.addRelationship(item);
			}

			var queryItemId = queryItemItem.getID();
			var gvnItem = innovator.newItem("gn_GraphViewNode", "add");
			gvnItem.setProperty("source_id", gvdId);
			gvnItem.setProperty("start_query_item_id", queryItemId);
			gvnItem.setProperty("end_query_item_id", queryItemId);
			// Both reference paths are set to null, because a node spans a single query item.
			gvnItem.setProperty("ext_query_reference_path", null);
			gvnItem.setProperty("int_query_reference_path", null);
			gvnItem.setPropertyItem("node_type_id", nodeTypeItem);
			return gvnItem.apply().getID();
		}

		/// <summary>
		/// Fetches the query definition two levels deep so its relationships come back with it,
		/// applying it through the qry_SetIsReferencingItem method.
		/// </summary>
		private static Item GetQueryDefinitionItem(Innovator innovatorInstance, string itemId)
		{
			var itemToGet = innovatorInstance.newItem("qry_QueryDefinition", "get");
			itemToGet.setAttribute("id", itemId);
			itemToGet.setAttribute("levels", "2");
			itemToGet.setProperty("is_to_get_item_from_server", "1");
			return itemToGet.apply("qry_SetIsReferencingItem");
		}

		/// <summary>
		/// For each reference whose parent is the source item, this saves one connector and creates
		/// the target node if needed. When relationships are treated as connectors and the child
		/// qualifies, the connector skips past the relationship query item to that item's single
		/// child, so the path holds two references and the relationship item gets no node. Returns
		/// only targets newly given a node, for the next level.
		/// </summary>
		private static List<QueryItem> CreateOutgoingConnectors(Innovator innovator, QueryItem sourceNodeQueryItem, ParsedQueryDefinition queryDefinition, IDictionary<QueryItem, string> queryItemNodes, string gvdId, string gvdName, bool treatRelationshipAsConnector, IDictionary<string, int> connectorIndexes, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
		{
			var childQueryItems = new List<QueryItem>();
			// Every reference in the query definition is scanned for each source item.
			foreach (var queryReference in queryDefinition.QueryReferencesMapping.Keys.Where(queryReference => queryReference.ParentQueryItem == sourceNodeQueryItem))
			{
				var targetNodeQueryItem = queryReference.ChildQueryItem;
				var queryReferences = new List<QueryReference>
				{
					queryReference
				};
				if (treatRelationshipAsConnector && CanBeConnector(queryDefinition, targetNodeQueryItem, cacheItemType, cacheProperties))
					queryReferences.Add(targetNodeQueryItem.OutgoingReferences[0]);
				targetNodeQueryItem = queryReferences.Last().ChildQueryItem;

				// A target already reached from another branch reuses its node and is not queued
				// again, though a new connector is still saved.
				if (!queryItemNodes.TryGetValue(targetNodeQueryItem, out var targetNodeId))
				{
					targetNodeId = CreateNode(innovator, targetNodeQueryItem, queryDefinition, gvdId, gvdName);
					queryItemNodes[targetNodeQueryItem] = targetNodeId;
					childQueryItems.Add(targetNodeQueryItem);
				}

				var connectorName = GetConnectorName(sourceNodeQueryItem, targetNodeQueryItem, gvdName, connectorIndexes);

				var connectorTypeItem = innovator.newItem("gn_ConnectorType", "add");
				connectorTypeItem.setProperty("name", connectorName);

				string startQueryItemId;
				string endQueryItemId;

				// For a two-reference path, start and end are the query items on the inner side of
				// the first and last references, i.e. the relationship item being passed through;
				// a direct reference leaves both null.
				if (queryReferences.Count > 1)
				{
					var startQueryItem = queryReferences.First().ChildQueryItem;
					var endQueryItem = queryReferences.Last().ParentQueryItem;

					startQueryItemId = queryDefinition.QueryItemsMapping[startQueryItem].getID();
					endQueryItemId = queryDefinition.QueryItemsMapping[endQueryItem].getID();
				}
				else
				{
					endQueryItemId = null;
					startQueryItemId = null;
				}

				var gvcItem = innovator.newItem("gn_GraphViewConnector", "add");
				gvcItem.setProperty("source_id", gvdId);
				// A referencing query reference swaps the endpoints and is flagged as incoming, so
				// the connector points from target to source.
				gvcItem.setProperty("source_endpoint_id", queryReference.IsReferencingItem ? targetNodeId : queryItemNodes[sourceNodeQueryItem]);
				gvcItem.setProperty("target_endpoint_id", queryReference.IsReferencingItem ? queryItemNodes[sourceNodeQueryItem] : targetNodeId);
				gvcItem.setProperty("start_query_item_id", startQueryItemId);
				gvcItem.setProperty("end_query_item_id", endQueryItemId);
				// Reference ids joined with "/", e.g. "r1/r2" for a skipped relationship item and
				// just "r1" otherwise.
				gvcItem.setProperty("int_query_reference_path", string.Join("/", queryReferences.Select(queryReference => queryReference.RefId)));
				gvcItem.setPropertyItem("connector_type_id", connectorTypeItem);
				gvcItem.setProperty("is_incoming", queryReference.IsReferencingItem ? "1" : "0");
				gvcItem.apply();
			}

			return childQueryItems;
		}

		/// <summary>
		/// Decides whether a relationship query item can be folded into a connector. Every incoming
		/// reference must join id to related_id when referencing, or to source_id otherwise. At
		/// least one incoming reference must share the outgoing reference's direction. The
		/// relationship's related_id or source_id property, picked by that direction, must be an
		/// Item property whose data source is the outgoing child's item type or lists it in
		/// MorphaeRelatedIds.
		/// </summary>
		private static bool CanBeConnector(ParsedQueryDefinition queryDefinition, QueryItem targetNodeQueryItem, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
		{
			var isTargetItemTypeRelationship = cacheItemType.GetItemType(CriteriaType.Id, targetNodeQueryItem.ItemTypeId);
			// With zero or several outgoing references this is null and the method returns false.
			var outgoingReference = targetNodeQueryItem.OutgoingReferences.Count == 1 ? targetNodeQueryItem.OutgoingReferences.First() : null;
			// Check that we have an outgoing connector
			if (isTargetItemTypeRelationship.IsRelationship && outgoingReference != null)
			{
				// Use either source_id or related_id as the relationship connector (ie: outgoing) endpoint
				var incomingReferencesValid = targetNodeQueryItem.IncomingReferences.All((incomingReference) =>
				{
					// An incoming reference whose condition data has no property pairs fails the
					// check.
					if (queryDefinition.QueryReferencesConditionsData[incomingReference].TryGetValue("propertyPairs", out var pairsObj))
					{
						var pairs = pairsObj as Dictionary<string, string>;
						return pairs.Any(pair =>
							incomingReference.IsReferencingItem ? pair.Key == "id" && pair.Value == "related_id" : pair.Key == "id" && pair.Value == "source_id");
					}
					return false;
				}) && targetNodeQueryItem.IncomingReferences.Any(incomingReference => outgoingReference.IsReferencingItem == incomingReference.IsReferencingItem);
				if (incomingReferencesValid)
				{
					// A referencing outgoing reference is followed through source_id, otherwise
					// through related_id.
					var outgoingReferenceTypeId = outgoingReference.IsReferencingItem ? "source_id" : "related_id";
					var correspondingProperty = isTargetItemTypeRelationship.GetProperty(cacheProperties, outgoingReferenceTypeId);
					if (correspondingProperty != null && correspondingProperty.DataType == InnovatorDataType.Item && !String.IsNullOrEmpty(correspondingProperty.DataSource))
					{
						var dataSourceId = correspondingProperty.DataSource;
						var dataSourceItemTypeInfo = cacheItemType.GetItemType(CriteriaType.Id, dataSourceId);
						var outgoingReferenceItemTypeId = outgoingReference.ChildQueryItem.ItemTypeId;
						return outgoingReferenceItemTypeId == dataSourceId || dataSourceItemTypeInfo.MorphaeRelatedIds.Contains(outgoingReferenceItemTypeId);
					}
				}
			}

			return false;
		}

		private static string GetNodeName(QueryItem queryItem, string gvdName)
		{
			// For example alias "Part" in definition "MyGVD" gives "Part_MyGVD".
			return queryItem.Alias + "_" + gvdName;
		}

		private static string GetConnectorName(QueryItem sourceNodeQueryItem, QueryItem targetNodeQueryItem, string gvdName, IDictionary<string, int> connectorIndexes)
		{
			// For example source "Part", target "Doc" and definition "G" give "Part_Doc_G_1" the
			// first time and "Part_Doc_G_2" the next.
			var connectorName = sourceNodeQueryItem.Alias + "_" + targetNodeQueryItem.Alias + "_" + gvdName;
			if (!connectorIndexes.TryGetValue(connectorName, out var connectorIndex))
				connectorIndex = 0;
			connectorIndex += 1;
			connectorIndexes[connectorName] = connectorIndex;
			connectorName = connectorName + "_" + connectorIndex;
			return connectorName;
		}
	}
}
